/*
 * Lets a player ball pick the object up once: the trigger broadcasts OnPickup to every IPickable
 * component on the object, including this one, which clears isPickable so later contacts are
 * ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Pickupable : MonoBehaviour, IPickable
{
    public bool isPickable = true;

    private void OnTriggerEnter(Collider other)
    {
        if (!isPickable) return;
        if (other.gameObject.HasLayer(GlobalSettings.ballLayer) && other.CompareTag(GlobalSettings.tag_player))
        {
            Pickup();
        }
    }

    public void Pickup()
    {
        ExecuteEvents.Execute<IPickable>(gameObject, null, (x, y) => x.OnPickup());
    }


    public bool IsPickable
    {
        get { return isPickable; }
        set { isPickable = value; }
    }

    public void OnPickup()
    {
        isPickable = false;
    }
}
