/*
 * Holds one static instance per type argument, so each manager has its own slot, which subclasses
 * claim in Awake through Register. A second claimant gets false, and OnDestroy clears the slot
 * only if the object being destroyed is the registered one.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour {
    protected static T s_instance;

    private void OnDestroy() {
        // Casting to object compares references, so destroying a rejected duplicate leaves the
        // real instance registered.
        if ((object)s_instance == (object)this) {
            Deregister();
        }
    }

    protected bool Register(T instance) {
        if (s_instance != null) {
            Debug.LogWarning("Attempting to create an instance of " + instance.GetType() + " but one already exists, aborting.");
            return false;
        }

        s_instance = instance;
        return true;
    }

    protected void Deregister() {
        s_instance = default(T);
    }

    public static T Get() {
        return s_instance;
    }
}
