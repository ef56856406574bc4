/*
 * List of ignored players keyed by PlayerId, with add and remove helpers that tolerate repeats and
 * missing ids.
 */
using UnityEngine;
using GameOverlay;

public class ChatIgnoreList : ListView<ChatIgnoreListItem, ChatIgnoreItemController>
{
	public void SafeAddItem(UIChatContext contex, PlayerId id, string nickName)
	{
		var item = items.Find(x => x.id == id);
		// A known id only gets its nickname updated.
		if (item == null)
		{
			AddItem(new ChatIgnoreListItem(contex, id, nickName));
		}
		else
		{
			item.nickName = nickName;
		}
	}

	public void SafeRemoveItem(PlayerId id)
	{
		int index = items.FindIndex(x => x.id == id);
		if(index >= 0)
		{
			items.RemoveAt(index);
		}
	}	
}
