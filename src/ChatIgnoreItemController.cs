/*
 * Row for one ignored chat player: it shows the nickname and passes the remove button and right
 * clicks to the row's item.
 */
using GameOverlay;
using UnityEngine;
using UnityEngine.EventSystems;
using Binding;
using Binding.Base;

public class ChatIgnoreItemController : BaseItemController<ChatIgnoreListItem>, IPointerClickHandler
{
	public StringProperty nickName = new StringProperty();

	public override void SetItem(ChatIgnoreListItem newItem)
	{
		base.SetItem(newItem);
		if (newItem != null)
		{
			nickName.value = newItem.nickName;
		}
		else
		{
			nickName.value = string.Empty;
		}
	}

	public void OnClickRemove()
	{
		if (m_item != null)
		{
			m_item.RemoveFromList();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Left and other buttons are ignored; only a right click with an item present reaches
		// RightClick.
		if (m_item != null && eventData.button == PointerEventData.InputButton.Right)
		{
			m_item.RightClick();
		}
	}
}
