/*
 * A button in the option row that shows an option's icon. Pressing it calls ChooseOption on the
 * creator screen, and the stored option lets the screen decide which button to highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using LORMEZA;
namespace CharacterCreator
{
    public class CharacterOptionButton : MonoBehaviour
    {
        public Image iconHolder, background;
        public IconButton btn;

        public CharacterMeshOption option;
        public void Set(CharacterCreatorUI ui, CharacterMeshOption option)
        {
            this.option = option;
            iconHolder.sprite = option.Icon;
            // Set adds a new listener each time it is called, so calling it twice on one button
            // sends each press twice.
            btn.onPress.AddListener(() => ui.ChooseOption(option));
        }
    }
}
