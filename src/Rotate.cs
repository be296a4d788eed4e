/*
 * Adds speed degrees to the z rotation on every physics step.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public float speed;

    private void FixedUpdate()
    {
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, transform.eulerAngles.z + speed);
    }
}
