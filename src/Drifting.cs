// The drift states under the names the combo HUD knows them by; a state compares with the drift controller's
// DriftState it stands for.
public static class Drifting
{
	public readonly struct State
	{
		public static readonly State NoDrifting = new State(DriftController.DriftState.No);
		public static readonly State Drifting = new State(DriftController.DriftState.Drift);
		public static readonly State SideChange = new State(DriftController.DriftState.Change);

		private readonly DriftController.DriftState m_value;

		private State(DriftController.DriftState value)
		{
			m_value = value;
		}

		public static implicit operator DriftController.DriftState(State state)
		{
			return state.m_value;
		}

		public static bool operator ==(DriftController.DriftState state, State other)
		{
			return state == other.m_value;
		}

		public static bool operator !=(DriftController.DriftState state, State other)
		{
			return state != other.m_value;
		}

		public override bool Equals(object obj)
		{
			return obj is State other && other.m_value == m_value;
		}

		public override int GetHashCode()
		{
			return (int)m_value;
		}
	}
}
