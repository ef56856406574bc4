/*
 * Identifies a player by a platform and a numeric uid, written as "uid|platform" by ToString and
 * read back by TryParse. Equality and hashing use both parts, but CompareTo orders by uid alone,
 * so ids with the same uid on two platforms sort as equal yet are not equal.
 */
using System;
using PartyGames;

namespace GameOverlay
{
	public struct PlayerId : IEquatable<PlayerId>, IComparable<PlayerId>
	{
        /// <summary>
        /// Its uid 0 and Unknown platform make IsInvalid true; TryParse hands it out on every
        /// failure.
        /// </summary>
        public static PlayerId Invalid = new PlayerId(UserPlatform.Id.Unknown, 0);

		public PlayerId(UserPlatform.Id platform, ulong id)
		{
			this.platform = platform;
			uid = id;
		}

        public UserPlatform.Id platform
        {
            get;
            private set;
        }

        public ulong uid
        {
            get;
            private set;
        }

        public int platformMask { get { return UserPlatform.ToMask(platform); } }

        public bool IsInvalid { get { return uid == 0 || platform == UserPlatform.Id.Unknown; } }
		
		public override string ToString()
		{
			// Example: uid 42 on Steam prints as "42|1".
			return string.Format("{0}|{1}", uid, (int)platform);
		}

		/// <summary>
		/// A failed parse gives Invalid, because TryParse sets that first; use TryParse to tell
		/// failure apart from text that names Invalid.
		/// </summary>
		public static PlayerId Parse(string str)
		{
			PlayerId id;
			PlayerId.TryParse(str, out id);
			return id;

		}

		/// <summary>
		/// Splits at the first '|': "42|2" gives uid 42 on PS4, and text without '|' such as "42"
		/// is read as a Steam uid. Empty text, a non-numeric uid, or a remainder that is not one
		/// integer (as in "42|2|3") returns false with Invalid.
		/// </summary>
		public static bool TryParse(string str, out PlayerId playerId)
		{
			playerId = PlayerId.Invalid;

			if (string.IsNullOrEmpty(str))
				return false;

            var iPos = str.IndexOf('|');
			if (iPos == -1)
			{
				// id without platform (old school), try to parse only uid 
				ulong uid;
				if (UInt64.TryParse(str, out uid))
				{
					playerId = new PlayerId(UserPlatform.Id.Steam, uid);
					return true;
				}
				else
				{
					return false;
				}
			}

            ulong uid2;
            if (!UInt64.TryParse(str.Substring(0, iPos), out uid2))
            {
                return false;
            }

			int platform;
            if (!Int32.TryParse(str.Substring(iPos + 1, str.Length - iPos - 1), out platform))
            {
                return false;
            }

            playerId = new PlayerId((UserPlatform.Id) platform, uid2);
            return true;
		}

		public override bool Equals(object other)
		{
            return other is PlayerId && this == (PlayerId)other;
		}

		public override int GetHashCode()
		{
			return uid.GetHashCode() ^ ((int)platform);
		}

		public static bool operator ==(PlayerId x, PlayerId y)
		{
			return x.platform == y.platform && x.uid == y.uid;
		}

		public static bool operator !=(PlayerId x, PlayerId y)
		{
			return !(x == y);
		}

        public bool Equals(PlayerId other)
        {
            return this == other;
        }

        public int CompareTo(PlayerId other)
        {
            return this.uid.CompareTo(other.uid);
        }
	}
}
