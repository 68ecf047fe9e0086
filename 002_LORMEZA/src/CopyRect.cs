using UnityEngine;

/// <summary>
/// Mirrors the source rect's anchored position and size onto this RectTransform every frame.
/// </summary>
public class CopyRect : MonoBehaviour
{
    public RectTransform source;
    RectTransform dest;

    // Start is called before the first frame update
    void Start()
    {
        dest = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        // Only position and size are copied; anchors and pivot of the two rects must match for the
        // results to line up.
        dest.anchoredPosition = source.anchoredPosition;
        dest.sizeDelta = source.sizeDelta;
    }
}
