/*
 * Holds an on/off state for a pinball target, shows it with an optional particle effect and
 * reports every ball hit. A hit first changes this object's state by its own hitType, then pushes
 * states onto the linked objects and refreshes the effect. It then raises the static onHit event,
 * so listeners see the updated state. A locked object ignores all state changes, and reset
 * restores the state and lock recorded in Start.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

// Deactivated by default, activates Fx when pinball hits.
[RequireComponent(typeof(NormalBounceLogic))]
public class MultistageObject : MonoBehaviour, IBallHit, IEventSystemHandler
{
    public hitType myHitType = hitType.forceActive;
    public bool isActive = false;
    private bool initialState;

    public bool lockState = false;
    private bool initialLock;

    public ParticleSystem fx_active = null;

    public stimulatedObject[] stimulateObjects;

    // Start is called before the first frame update
    void Start()
    {
        initialState = isActive;
        initialLock = lockState;

        if (isActive && fx_active != null)
        {
            fx_active.Play();
        }
    }

    public void reset()
    {
        isActive = initialState;
        lockState = initialLock;
        setParticleEffect();
    }
    void setParticleEffect()
    {
        if (fx_active != null)
        {
            if (isActive)
            {
                fx_active.Play();
            }
            else
            {
                fx_active.Stop();
            }
        }
    }

    // When the pinball touches this gameobject
    public void OnBallHit(Collider ball, Vector3 position)
    {
        OnStimulated();

        foreach (stimulatedObject stimObj in stimulateObjects)
        {
            stimObj.stimulate();
        }
        setParticleEffect();

        if (onHit != null)
            onHit(this, isActive);
    }

    public void OnStimulated()
    {
        if (lockState)
            return;

        // For example, toggle turns an active object inactive, while forceActive leaves an active
        // one active.
        if (myHitType == hitType.toggle)
            isActive = !isActive;
        if (myHitType == hitType.forceActive)
            isActive = true;
        if (myHitType == hitType.forceDeactive)
            isActive = false;
    }
    /// <summary>
    /// Changes only isActive: linked objects get no effect refresh and raise no onHit. They also do
    /// not stimulate their own links, so chains never recurse.
    /// </summary>
    public void OnStimulated(hitType stimulationType)
    {
        if (lockState)
            return;

        if (stimulationType == hitType.toggle)
            isActive = !isActive;
        if (stimulationType == hitType.forceActive)
            isActive = true;
        if (stimulationType == hitType.forceDeactive)
            isActive = false;
    }

    [Serializable]
    public class stimulatedObject
    {
        public MultistageObject obj;
        public hitType stimulationType;

        public void stimulate()
        {
            obj.OnStimulated(stimulationType);
        }
    }
    public enum hitType
    {
        toggle, forceActive, forceDeactive
    }
    public delegate void OnHit(MultistageObject mO, bool isActive);
    public static event OnHit onHit;
}
