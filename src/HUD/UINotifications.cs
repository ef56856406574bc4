/*
 * Keeps a capped list of fading notification rows, with a static instance set in Awake. Add
 * appends a row, dropping the oldest when the cap is reached. Each row runs a coroutine through
 * TimeController: it fades in, stays for six seconds or while a condition holds, fades out over
 * two seconds and then marks itself dead. Update removes dead rows.
 */
using Binding;
using Binding.Base;
using System;
using System.Collections;
using UnityEngine;

namespace HUD
{
	public class UINotifications : BehaviourBindingTarget
	{
		public static UINotifications instance { get; private set; }
		[SerializeField] private int MAX_COUNT = 10;
		private ListProperty m_list = new ListProperty();

		private void Awake()
		{
			instance = this;
		}

		private void OnDestroy()
		{
			m_list.ForEach<NotificationItem>(x => x.Release());
		}

		public void Add(string text, Color color, Func<bool> func = null)
		{
			// When the list is full, the oldest row is dropped first. With MAX_COUNT 10, adding an
			// eleventh row releases and removes index 0.
			if (m_list.count == MAX_COUNT)
			{	
				var item = m_list.GetByIndex<NotificationItem>(0);
				// Release stops the row's coroutine before the row leaves the list.
				item.Release();
				m_list.RemoveAt(0);
			}

			var newItem = new NotificationItem(text, color, func);
			m_list.Add(newItem);
		}

		void Update()
		{
			for (int i = 0; i < m_list.count; i++)
			{
				var item = m_list.GetByIndex<NotificationItem>(i);

				if (item.isDie)
				{
					// After a removal, i-- makes the loop check slot i again, because the next row
					// has shifted into it.
					m_list.RemoveAt(i--);
				}
			}
		}

		private class NotificationItem : BaseListElementData
		{
			public Binding.AlphaFadeProperty alpha = new Binding.AlphaFadeProperty();

			private Binding.StringProperty m_text = new Binding.StringProperty();
			private Binding.ColorProperty m_color = new Binding.ColorProperty(Color.white);
			private IEnumerator m_coroutine;
			private float m_startTime;
			public bool isDie { get; private set; }

			public NotificationItem(string text, Color color, Func<bool> func = null)
			{
				m_text.value = text;
				m_color.value = color;
				// The lifetime coroutine starts as soon as the row is created.
				m_coroutine = TimeController.RunCoroutine(LiveItem(func));
				// Unscaled time is used, so a paused time scale does not stop the count.
				m_startTime = Time.unscaledTime;
			}

			public void Update()
			{
				if (!isDie)
				{
					// The row is marked dead once more than 100 seconds of unscaled time have
					// passed since it was created.
					isDie = Time.unscaledTime > m_startTime + 100f;
				}
			}

			public void Release()
			{
				if (m_coroutine != null)
				{
					TimeController.RemoveCoroutine(m_coroutine);
					m_coroutine = null;
				}
			}

			IEnumerator LiveItem(Func<bool> func)
			{
				// The row starts fully transparent for one frame, then fades in over 0.2 seconds.
				alpha.SetForce(0f);
				yield return null;

				alpha.fadeTime = 0.2f;
				alpha.value = 1f;

				if (func != null)
				{
					// With a condition given, the row stays visible while func returns true;
					// otherwise it stays for 6 real seconds.
					yield return new WaitWhile(func);
				}
				else
				{
					yield return new WaitForSecondsRealtime(6f);
				}

				alpha.fadeTime = 2f;
				alpha.value = 0f;

				// The wait matches the 2-second fade, so the row is marked dead only once it is
				// fully transparent.
				yield return new WaitForSecondsRealtime(2f);

				isDie = true;
			}
		}
	}
}
