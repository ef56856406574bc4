// The direction a ListView lays its items out and scrolls in.
public enum EListViewOrientation
{
	Vertical,
	Horizontal
}
