/*
 * Sets up one material swatch: stores the index, shows the icon, and adds a press listener that
 * calls ui.ChooseMaterial with that index.
 */
using UnityEngine;
using UnityEngine.UI;
using LORMEZA;

namespace CharacterCreator
{
    public class MaterialOptionButton : MonoBehaviour
    {
        public Image iconHolder;
        public IconButton btn;
        public Image background;
        public int matIndex;

        public void Set(CharacterCreatorUI ui, Sprite icon, int matIndex)
        {
            this.matIndex = matIndex;
            iconHolder.sprite = icon;
            btn.onPress.AddListener(() => ui.ChooseMaterial(matIndex));
        }
    }
}
