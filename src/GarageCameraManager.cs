/*
 * Eases this transform's local pose toward a target pose. The starting target is the pose it has
 * at Start, and ApplyTemplate or ResetTransform switch it later. The instance property searches
 * the scene on first use if Awake has not yet registered an instance.
 */
using UnityEngine;

public class GarageCameraManager : MonoBehaviour
{
    public static GarageCameraManager m_instance;

    [SerializeField]
    private float defaultSpeed = 5f;

    private Vector3 defaultPosition;
    private Quaternion defaultRotation;

    public static GarageCameraManager instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<GarageCameraManager>();
            }
            return m_instance;
        }
    }

    private CameraRotationTemplate m_currentTemplate;

    private Vector3 targetPosition;
    private Quaternion targetRotation;

    private float targetSpeed;

    private void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
        }
    }

    private void Start()
    {
        // Captured in Start, so ResetTransform returns to the pose set up in the scene.
        defaultPosition = transform.localPosition;
        defaultRotation = transform.localRotation;
        ResetTransform();
    }

    private void Update()
    {
        // Each frame covers Time.deltaTime times speed of the remaining gap, e.g. speed 5 at 0.02
        // s closes 10% per frame, so the pose approaches its target smoothly.
        transform.localPosition = Vector3.Lerp(transform.localPosition, targetPosition, Time.deltaTime * targetSpeed);
        transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, Time.deltaTime * targetSpeed);
    }

    public void ResetTransform()
    {
        targetPosition = defaultPosition;
        targetRotation = defaultRotation;
        targetSpeed = defaultSpeed;
        m_currentTemplate = null;
    }

    public void ApplyTemplate(CameraRotationTemplate template)
    {
        targetPosition = template.position;
        targetRotation = template.rotation;
        targetSpeed = template.speed;
        m_currentTemplate = template;
    }
}
