using SplineLogic;
using UnityEngine;

// A gate across the road at a distance along the track's centre line. zone picks the minimap picture of that
// part of the track; the XDS values judge the sector that starts at the gate on tracks without sectors.
public class Checkpoint : MonoBehaviour
{
	public ISpline spline;
	public float distance;
	public int zone;
	public float minSpeedXDS = 40f;
	public bool isBlankXDS;
	public float sideChangeFactorXDS = 1f;
	public float weightXDS;

	private void Start()
	{
		MinimapIcon icon = gameObject.GetComponent<MinimapIcon>() ?? gameObject.AddComponent<MinimapIcon>();
		icon.host = this;
		icon.isCheckpoint = true;
	}
}
