/*
 * Animation event target that relays OnDoorBroken to every IDoorOwner component on the parent
 * object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CityBuildingAnimCallback : MonoBehaviour
{
    public void OnDoorBroken()
    {
        ExecuteEvents.Execute<IDoorOwner>(transform.parent.gameObject, null, (x, y) => x.OnDoorBroken());
    }
}
