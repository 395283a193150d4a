/*
 * Rocks the object around its local z axis, relative to its rotation at Awake, on a repeating
 * cycle of totalTime seconds split into quarters.
 */
using UnityEngine;

public class Shaker : MonoBehaviour
{
    public float speed = 30.0f;
    public float totalTime = 4.0f;
    public bool reverse = false;

    private float m_timer = 0;
    private Vector3 m_rot;
    // Use this for initialization
    void Awake()
    {
        m_rot = transform.localRotation.eulerAngles;
    }

    // Update is called once per frame
    void Update()
    {

    }
    void LateUpdate()
    {
        m_timer += Time.deltaTime;
        var euler = m_rot;
        Quaternion quat = new Quaternion();
        float delta = 0f;
        float quarTime = 0.25f * totalTime;
        // The angle goes 0 to -speed, back to 0, to +speed, then back to 0; for example, totalTime
        // 4 and speed 30 give -15 at 0.5 s and 15 at 2.5 s. The frame reaching totalTime resets
        // with no offset.
        if (m_timer >= totalTime)
        {
            m_timer = 0.0f;
        }
        else if (m_timer >= 0.75f*totalTime)
        {
            delta = (1f - (m_timer - 0.75f * totalTime) / quarTime) * speed;
        }
        else if (m_timer >= 0.5f * totalTime)
        {
            delta = (m_timer - 0.5f * totalTime) / quarTime * speed;
        }
        else if (m_timer >= 0.25f * totalTime)
        {
            delta = -(1f - (m_timer - 0.25f * totalTime) / quarTime) * speed;
        }
        else
        {
            delta = -m_timer / quarTime * speed;
        }
        if (reverse)
            delta *= -1;

        euler.z += delta;
        quat.eulerAngles = euler;
        transform.localRotation = quat;
    }
}
