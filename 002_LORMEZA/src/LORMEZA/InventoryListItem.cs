/*
 * One row of the inventory list: Set shows an item's name and icon and remembers the owning
 * Inventory, and OnSelect writes that item's name, sell price and description into the Inventory's
 * shared details panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace LORMEZA
{
    public class InventoryListItem : MonoBehaviour, ISelectHandler
    {
        public TextMeshProUGUI label;
        public Image icon;
        [HideInInspector]public ItemInstance item;
        public Selectable selectable;

        private Inventory inventory;

        public void Set(ItemInstance item, Inventory inventory)
        {
            // A quantity of 1 shows just the name; any other quantity is appended, as in "Potion x
            // 3".
            label.SetText(item.quantity == 1 ? item.name : item.name + " x " + item.quantity);
            this.icon.sprite = item.item.icon;

            this.item = item;
            this.inventory = inventory;
        }

        /// <summary>
        /// Needs Set to have run first, since it reads both item and inventory.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            inventory.detailsGroup.SetActive(true);
            inventory.icon.sprite = item.item.icon;
            inventory.itemNameDisplay.SetText(item.DoReplacements(item.name).ToUpper());
            inventory.sellPriceDisplay.SetText("<b><size=30>Sell Price:</size></b>\r\n" + item.DoReplacements(item.sellPrice.ToString()) + "g");
            inventory.detailsDisplay.SetText("<b><size=30>Details:</size></b>\r\n" + item.DoReplacements(item.item.menuDescription));
        }
    }
}
