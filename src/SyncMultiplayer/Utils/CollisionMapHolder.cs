/*
 * Tracks, for each unordered pair of player slots, whether their cars should collide and whether
 * that state has been applied, using two triangular bit arrays and a callback that does the
 * physics work. The committed bit changes only when the callback succeeds. UpdateSuspendedStates,
 * run with elapsed time, therefore retries pairs whose desired state was not applied. A pair
 * enabled with a delay is held off by a timer until the time runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SyncMultiplayer.Utils
{
	public class CollisionMapHolder
	{
		private Func<int, int, bool, bool> applyStateCallback { get; }

		private int maxPlayersCount { get; }

		private BitArray m_desiredCollisionMap { get; }

		private BitArray m_commitedCollisionMap { get; }

		private Dictionary<int, float> m_stopList { get; }

		public CollisionMapHolder(byte maxPlayersCount, Func<int, int, bool, bool> applyStateCallback)
		{
			if (applyStateCallback == null)
			{
				throw new ArgumentNullException("Error, applyStateCallback parameter cannot be NULL!");
			}
			// One bit per pair, so 8 slots give 8*7/2 = 28 bits. Every pair starts out colliding.
			int num = maxPlayersCount * (maxPlayersCount - 1) / 2;
			m_desiredCollisionMap = new BitArray(num, defaultValue: true);
			m_commitedCollisionMap = new BitArray(num, defaultValue: true);
			m_stopList = new Dictionary<int, float>(num);
			this.applyStateCallback = applyStateCallback;
			this.maxPlayersCount = maxPlayersCount;
		}

		public void UpdateSuspendedStates(float dt)
		{
			int index = 0;
			float blockTime = 0f;
			for (int i = 1; i < maxPlayersCount; i++)
			{
				for (int j = 0; j < i; j++)
				{
					// A pair with a running timer stays forced off. Otherwise, a desired state
					// that differs from the committed one is applied and the timer is dropped.
					if (TryGetIndex(j, i, out index))
					{
						if (m_stopList.TryGetValue(index, out blockTime) && DecreaseBlockTime(ref blockTime, dt))
						{
							m_stopList[index] = blockTime;
							if (m_commitedCollisionMap[index])
							{
								ApplyColliderState(j, i, index, state: false);
							}
						}
						else if (m_desiredCollisionMap[index] != m_commitedCollisionMap[index])
						{
							m_stopList.Remove(index);
							ApplyColliderState(j, i, index, m_desiredCollisionMap[index]);
						}
					}
				}
			}
		}

		public void SetCollisionState(int leftSlotID, int rightSlotID, bool newState, float suspendAfterChangeTime = 0f)
		{
			if (TryGetIndex(leftSlotID, rightSlotID, out var index))
			{
				m_desiredCollisionMap[index] = newState;
				// Enabling with a delay goes through the timer. Disabling, or enabling without a
				// delay, applies at once and cancels any timer.
				if (suspendAfterChangeTime > 0f && newState)
				{
					InternalSuspendCollisions(leftSlotID, rightSlotID, index, suspendAfterChangeTime);
				}
				else
				{
					m_stopList.Remove(index);
					ApplyColliderState(leftSlotID, rightSlotID, index, newState);
				}
			}
		}

		/// <summary>
		/// Reports the committed state, not the desired one, and a suspension takes precedence. An
		/// invalid pair reads as On with a time of -1.
		/// </summary>
		public NetGameCollisionManager.CollideState GetCollideState(int leftSlotID, int rightSlotID, out float suspensionTime)
		{
			if (!TryGetIndex(leftSlotID, rightSlotID, out var index))
			{
				suspensionTime = -1f;
				return NetGameCollisionManager.CollideState.On;
			}
			if (m_stopList.TryGetValue(index, out suspensionTime))
			{
				return NetGameCollisionManager.CollideState.Suspended;
			}
			if (!m_commitedCollisionMap[index])
			{
				return NetGameCollisionManager.CollideState.Off;
			}
			return NetGameCollisionManager.CollideState.On;
		}

		public void ClearState(int leftSlotID, int rightSlotID)
		{
			if (TryGetIndex(leftSlotID, rightSlotID, out var index))
			{
				// Resets the bookkeeping only. The callback is not called, so the physics state is
				// left untouched.
				m_commitedCollisionMap[index] = true;
				m_desiredCollisionMap[index] = true;
				m_stopList.Remove(index);
			}
		}

		private void InternalSuspendCollisions(int leftSlotID, int rightSlotID, int index, float blockTime)
		{
			if (m_desiredCollisionMap[index])
			{
				m_stopList[index] = blockTime;
				if (m_commitedCollisionMap[index])
				{
					ApplyColliderState(leftSlotID, rightSlotID, index, state: false);
				}
			}
		}

		private bool ApplyColliderState(int leftSlotID, int rightSlotID, int index, bool state)
		{
			if (applyStateCallback(leftSlotID, rightSlotID, state))
			{
				m_commitedCollisionMap[index] = state;
				return true;
			}
			return false;
		}

		private bool TryGetIndex(int leftSlotID, int rightSlotID, out int index)
		{
			if (leftSlotID > rightSlotID)
			{
				int num = leftSlotID;
				leftSlotID = rightSlotID;
				rightSlotID = num;
			}
			if (rightSlotID != leftSlotID)
			{
				// The slots are ordered so that left is below right, then (0,1) gives 0, (0,2)
				// gives 1, (1,2) gives 2 and (1,3) gives 3*2/2+1 = 4. Equal slots yield -1 and
				// fail.
				index = rightSlotID * (rightSlotID - 1) / 2 + leftSlotID;
			}
			else
			{
				index = -1;
			}
			if (index >= 0)
			{
				return index < m_commitedCollisionMap.Length;
			}
			return false;
		}

		internal static bool DecreaseBlockTime(ref float blockTime, float dt)
		{
			// A time of 0.5 with dt 0.2 leaves 0.3 and returns true, while 0.3 with dt 0.4 leaves
			// -0.1 and returns false.
			blockTime -= dt;
			return blockTime > 0f;
		}
	}
}
