/*
 * Turns collisions on or off between every collider under one car and every collider under
 * another, including inactive ones, reusing two lists across calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SyncMultiplayer.Utils
{
	public class ColliderStateHelper
	{
		private readonly List<Collider> m_lhsHelper;

		private readonly List<Collider> m_rhsHelper;

		public ColliderStateHelper(int initialCapacity)
		{
			m_lhsHelper = new List<Collider>(initialCapacity);
			m_rhsHelper = new List<Collider>(initialCapacity);
		}

		public bool ApplyColliderState(RaceCar left, RaceCar right, bool value)
		{
			if (left == null || right == null)
			{
				return false;
			}
			left.GetComponentsInChildren(includeInactive: true, m_lhsHelper);
			right.GetComponentsInChildren(includeInactive: true, m_rhsHelper);
			for (int i = 0; i < m_lhsHelper.Count; i++)
			{
				for (int j = 0; j < m_rhsHelper.Count; j++)
				{
					// IgnoreCollision takes an ignore flag, so passing value true enables
					// collisions.
					Physics.IgnoreCollision(m_lhsHelper[i], m_rhsHelper[j], !value);
				}
			}
			m_lhsHelper.Clear();
			m_rhsHelper.Clear();
			return true;
		}
	}
}
