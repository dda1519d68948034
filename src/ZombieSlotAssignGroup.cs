/*
 * Gives every zombie spawned by a ZombiePhaseGroup on this same GameObject the slotGroup set here,
 * through ISlotGroupOwner.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ZombieSlotAssignGroup : MonoBehaviour
{
    public CoordinatesGroup slotGroup;

    void OnEnable()
    {
        ZombiePhaseGroup.OnSpawnZombie += ZombiePhaseGroup_OnSpawnZombie;
    }

    void OnDisable()
    {
        ZombiePhaseGroup.OnSpawnZombie -= ZombiePhaseGroup_OnSpawnZombie;
    }

    void ZombiePhaseGroup_OnSpawnZombie(ZombiePhaseGroup group, GameObject zombie)
    {
        // OnSpawnZombie is static and fires for every group, so only spawns from this object's
        // group are handled, and a null slotGroup leaves the zombie unchanged.
        if (group.gameObject == this.gameObject)
        {
            if (this.slotGroup != null)
            {
                zombie.Execute<ISlotGroupOwner>(x => { x.SlotGroup = this.slotGroup; });
            }
        }
    }
}
