/*
 * Trigger that hands a pinball to its tent when the object is on the ball layer, is tagged as
 * player, carries both pinball components and is not a clone, and the tent holds no ball.
 * CircusTent.Awake assigns tent.
 */
using UnityEngine;

public class CircusTentTrigger : MonoBehaviour
{
    public CircusTent tent;

    private void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer) &&
            other.gameObject.CompareTag(GlobalSettings.tag_player))
        {
            PinballPhysicalLogic pinballPhysic = other.GetComponent<PinballPhysicalLogic>();
            PinballGameLogic ballLogic = other.GetComponent<PinballGameLogic>();
            if(pinballPhysic != null && ballLogic != null && !ballLogic.IsClone && tent != null && tent.CanSuckPinball)
            tent.SuckPinball(pinballPhysic);
        }
    }
}
