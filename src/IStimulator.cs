/*
 * Activate, Deactivate and Stimulate calls, plus access to the stimulator's GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IStimulator : IEventSystemHandler
{
    void Activate();

    void Deactivate();

    void Stimulate();

    GameObject GetGameObject();
}
