/*
 * On each 2D collision, fetches the other object's Rigidbody2D and stops early when that object
 * has none.
 */
using UnityEngine;

public class Bounce : MonoBehaviour
{
    public float m_bouncePower;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        Rigidbody2D otherRb = collision.gameObject.GetComponent<Rigidbody2D>();
        if(otherRb == null)
        {
            return;
        }
    }
}
