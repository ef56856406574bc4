using System;
using System.Collections.Generic;

// How a subscription lives: for good, or for one call only.
public enum GameEventFlag
{
	Global,
	OneCall
}

// A game-wide event with subscriptions that are kept or dropped after one call.
public class GameEvent<T> where T : GameEvents.EventInfo
{
	private class Subscription
	{
		public uint id;
		public GameEventFlag flag;
		public Action<T> handler;
	}

	private readonly List<Subscription> m_subscriptions = new List<Subscription>();
	private uint m_nextId;
	private bool m_invokeOnSubscribe;
	private T m_lastInfo;

	public uint Subscribe(GameEventFlag flag, Action<T> handler)
	{
		++m_nextId;
		if (m_invokeOnSubscribe)
		{
			handler(m_lastInfo);
			if (flag == GameEventFlag.OneCall)
			{
				return m_nextId;
			}
		}
		m_subscriptions.Add(new Subscription { id = m_nextId, flag = flag, handler = handler });
		return m_nextId;
	}

	// from now on a new subscriber is called at once with this info, as if it had been there when it came
	public void ActivateInvokeOnSubscribeMode(T info)
	{
		m_invokeOnSubscribe = true;
		m_lastInfo = info;
	}

	public void Unsubscribe(uint id)
	{
		m_subscriptions.RemoveAll(s => s.id == id);
	}

	public void Unsubscribe(Action<T> handler)
	{
		m_subscriptions.RemoveAll(s => s.handler == handler);
	}

	public static GameEvent<T> operator +(GameEvent<T> gameEvent, Action<T> handler)
	{
		gameEvent.Subscribe(GameEventFlag.Global, handler);
		return gameEvent;
	}

	public static GameEvent<T> operator -(GameEvent<T> gameEvent, Action<T> handler)
	{
		gameEvent.Unsubscribe(handler);
		return gameEvent;
	}

	public void Invoke(T info)
	{
		foreach (Subscription subscription in m_subscriptions.ToArray())
		{
			if (subscription.flag == GameEventFlag.OneCall)
			{
				m_subscriptions.Remove(subscription);
			}
			subscription.handler(info);
		}
	}
}
