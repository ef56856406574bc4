namespace AssetCore
{
	// The placement of a track's own scene (its movable props); other scenes' placements add to it.
	public class Map : Placement
	{
	}
}
