/*
 * A component with empty Start and Update methods that does nothing.
 */
using UnityEngine;

public class KickoffText : MonoBehaviour {
    private void Start() {

    }

    private void Update() {
        
    }
}
