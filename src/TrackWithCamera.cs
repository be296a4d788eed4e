/*
 * While tracking is on, copies the main camera's x and y to this object every frame and mirrors
 * its z.
 */
using UnityEngine;

public class TrackWithCamera : MonoBehaviour
{
    private MainCamera m_camera;
    private bool m_isTracking;

    void Awake()
    {
        m_camera = Singleton<MainCamera>.Get();
        m_isTracking = true;
    }

    private void OnDestroy()
    {

    }

    void Update()
    {
        if (!m_isTracking)
        {
            return;
        }

        // The camera is looked up again whenever the lookup in Awake found nothing.
        if (m_camera == null)
        {
            m_camera = Singleton<MainCamera>.Get();
        }

        // Z is negated, so a camera at z = -10 places this object at z = 10.
        transform.position = new Vector3(m_camera.transform.position.x, m_camera.transform.position.y, -m_camera.transform.position.z);
    }

    public void EnableTracking(bool shouldEnable)
    {
        m_isTracking = shouldEnable;
    }
}
