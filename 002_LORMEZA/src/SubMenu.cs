/*
 * Base class for menu panels. Show fades the canvas group in over 0.25 s, ignoring the game's time
 * scale, selects the default control, enables input and hides the money display. Hide fades out,
 * blocks input and restores the money display unless all is true.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public abstract class SubMenu : MonoBehaviour
{
    public Selectable defaultSelected;
    public CanvasGroup canvasGroup;
    public virtual void Show()
    {
        canvasGroup.DOFade(1, .25f).SetUpdate(true);
        defaultSelected?.Select();
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        LORMEZA.GameManager.instance.ui.SetMoney(false);
    }

    public void Hide(bool all = false)
    {
        canvasGroup.DOFade(0, .25f).SetUpdate(true);
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        if (!all)
            LORMEZA.GameManager.instance.ui.SetMoney(true);
    }
}
