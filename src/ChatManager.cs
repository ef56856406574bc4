/*
 * Static front door to the chat window held in UICommon.chat, forwarding each call and doing
 * nothing, or answering false, when that window is missing or destroyed.
 */
using UnityEngine;

public static class ChatManager
{
	public static UIChatContext context
	{
		get
		{
			return UICommon.chat;
		}
	}

	public static void SetVisible(bool visible)
	{
		if ((bool)context)
		{
			context.SetVisible(visible);
		}
	}

	public static void SetActive(bool active, RectTransform zone = null)
	{
		if ((bool)context)
		{
			context.SetActive(active, zone);
		}
	}

	public static bool IsPlayerIgnored(GameOverlay.PlayerId playerId)
	{
		return context != null && context.IsPlayerIgnored(playerId);
	}
}
