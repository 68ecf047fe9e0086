/*
 * Holds a player's inventory, quest progress and unlocked bios. Adding an item stacks onto an
 * existing entry when there is room and otherwise takes a new slot, and either way syncs
 * item-collection quest progress and checks item achievements through the game manager. Lookups,
 * removal and pricing all match entries by their item reference and sum across every matching
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORMEZA;
using UnityEngine;

public class PlayerData
{
    // inventory stuff
    public List<ItemInstance> inventory = new List<ItemInstance>();
    /// <summary>
    /// Counts entries, not units, so one full stack uses one slot.
    /// </summary>
    public int inventorySize = 20;

    // QUEST LOG
    public List<QuestProgress> questLog = new List<QuestProgress>();


    // BIO
    public List<string> biosUnlocked = new List<string>();

    public bool AddItem(ItemInstance item)
    {
        // Only the first entry with the same item is considered; if it is at maxStack, the item
        // goes into a new slot instead.
        ItemInstance foundItem = inventory.FirstOrDefault(x => x.item == item.item);
        if (foundItem != null && foundItem.quantity < item.item.maxStack)
        {
            // A merge adds one unit to the stack whatever quantity the incoming instance holds.
            foundItem.quantity++;
            UpdateItemQuests(item.item);

            GameManager.instance.achievementManager.CheckItemBasedAchievements(item);
            return true;
        }
        if (inventory.Count < inventorySize)
        {
            inventory.Add(item);
            UpdateItemQuests(item.item);
            
            GameManager.instance.achievementManager.CheckItemBasedAchievements(item);
            return true;
        }
        // False means the first matching stack was full and every slot was taken, so the item was
        // not added.
        return false;
    }

    void UpdateItemQuests(Item item)
    {
        int quantity = GetItemQuantity(item);
        foreach (var qp in questLog)
        {
            Quest q = GameManager.instance.sharedData.quests[qp.questId];
            // Only unfinished quests whose current objective asks for this item are updated.
            if (!qp.complete && q.objectives[qp.currentObjective].item == item)
            {
                // Progress is the whole inventory count capped at the objective's target; holding
                // 7 against a target of 5 records 5.
                qp.quantity = Mathf.Clamp(quantity, 0, q.objectives[qp.currentObjective].quantity);
            }
        }
    }

    public bool HasItem(Item item, int quantity)
    {
        return inventory.Where(x => x.item == item).Sum(x => x.quantity) >= quantity;
    }

    public int GetItemQuantity(Item item)
    {
        return inventory.Where(x => x.item == item).Sum(x => x.quantity);
    }

    public bool RemoveItem(Item item, int quantity)
    {
        // The check guarantees enough units exist, so the loop below always finds a matching entry
        // and ends.
        if (!HasItem(item, quantity))
            return false;

        while (quantity > 0)
        {
            ItemInstance i = inventory.FirstOrDefault(x => x.item == item);
            // Takes as much as the first matching stack holds; removing 5 from stacks of 3 and 4
            // empties the first, drops it, then takes 2 from the next.
            int removeCount = Mathf.Clamp(quantity, 1, i.quantity);
            i.quantity -= removeCount;
            quantity -= removeCount;
            if (i.quantity <= 0)
            {
                inventory.Remove(i);
            }
        }
        return true;
    }

    public int TotalPrice(Item item)
    {
        // Adds each matching entry's sellPrice once, without multiplying by its quantity.
        return inventory.Where(x => x.item == item).Sum(x => x.sellPrice);
    }
}
