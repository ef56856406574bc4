using System;

namespace DB.Meta
{
	// A tyre smoke colour of the shop (the material parameters of the smoke; the player's colour is set on them).
	[Serializable]
	public class SmokeColorMeta : BaseColorMeta
	{
	}
}
