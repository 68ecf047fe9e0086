// Stand-in for TextMeshPro (TMPro): text components with a plain fixed-width layout.
namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour { }
}
