/*
 * A category button labelled with the enum name of its category. Pressing it calls
 * ChooseOptionType. The stored optionType lets the screen highlight the button whose category is
 * current.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LORMEZA;
namespace CharacterCreator
{
    public class CharacterOptionTypeButton : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public IconButton btn;
        public Image image;
        public CharacterMeshOptionType optionType;
        public void Set(CharacterCreatorUI ui, CharacterMeshOptionType option)
        {
            optionType = option;
            label.SetText(option.ToString());
            // The lambda captures this category, so each button always reports its own category.
            btn.onPress.AddListener(() => ui.ChooseOptionType(option));
        }
    }
}
