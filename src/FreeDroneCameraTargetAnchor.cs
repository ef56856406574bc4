/*
 * Keeps the drone camera's anchor inside volumes on m_triggerLayer and reports hits to the parent
 * FreeDroneCameraMovement. While a trigger reports the anchor inside, its position is remembered
 * every physics step. On leaving, the anchor snaps back to that spot and tracking is turned off,
 * and LateUpdate keeps snapping it back until it is inside again. Solid collisions also turn
 * tracking off and nudge the anchor along the contact normal.
 */
using UnityEngine;

public class FreeDroneCameraTargetAnchor : MonoBehaviour
{
    [SerializeField] private LayerMask              m_triggerLayer;

    private FreeDroneCameraMovement                 m_movement;
    private Vector3                                 m_oldPosition;
    private bool                                    m_stayInCollider;
    private Rigidbody                               m_rigidbody;

    private void Awake()
    {
        m_movement = GetComponentInParent<FreeDroneCameraMovement>();
        m_rigidbody = GetComponentInParent<Rigidbody>();
    }

    private void OnEnable()
    {
        // Starts as inside, so nothing snaps back before the first trigger event.
        m_stayInCollider = true;
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.collider == null)
        {
            return;
        }
        DisableTrackingMode();
        if (other.contacts.Length != 0)
        {
            m_movement.ReverseMoving(other.contacts[0].normal);
        }
    }
    private void DisableTrackingMode()
    {
        m_movement.DisableTrackingModeByCollision();
    }

    private void LateUpdate()
    {
        if (!m_stayInCollider)
        {
            transform.position = m_oldPosition;
            m_rigidbody.velocity = Vector3.zero;
            m_rigidbody.angularVelocity = Vector3.zero;
        }
    }

    private void FixedUpdate()
    {
        // Zeroing both velocities every physics step keeps contact responses from drifting the
        // anchor; it moves only through positions set directly.
        m_rigidbody.velocity = Vector3.zero;
        m_rigidbody.angularVelocity = Vector3.zero;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!CheckCollider(other))
            return;
        m_stayInCollider = true;
    }
    private void OnTriggerStay(Collider other)
    {
        if (!CheckCollider(other))
            return;
        m_stayInCollider = true;
        m_oldPosition = transform.position;
    }
    private void OnTriggerExit(Collider other)
    {
        if (!CheckCollider(other))
            return;
        m_stayInCollider = false;
        transform.position = m_oldPosition;
        DisableTrackingMode();
    }

    private bool CheckCollider(Collider other)
    {
        // << binds tighter than &, so this tests (1 << layer) & mask, the collider's layer bit
        // against the mask.
        if ((1 << other.transform.gameObject.layer & m_triggerLayer) == 0)
        {
            return false;
        }
        return true;
    }
}
