/*
 * While the flag is set, rounds the local position onto the PixelGrid pixel grid every frame.
 */
using UnityEngine;

public class SnapToGrid : MonoBehaviour
{
    public bool m_snapToGrid = true;

    private void Update()
    {
        if (m_snapToGrid)
        {
            transform.localPosition = PixelGrid.SnapVectorToGrid(transform.localPosition);
        }
    }
}
