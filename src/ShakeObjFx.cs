/*
 * After a random delay of 0 to 1 second, swings the object along local Z around its starting local
 * position. The offset is up to 0.06 and follows the sine of global time at 4 radians per second.
 */
using UnityEngine;

public class ShakeObjFx : MonoBehaviour
{
    Vector3 m_offset = new Vector3(0, 0, 0.06f);
    float m_force = 4;
    float m_startDelay = 1;
    Vector3 m_startPosition;
    float m_timer = 0;

    void Start()
    {
        m_startDelay = Random.value;
        m_startPosition = transform.localPosition;
    }

    void Update()
    {
        if ((m_timer += Time.deltaTime) > m_startDelay)
            transform.localPosition = m_startPosition + m_offset * Mathf.Sin(Time.time * m_force);
    }
}
