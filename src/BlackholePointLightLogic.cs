/*
 * Raises the point-light turned-on event for itself once, on Start, if it has subscribers.
 */
using UnityEngine;

public class BlackholePointLightLogic : PointLightSourceLogic {
    void Start () {
        if (delegateOnPointLightTurnedOn != null) {
            delegateOnPointLightTurnedOn(this);
        }
    }
}
