// Stand-in for UnityEngine.UIElements: the game only imports the namespace; it draws nothing with it.
namespace UnityEngine.UIElements
{
    public class VisualElement { }
}
