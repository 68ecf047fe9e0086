// Stand-in for UnityEngine.TextCore.Text: the game only imports the namespace (its text is TextMeshPro).
namespace UnityEngine.TextCore.Text
{
    public class FontAsset : ScriptableObject { }
}
