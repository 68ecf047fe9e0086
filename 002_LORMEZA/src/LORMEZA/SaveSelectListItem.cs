/*
 * Shows one save in the continue list: Set shows the save's "$playerName" and makes the button
 * call ChooseFile with this row's index. Selecting the row asks the menu to scroll so the row
 * stays in view. Each Set call adds one more listener to the button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using TMPro;

namespace LORMEZA
{
    public class SaveSelectListItem : MonoBehaviour, ISelectHandler
    {
        public TMP_Text nameLabel;
        public RectTransform rectTransform;
        public IconButton button;

        MainMenu menu;
        int index;

        public void Set(DataStorage data, int index, MainMenu menu)
        {
            var sv = data.strings.FirstOrDefault(x => x.key == "$playerName");
            nameLabel.SetText(sv.val);            
            button.onPress.AddListener(() => menu.ChooseFile(index));
            this.menu = menu;
            this.index = index;
        }

        public void OnSelect(BaseEventData eventData)
        {
            menu.FixScroll(this.index, rectTransform);
        }
    }
}
