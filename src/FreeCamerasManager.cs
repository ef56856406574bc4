/*
 * Keeps a list of empty "Camera" GameObjects parented under this object and hands back an existing
 * one when a request matches its position. Destroying an entry leaves a null slot, so the indices
 * of the other cameras stay the same until ClearDeactivatedCameras compacts the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreeCamerasManager : MonoBehaviour
{
    /// <summary>
    /// List indices are the handles DestroyByIndex takes, and they only shift when
    /// ClearDeactivatedCameras removes null slots.
    /// </summary>
    private List<GameObject> m_freeCameras = new List<GameObject>();

    private void Awake()
    {
        gameObject.RemoveCloneFromName();
    }

    public GameObject InitCamera(Vector3 position)
    {
        var cameraObject = GetCameraByPosition(position);
        // A new camera is created only when no listed camera sits at this position, so repeated
        // calls with one position return the same object.
        if (cameraObject == null)
        {
            cameraObject = new GameObject("Camera");
            cameraObject.transform.SetParent(transform);
            cameraObject.transform.position = position;
            m_freeCameras.Add(cameraObject.gameObject);
        }

        return cameraObject;
    }

    public void DestroyByIndex(int index)
    {
        if(index < 0 || index >= m_freeCameras.Count)
        {
            return;
        }

        Destroy(m_freeCameras[index]);
        // The slot is nulled at once instead of removed, because Destroy completes later in the
        // frame and removing the entry would shift the index of every later camera.
        m_freeCameras[index] = null;
    }

    private GameObject GetCameraByPosition(Vector3 position)
    {
        foreach(var camera in m_freeCameras)
        {
            if(camera == null || camera.transform == null)
            {
                continue;
            }

            // Unity's Vector3 equality is approximate, so positions that differ only by tiny
            // floating-point error still count as a match.
            if(camera.transform.position == position)
            {
                return camera;
            }
        }

        return null;
    }

    public void ClearDeactivatedCameras()
    {
        // Removes every nulled slot, including objects Unity has already destroyed, so indices
        // held from before this call may no longer point at the same camera.
        m_freeCameras.RemoveAll(camera => camera == null);
    }
}
