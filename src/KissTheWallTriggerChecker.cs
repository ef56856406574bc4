/*
 * Casts a fan of rays from one side point of the car to find the nearest acceptable wall.
 * Initialize builds local directions that start at the car's rear and turn toward its side.
 * GetNearestWall batches one raycast per direction, keeps the closest accepted hit and stores the
 * offset to it for the vector property. OnDrawGizmos draws the fan out to both configured
 * distances.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

public class KissTheWallTriggerChecker : MonoBehaviour
{
    private KissTheWallCarConfig m_carConfig;
    private Vector3[] m_raycastDirections;
    private Vector3 m_vector;
    private bool m_right;

    public bool right => m_right;
    /// <summary>
    /// Offset from this point to the last wall found. It is zero when no hit was accepted.
    /// </summary>
    public Vector3 vector => m_vector;

    public void Initialize(KissTheWallCarConfig config, bool right)
    {
        m_carConfig = config;
        m_raycastDirections = new Vector3[config.rayCount];
        m_right = right;
        CreateRaycastDirections();
    }

    private void CreateRaycastDirections()
    {
        // Rays start pointing backward in local space.
        Vector3 forward = -Vector3.forward;
        // The sign of the turn flips for the right point, so both fans turn outward toward their
        // own side.
        float dir = m_right ? -1 : 1;
        // Divides by rayCount minus 1, so the first ray sits at 0 and the last at checkAngle. For
        // example, 5 rays over 90 degrees give steps of 22.5: 0, 22.5, 45, 67.5 and 90. A single
        // ray points straight back.
        float deltaAngle = m_carConfig.rayCount <= 1 ? m_carConfig.checkAngle : m_carConfig.checkAngle / (m_carConfig.rayCount - 1);
        for (int i = 0; i < m_raycastDirections.Length; i++)
        {
            m_raycastDirections[i] = Quaternion.Euler(0, i * deltaAngle * dir, 0) * forward; //only for y axis
        }
    }

    public Transform GetNearestWall()
    {
        // Writes the result into m_vector, which the vector property then returns.
        return GetNearestWall(m_carConfig.layerMask, m_carConfig.maxDistance, out m_vector);
    }

    private Transform GetNearestWall(LayerMask layerMask, float maxDistance, out Vector3 vector)
    {
        var point = transform.position;
        CastRays(maxDistance, layerMask, point, out var results);

        // Starts from the squared max distance so squared distances can be compared without a
        // square root.
        var distance = maxDistance * maxDistance;
        Transform closest = null;
        vector = Vector3.zero;

        foreach (var rayHit in results)
        {
            if (rayHit.ContainesAcceptableHitInfo(m_carConfig.ignoredMaterials))
            {
                var shortestVector = rayHit.point - point;
                var shortestDistance = shortestVector.sqrMagnitude;

                // A strict less-than keeps the first of several equally close hits.
                if (shortestDistance < distance)
                {
                    distance = shortestDistance;
                    closest = rayHit.transform;
                    vector = shortestVector;
                }
            }
        }

        // Results were allocated as TempJob by CastRays, and this caller must dispose them.
        results.Dispose();

        return closest;
    }

    private void CastRays(float maxDistance, LayerMask layerMask, Vector3 point, out NativeArray<RaycastHit> results)
    {
        var commands = new NativeArray<RaycastCommand>(m_raycastDirections.Length, Allocator.TempJob);
        results = new NativeArray<RaycastHit>(commands.Length, Allocator.TempJob);

        for (var i = 0; i < commands.Length; i++)
        {
            var worldDir = transform.TransformDirection(m_raycastDirections[i]);
            // Rays start at the point's current world position, and local directions are turned to
            // world space each call so they follow the car's rotation.
            commands[i] = new RaycastCommand(point, worldDir, maxDistance, layerMask);
        }

        // Batch size equals the command count, and Complete blocks at once, so the results are
        // ready when this method returns.
        JobHandle jobHandle = RaycastCommand.ScheduleBatch(commands, results, commands.Length);
        jobHandle.Complete();
        // Only the commands are freed here, while the results are handed back to the caller.
        commands.Dispose();
    }

    private void OnDrawGizmos()
    {
        var point = transform.position;

        // max range vectors
        Gizmos.color = Color.red;
        // Red rays show the full cast length and white rays the entry distance.
        foreach (var direction in m_raycastDirections)
        {
            var worldDir = transform.TransformDirection(direction) * m_carConfig.maxDistance;
            Gizmos.DrawRay(point, worldDir);
        }

        // detect distance vectors
        Gizmos.color = Color.white;
        foreach (var direction in m_raycastDirections)
        {
            var worldDir = transform.TransformDirection(direction) * m_carConfig.detectDistance;
            Gizmos.DrawRay(point, worldDir);
        }
    }
}
