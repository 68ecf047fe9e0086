/*
 * Rebuilds the quest log list each time Set is called. The old QuestListItem objects are destroyed
 * and one is instantiated per entry of GameManager.instance.playerData.questLog under listHolder.
 * Their explicit up and down navigation is then chained from the back button through the list. The
 * details panel stays hidden until a row is selected.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LORMEZA
{
    public class QuestLog : SubMenu
    {
        public QuestListItem listItemPrefab;
        public RectTransform listHolder;
        public Button backBtn;
        public GameObject detailsGroup;
        public TMP_Text itemNameDisplay;
        public TMP_Text detailsDisplay;
        public TMP_Text numberDisplay;

        private QuestListItem[] listItems;

        public void Set()
        {
            //destroy the old ones
            if (listItems != null)
            {
                // Rows that are already destroyed compare equal to null in Unity and are skipped.
                foreach (var listItem in listItems)
                    if (listItem != null)
                        GameObject.Destroy(listItem.gameObject);
            }

            //create all of the items in the players quest log
            listItems = new QuestListItem[GameManager.instance.playerData.questLog.Count];

            // With an empty quest log no rows are made and backBtn keeps its previous navigation.
            detailsGroup.SetActive(false);
            for (int i = 0; i < GameManager.instance.playerData.questLog.Count; i++)
            {
                var progress = GameManager.instance.playerData.questLog[i];
                var newListItem = Instantiate(listItemPrefab, listHolder);
                newListItem.Set(progress, this);
                listItems[i] = newListItem;

                // The first row and the back button link to each other.
                if (i == 0)
                {
					Navigation backBtnNav = new Navigation();
					backBtnNav.mode = Navigation.Mode.Explicit;
					backBtnNav.selectOnDown = newListItem.selectable;
					backBtn.navigation = backBtnNav;

                    Navigation btnNav = new Navigation();
                    btnNav.mode = Navigation.Mode.Explicit;
                    btnNav.selectOnUp = backBtn;
                    newListItem.selectable.navigation = btnNav;
                }
                else // set two way communication
                {
                    // Navigation is a struct, so the previous row's settings are rebuilt whole,
                    // keeping its up link and adding a down link; three rows give back ↔ 0 ↔ 1 ↔
                    // 2, with nothing below row 2.
                    Navigation prevItemNav = new Navigation();
                    prevItemNav.mode = Navigation.Mode.Explicit;
                    prevItemNav.selectOnUp = listItems[i - 1].selectable.navigation.selectOnUp; //get the navigation on the previous item's from the item it chose
                    prevItemNav.selectOnDown = newListItem.selectable;
                    listItems[i - 1].selectable.navigation = prevItemNav;

                    Navigation btnNav = new Navigation();
                    btnNav.mode = Navigation.Mode.Explicit;
                    btnNav.selectOnUp = listItems[i - 1].selectable;
                    newListItem.selectable.navigation = btnNav;
                }
            }
        }
    }
}
