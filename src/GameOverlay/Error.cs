namespace GameOverlay
{
	// The answer state of a web-backend call (GameSync.apiClient) or of a platform login.
	public class Error
	{
		public enum EType
		{
			None = 0,
			// no answer: no connection or a timeout
			Connection,
			// the session is not authorized or its token ran out
			Authorization,
			// the backend refused the request
			Server,
			// the answer could not be read
			Parse
		}

		public static readonly Error none = new Error(EType.None, string.Empty);

		public EType type { get; private set; }

		// what went wrong, for the log
		public string debugMessage { get; private set; }

		public Error(EType type, string debugMessage)
		{
			this.type = type;
			this.debugMessage = debugMessage ?? string.Empty;
		}

		public bool isError
		{
			get { return type != EType.None; }
		}

		public override string ToString()
		{
			return isError ? $"{type}: {debugMessage}" : "None";
		}
	}
}
