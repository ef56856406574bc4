using System;

namespace StatMath.Managed
{
	// A step of a reward table: from this score (value) on, the race pays these coins and this experience.
	[Serializable]
	public class RewardNode
	{
		public float value;
		public int coinsReward;
		public int expReward;

		public RewardNode()
		{
		}

		public RewardNode(float value, int coinsReward, int expReward)
		{
			this.value = value;
			this.coinsReward = coinsReward;
			this.expReward = expReward;
		}
	}
}
