/*
 * Draws a row of heart icons for hit points. InitHearts rebuilds the row for a given maximum, and
 * UpdateHP later swaps sprites on those same images, so InitHearts must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeartContainer : MonoBehaviour
{
    public Image heartPrefab;
    public Sprite fullHeart;
    public Sprite emptyHeart;

    private Image[] hearts;

    public void InitHearts(int hp, int maxHp)
    {
        //Clear previous hearts
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
        hearts = new Image[maxHp];
        for (int i = 0; i < maxHp; i++)
        {
            // The first hp slots are full and the rest empty; for example, hp 2 and maxHp 4 give
            // full, full, empty, empty.
            Sprite s = i < hp ? fullHeart : emptyHeart;
            Image heart = Instantiate(heartPrefab);
            heart.gameObject.layer = 5;
            heart.transform.SetParent(transform);
            heart.sprite = s;
            var rt = heart.GetComponent<RectTransform>();
            rt.localScale = Vector3.one;
            // Hearts sit 25 units apart from the parent's anchor, so heart 3 is at x 75.
            rt.anchoredPosition = Vector3.right * 25 * i;
            hearts[i] = heart;
        }
    }

    /// <summary>
    /// maxHP must not exceed the count last passed to InitHearts, or indexing runs past the array.
    /// </summary>
    public void UpdateHP(int currentHP, int maxHP)
    {
        for (int i = 0; i < maxHP; i++)
        {
            hearts[i].sprite = i < currentHP ? fullHeart : emptyHeart;
        }
    }
}
