/*
 * Holds shared helpers. One filters raycast hits for the Kiss the Wall wall search. The other lets
 * a coroutine wait on a Task.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

public static class ExtensionMethods
{
    public static bool ContainesAcceptableHitInfo(this RaycastHit hitInfo, string[] ignoredMaterials)
    {
        // A missed ray has no transform and is rejected.
        if (hitInfo.transform)
        {
            // Hits on objects with a rigidbody never count as walls.
            var isAcceptableHit = hitInfo.rigidbody == null;

            if (isAcceptableHit)
            {
                var pelvaLixSurface = hitInfo.transform.gameObject.GetComponent<PelvaLix.Surface>();
                // A hit without a surface component is accepted. A hit with one is accepted unless
                // its templateName matches an ignored entry.
                isAcceptableHit = pelvaLixSurface == null || !IsIgnoredMaterial(ignoredMaterials, pelvaLixSurface.templateName);

            }

            return isAcceptableHit;
        }

        return false;
    }

    private static bool IsIgnoredMaterial(string[] ignoredMaterials, string materialName)
    {
        for (var i = 0; i < ignoredMaterials.Length; i++)
        {
            // Uses exact, case-sensitive string equality.
            if (ignoredMaterials[i] == materialName)
                return true;
        }

        return false;
    }
    
    public static IEnumerator AsIEnumerator(this Task task)
    {
        // Yields one frame at a time until the task finishes.
        while (!task.IsCompleted)
        {
            yield return null;
        }

        // A faulted task rethrows its AggregateException inside the coroutine. A canceled task
        // ends quietly.
        if (task.IsFaulted && task.Exception != null)
        {
            throw task.Exception;
        }
    }
}
