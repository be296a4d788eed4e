/*
 * Re-raises this object's 2D trigger enter and exit callbacks as C# events, so another component
 * can react to triggers on a child collider.
 */
using System;
using UnityEngine;

public class ChildTrigger : MonoBehaviour
{
    public event Action<Collider2D> OnTriggerEnter;
    public event Action<Collider2D> OnTriggerExit;

    private void OnTriggerEnter2D(Collider2D other)
    {
        OnTriggerEnter?.Invoke(other);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        OnTriggerExit?.Invoke(other);
    }
}
