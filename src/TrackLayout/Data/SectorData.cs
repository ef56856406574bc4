using System;

namespace TrackLayout.Data
{
	// An XDS judged sector: from distance for length metres, its gate widened by width at each side. weight is
	// its share of the points, sideChangeFactor the weight of side changes in it, minSpeed the speed the judges
	// ask for (km/h).
	[Serializable]
	public struct SectorData
	{
		public float distance;
		public float length;
		public float width;
		public float weight;
		public float sideChangeFactor;
		public float minSpeed;
		public bool isBlank;
	}
}
