/*
 * Holds one shared canvas that other objects can be parented under. Any duplicate instance is
 * destroyed on wake.
 */
using UnityEngine;

public class SharedUi : Singleton<SharedUi>
{
    public Canvas m_canvas;

    private void Awake()
    {
        if (!Register(this))
        {
            Destroy(gameObject);
            return;
        }
    }

    public static bool AddToCanvas(GameObject obj)
    {
        if (s_instance == null || s_instance.m_canvas == null)
        {
            return false;
        }
        // With false, the object keeps its local position, rotation and scale relative to the new
        // parent.
        obj.transform.SetParent(s_instance.m_canvas.transform, false);
        return true;
    }
}
