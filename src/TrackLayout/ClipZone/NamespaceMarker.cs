namespace TrackLayout.ClipZone
{
	// ClippingZoneSpline imports this namespace but takes no type from it; the marker lets it exist.
	internal static class NamespaceMarker
	{
	}
}
