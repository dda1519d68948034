/*
 * Placeholder inside a cart that holds a reference to the pinball clone spawned for it.
 */
using UnityEngine;

public class CircusCartPinballObject : MonoBehaviour {
    public GameObject associatedPinball;

    public void setPinball(GameObject obj) {
        associatedPinball = obj;
    }

}
