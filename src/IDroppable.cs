/*
 * Drop with or without a count, plus a settable callback that receives a GameObject when it
 * disappears.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public interface IDroppable : IEventSystemHandler
{
    void OnDrop();

    void OnDrop(int num);

    Action<GameObject> delegataeOnDisappeared { get; set; }
}
