/*
 * Stores DropItemInfo per DropItemEventType, then drops directly, on death or on hit, with each
 * drop returning a GameObject.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public interface IDropItem : IEventSystemHandler
{
    void SetDropItemInfo(DropItemEventType eventType, DropItemInfo dropItemInfo);

    GameObject DropItem(DropItemInfo dropItemInfo);

    GameObject DropItemOnDeath();

    GameObject DropItemOnHit();
}
