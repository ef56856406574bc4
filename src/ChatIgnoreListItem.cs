/*
 * Ignored-player entry holding an id and nickname; it forwards remove and right-click actions to
 * the chat context when one is set.
 */
using GameOverlay;
using UnityEngine;

public class ChatIgnoreListItem : BaseListItem
{
	public string nickName = string.Empty;
	public PlayerId id;

	private UIChatContext m_context;

	public ChatIgnoreListItem(UIChatContext contex, PlayerId id, string nickName)
	{
		m_context = contex;
		this.id = id;
		this.nickName = nickName;
	}

	public void RemoveFromList()
	{
		if (m_context)
		{
			m_context.RemoveFromIgnoreList(id);
		}
	}

	public void RightClick()
	{
		if(m_context)
		{
			m_context.OnClickLink(id.ToString(), nickName, 1);
		}
	}
}
