/*
 * Moves an assigned UI container onto the shared canvas on wake, removes this object's own child
 * camera and canvas, and destroys the container together with this object.
 */
using UnityEngine;

public class CopyToSharedCanvas : MonoBehaviour
{
    public GameObject m_uiContainer;

    private void Awake()
    {
        SharedUi.AddToCanvas(m_uiContainer);

        var cam = gameObject.GetComponentInChildren<Camera>();
        if (cam)
        {
            Destroy(cam.gameObject);
        }

        var canvas = gameObject.GetComponentInChildren<Canvas>();
        if (canvas)
        {
            Destroy(canvas.gameObject);
        }
    }

    private void OnDestroy()
    {
        // Once it has been reparented, the container is no longer a child here, so it must be
        // destroyed explicitly.
        Destroy(m_uiContainer);
    }
}
