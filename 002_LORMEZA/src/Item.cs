/*
 * Defines item assets and the per-copy data the inventory keeps. An ItemInstance points at its
 * Item and may override its name. It also carries its own quantity, sell price and labelled number
 * and string stats. DoReplacements fills "[label]" placeholders in text from those stats.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName="Item", menuName = "Inventory/Item")]
public class Item : ScriptableObject {
	public string itemName;
	public string article = "a";
	public string nameWithArticle {
		get {
			// An empty article drops the space, so "a" with "key" gives "a key" and "" gives
			// "key".
			if (article != "") {
				return article + " " + itemName;
			} else {
				return itemName;
			}
		}
	}
	public Sprite icon;
	[TextArea]
	public string getMessage;
	[TextArea]
	public string menuDescription;
	public bool keyItem;
	public bool sellable = true;
	public int defaultSellPrice = 10;
	public int maxStack = 1;
	public GameObject worldSpaceItem;
}

[System.Serializable]
public class ItemInstance {
	public ItemInstance(Item item) {
		this.item = item;
		quantity = 1;
		sellPrice = item.defaultSellPrice;
		nameOverride = "";
	}
	/// <summary>
	/// Excluded from serialization, so after loading it must be set again before name or
	/// nameWithArticle are read.
	/// </summary>
	[System.NonSerialized]
	public Item item;
	public string key;
	public string name {
		get {
			if (nameOverride != "") {
				return nameOverride;
			} else {
				return item.itemName;
			}
		}
	}
	public string nameWithArticle {
		get {
			if (item.article != "") {
				return item.article + " " + name;
			} else {
				return name;
			}
		}
	}

	public int sellPrice;
	public int quantity;
	public string nameOverride;
	public List<NumberStat> numberStats = new List<NumberStat>();
	public List<StringStat> stringStats = new List<StringStat>();
	/// <summary>
	/// String stats are replaced before number stats. With a string stat x = "[hp]" and a number
	/// stat hp = 5, "[x]" becomes "5".
	/// </summary>
	public string DoReplacements(string input) {
		string interimString = input;
		foreach (StringStat stat in stringStats) {
			string findMe = "[" + stat.label + "]";
			interimString = interimString.Replace(findMe, stat.value);
		}
		foreach (NumberStat stat in numberStats) {
			string findMe = "[" + stat.label + "]";
			interimString = interimString.Replace(findMe, stat.value.ToString());
		}
		return interimString;
	}
}

[System.Serializable]
public class NumberStat {
	public string label;
	public int value;
}

[System.Serializable]
public class StringStat {
	public string label;
	public string value;
}
