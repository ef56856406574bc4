/*
 * At Start, in the editor too, sets a child LineRenderer to a 0.2-wide line between two transforms
 * and then disables it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GateLaserScript : MonoBehaviour
{
    public Transform startPoint;
    public Transform endPoint;
    [System.NonSerialized]
    public LineRenderer laserLine;

    void Start()
    {
        laserLine = GetComponentInChildren<LineRenderer>();
        laserLine.startWidth = 0.2f;
        laserLine.endWidth = 0.2f;
        laserLine.SetPosition(0, startPoint.position);
        laserLine.SetPosition(1, endPoint.position);
        laserLine.enabled = false;
    }
}
