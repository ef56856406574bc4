using System;

namespace CarModelSystem
{
	// The type of a car model part ("chassis", "bonnet", "rim"...): compared without case. A string converts to
	// it; the empty TypeID (null name) stands for "no type".
	[Serializable]
	public struct TypeID : IEquatable<TypeID>
	{
		private readonly string m_name;

		public TypeID(string name)
		{
			m_name = string.IsNullOrEmpty(name) ? null : name.ToLowerInvariant();
		}

		public string name => m_name ?? string.Empty;

		public bool isEmpty => m_name == null;

		public static implicit operator TypeID(string name)
		{
			return new TypeID(name);
		}

		public bool Equals(TypeID other)
		{
			return m_name == other.m_name;
		}

		public override bool Equals(object obj)
		{
			return obj is TypeID other && Equals(other);
		}

		public override int GetHashCode()
		{
			return m_name == null ? 0 : m_name.GetHashCode();
		}

		public static bool operator ==(TypeID lhs, TypeID rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(TypeID lhs, TypeID rhs)
		{
			return !lhs.Equals(rhs);
		}

		public override string ToString()
		{
			return name;
		}
	}
}
