/*
 * Floating UI label that follows a world object. Set shows it with text and a height offset,
 * FixedUpdate keeps it over the target each physics step, and it hides itself once the target is
 * cleared or destroyed.
 */
using TMPro;
using UnityEngine;

public class InteractPrompt : MonoBehaviour
{
    public TMP_Text label;
    float promptHeight = 2;
    public Canvas canvas;

    Transform target;

    public void Set(Transform target, string text, float promptHeight)
    {
        gameObject.SetActive(true);
        label.SetText(text);
        this.promptHeight = promptHeight;
        this.target = target;

        // Positions at once so the label does not show for a step at its previous spot.
        UpdatePos();
    }

    public void Hide()
    {
        target = null;
        gameObject.SetActive(false);
    }

    void FixedUpdate()
    {
        if (target != null)
        {
            UpdatePos();
        }
        else
        {
            Hide();
        }
    }

    private void UpdatePos()
    {
        // The height offset is added in world space above the target's pivot before projecting to
        // the screen.
        Vector2 screenSpace = Camera.main.WorldToScreenPoint(target.position + Vector3.up * promptHeight);
        Vector2 uiSpace = ScreenSpaceToUISpace(screenSpace);

        ((RectTransform)transform).anchoredPosition = uiSpace;
    }

    /// <summary>
    /// Moves the origin to screen centre and divides by the canvas scale. On a 1920x1080 screen,
    /// point (1440, 810) becomes (480, 270), then (240, 135) at scale factor 2, which assumes the
    /// prompt is anchored at the canvas centre.
    /// </summary>
    private Vector2 ScreenSpaceToUISpace(Vector2 screenSpace)
    {
        float h = Screen.height;
        float w = Screen.width;

        float x = screenSpace.x - w / 2;
        float y = screenSpace.y - h / 2;

        float scale = canvas.scaleFactor;
        return new Vector2(x, y) / scale;
    }
}
