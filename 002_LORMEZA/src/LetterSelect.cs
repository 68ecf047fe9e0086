/*
 * Scrolling letter column for name entry. A vertical list is tweened so the chosen slot sits in
 * view. MoveUp and MoveDown step through slots 2 to 29 with wrap-around, and a coroutine lock
 * ignores input while each tween plays.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public class LetterSelect : MonoBehaviour
{
    public RectTransform listTransform;
    public float letterHeight = 40;
    public Image background;
    public CanvasGroup canvasGroup;

    public float tweenTime = 0.15f;

    public int currentLetter = 26; //blank
    public int minLetter = 2; //C
    public int maxLetter = 29;
    bool canMove = true;

    /// <summary>
    /// Slots 2–25 are C–Z, 26 is blank, 27 and 28 wrap to A and B, and 29 wraps to 2 again, a
    /// second C.
    /// </summary>
    public int letterIndex { get => currentLetter % 27; } //uses the modulus because our list starts at two

    public char letter
    {
        get
        {
            if (letterIndex != 26)
            {
                return (char)('A' + letterIndex);
            }
            return ' ';
        }
    }

    /// <summary>
    /// With letterHeight 40, slot 26 sits at 20 + 40 × 26 = 1060.
    /// </summary>
    private float LetterHeight(int pos)
    {
        return (letterHeight / 2f) + letterHeight * pos;
        //because pivot is now centered but it has half a letter more up top to account for the back
    }

    public void Reset()
    {
        currentLetter = 26;
        listTransform.DOLocalMoveY(LetterHeight(currentLetter), tweenTime).SetEase(Ease.Linear);
    }

    /// <summary>
    /// A and B fall below minLetter and move to slots 27 and 28; the list snaps instead of
    /// tweening.
    /// </summary>
    public void JumpToLetter(char letter)
    {
        currentLetter = letter - 'A';
        if (currentLetter < minLetter)
        {
            currentLetter += 27;
        }
        listTransform.localPosition = new Vector3(listTransform.localPosition.x, LetterHeight(currentLetter), listTransform.localPosition.z);
    }

    public void MoveUp()
    {
        if (canMove)
        {
            // Slots 2 and 29 both show C, so the list jumps unseen to 29 and then tweens to 28
            // (B), giving a seamless loop.
            if (currentLetter == minLetter)
            {
                listTransform.anchoredPosition = new Vector2(listTransform.anchoredPosition.x, LetterHeight(maxLetter));
                currentLetter = maxLetter - 1;
            }
            else
            {
                currentLetter--;
            }
            listTransform.DOLocalMoveY(LetterHeight(currentLetter), tweenTime).SetEase(Ease.Linear);
            StartCoroutine(LockMove());
        }
    }

    public void MoveDown()
    {
        if (canMove)
        {
            // This mirrors MoveUp: from the second C at 29 it snaps to slot 2 and tweens on to 3
            // (D).
            if (currentLetter == maxLetter)
            {
                listTransform.anchoredPosition = new Vector2(listTransform.anchoredPosition.x, LetterHeight(minLetter));
                currentLetter = minLetter + 1;
            }
            else
            {
                currentLetter++;
            }
            listTransform.DOLocalMoveY(LetterHeight(currentLetter), tweenTime).SetEase(Ease.Linear);
            StartCoroutine(LockMove());
        }
    }

    /// <summary>
    /// Blocks moves for one tween duration, so input arriving mid-tween is ignored.
    /// </summary>
    IEnumerator LockMove()
    {
        canMove = false;
        yield return new WaitForSeconds(tweenTime);
        canMove = true;
    }

    public void SetState(LetterSelectState state)
    {
        switch(state)
        {
            case LetterSelectState.Confirmed:
                background.color = Color.green;
                canvasGroup.alpha = 1;
                break;
            case LetterSelectState.Active:
                background.color = Color.white;
                canvasGroup.alpha = 1;
                break;
            // Any other state dims the column to half opacity.
            default:
                background.color = Color.white;
                canvasGroup.alpha = 0.5f;
                break;
        }
    }
}
