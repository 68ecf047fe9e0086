/*
 * Builds the inventory submenu list. Set destroys the previous rows and instantiates one
 * InventoryListItem per entry of GameManager.instance.playerData.inventory under listHolder. It
 * then chains their explicit navigation so that up and down run from the back button through the
 * list. The shared details panel is hidden on each rebuild, and the selected row fills it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LORMEZA
{
    public class Inventory : SubMenu
    {
        public InventoryListItem listItemPrefab;
        public RectTransform listHolder;
        public Button backBtn;
        public GameObject detailsGroup;
        public Image icon;
        public TextMeshProUGUI itemNameDisplay;
        public TextMeshProUGUI sellPriceDisplay;
        public TextMeshProUGUI detailsDisplay;
        public GameObject NoItemsMessage;

        /// <summary>
        /// Rows created by the last Set, kept so that the next Set can destroy them.
        /// </summary>
        private InventoryListItem[] listItems;

        public void Set()
        {
            //destroy the old ones
            if (listItems != null)
            {
                foreach (var listItem in listItems)
                    GameObject.Destroy(listItem.gameObject);
            }

            //create all of the items in the players inventory
            listItems = new InventoryListItem[GameManager.instance.playerData.inventory.Count];

            detailsGroup.SetActive(false);

            // An empty inventory leaves listItems as a zero-length array, shows the message and
            // leaves backBtn's navigation as it was.
            if(GameManager.instance.playerData.inventory.Count == 0)
            {
                NoItemsMessage.SetActive(true);
                return;
            } else
                NoItemsMessage.SetActive(false);

            for (int i = 0; i < GameManager.instance.playerData.inventory.Count; i++)
            {
                var item = GameManager.instance.playerData.inventory[i];
                var newListItem = Instantiate(listItemPrefab, listHolder);
                newListItem.Set(item, this);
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
                    // Navigation is a struct, so the previous row's settings are rebuilt whole:
                    // its up link is copied and only selectOnDown is added. Three rows give back ↔
                    // 0 ↔ 1 ↔ 2, with no link below row 2.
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
