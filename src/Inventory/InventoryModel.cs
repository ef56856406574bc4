using System;
using System.Collections.Generic;
using PrefsModels;

namespace Inventory
{
	// The player's items in the save: engine parts, engine swaps per car ("<carId>_<engine>"), quest rewards.
	public class InventoryModel : BasePrefsModel
	{
		public class Item
		{
			public string itemId = string.Empty;
			public int count;
		}

		// an item id and how many were added (notify: the player is told)
		public static Action<string, int> onItemAdded;

		public Dictionary<string, Item> items = new Dictionary<string, Item>();

		// the item, or null if the player never had it
		public Item GetItem(string itemId)
		{
			Item item;
			if (string.IsNullOrEmpty(itemId) || !items.TryGetValue(itemId, out item))
				return null;
			return item;
		}

		public void AddItem(string itemId, int count, bool save = true, bool notify = false)
		{
			if (string.IsNullOrEmpty(itemId) || count <= 0)
				return;
			Item item = GetItem(itemId);
			if (item == null)
			{
				item = new Item { itemId = itemId };
				items[itemId] = item;
			}
			item.count += count;
			GameLog.Print(AlertLevel.Notify, "System", $"Inventory: +{count} {itemId} ({item.count})");
			if (save)
				Save();
			if (notify)
				onItemAdded.SafeCall(itemId, count);
		}

		// takes up to count items away; false if there were fewer
		public bool RemoveItem(string itemId, int count, bool save = true)
		{
			Item item = GetItem(itemId);
			if (item == null || count <= 0)
				return false;
			bool enough = item.count >= count;
			item.count = Math.Max(0, item.count - count);
			if (save)
				Save();
			return enough;
		}
	}
}
