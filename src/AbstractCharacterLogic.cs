/*
 * Tracks whether a character is active. Activating it records the time from which LifeTime counts.
 * Subclasses supply the character's name and how it enters a numbered phase.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

[RequireComponent(typeof(EffectableObject))]
public abstract class AbstractCharacterLogic : MonoBehaviour, IActive
{
    public bool drawGizmos = true;
    public System.Action<AbstractCharacterLogic> delegateOnCharacterActivated { get; set; }
    public abstract string CharacterName { get; }

    protected Transform m_Transform;
    protected Rigidbody m_Rigidbody;
    protected Collider m_Collider;
    protected EffectableObject m_Effectable;
    protected AudioSource m_Audio;
    protected bool isActivated;
    protected float lastActiveTime;
    public EffectableObject myEffectable
    {
        get
        {
            return m_Effectable;
        }
    }
    public float LifeTime
    {
        get
        {
            // Seconds since the last SetActive(true). Before any activation lastActiveTime is 0,
            // so this is the time since the game started.
            return Time.time - lastActiveTime;
        }
    }
    /// <summary>
    /// Deactivation only clears the flag and keeps the old timestamp, so LifeTime keeps growing
    /// until the next activation.
    /// </summary>
    public virtual void SetActive(bool active)
    {
        isActivated = active;
        if (active)
        {
            lastActiveTime = Time.time;
        }

    }

    public abstract void EnterPhase(int phase);
    public bool IsActivated
    {
        get
        {
            return isActivated;
        }
    }
}
