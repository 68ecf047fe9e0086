// Stand-in for UnityEngine.UI: widgets keep their state and fire their events (no layout or drawing).
namespace UnityEngine.UI
{
    public class Image : Behaviour { }
}
namespace UnityEngine
{
    public class CanvasGroup : Behaviour { }
}
