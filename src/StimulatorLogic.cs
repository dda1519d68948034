/*
 * Stimulates nearby targets on a repeating timer. Update counts the timer down while active and
 * calls Stimulate when it runs out. Stimulate finds colliders in a sphere, offers each
 * IStimulatable the same info and records those that accept it. Deactivate, which also runs on
 * OnDisable, sends StopStimulated to the recorded targets and empties the record, so a later
 * Activate starts clean.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// While active, stimulates every stimulatable in targetLayer within broadcastStimulateRadius once
/// each broadcastStimulateInterval seconds, e.g. to draw zombies to attack or move to this object.
/// Deactivating releases everything it stimulated.
/// </summary>
public class StimulatorLogic : MonoBehaviour, IStimulator
{
    public enum StimulatorZone
    {
        Sphere
    }

    public bool activateOnStart = true;
    public float broadcastStimulateRadius = 5f;
    public float broadcastStimulateInterval = 1f;
    public LayerMask targetLayer = GlobalSettings.enemyLayer;
    public StimulationType stimulationType = StimulationType.Attack;
    public StimulatorZone stimulatorZone = StimulatorZone.Sphere;
    /// <summary>
    /// A lower value wins over other stimulators.
    /// </summary>
    public int priority;
    public ElementType element = ElementType.None;
    public bool showFx = true;
    /// <summary>
    /// Draws the zone in the editor.
    /// </summary>
    public bool showGizmos = true;

    /// <summary>
    /// Called with each object that accepted a stimulus.
    /// </summary>
    public Action<GameObject> delegteOnStimulating;

    private bool isActive;
    private float timer;
    /// <summary>
    /// Targets that accepted a stimulus since the last Deactivate, each listed once, so Deactivate
    /// knows whom to release.
    /// </summary>
    private List<IStimulatable> stimulated = new List<IStimulatable>();

    private void Start()
    {
        if (activateOnStart)
        {
            Activate();
        }
    }

    private void Update()
    {
        if (!isActive)
        {
            return;
        }
        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            // The timer is set to the full interval, not added to, so any overshoot is dropped.
            // With an interval of 1, the first broadcast comes on the first Update after Activate,
            // and later ones come about once a second.
            timer = broadcastStimulateInterval;
            Stimulate();
        }
    }

    private void OnDisable()
    {
        Deactivate();
    }

    public void SetActive(bool active)
    {
        if (active)
        {
            Activate();
        }
        else
        {
            Deactivate();
        }
    }

    public void Activate()
    {
        isActive = true;
        // Setting zero makes the first broadcast happen on the next Update rather than one
        // interval later.
        timer = 0f;
    }

    public void Deactivate()
    {
        isActive = false;
        // Built the same way as in Stimulate, so the release names this stimulator as its sender.
        StimulationInfo info = CreateInfo();
        for (int i = 0; i < stimulated.Count; i++)
        {
            // Unity's null check on the cast skips components that have been destroyed. Only
            // stimulatables that are Unity objects pass this check.
            if (stimulated[i] as UnityEngine.Object != null)
            {
                stimulated[i].StopStimulated(info);
            }
        }
        stimulated.Clear();
    }

    public void Stimulate()
    {
        StimulationInfo info = CreateInfo();
        Collider[] colliders = Physics.OverlapSphere(transform.position, broadcastStimulateRadius, targetLayer);
        for (int i = 0; i < colliders.Length; i++)
        {
            // Skips this object's own colliders, so a stimulator on targetLayer does not stimulate
            // itself.
            if (colliders[i].gameObject == gameObject)
            {
                continue;
            }
            IStimulatable stimulatable = colliders[i].GetComponent<IStimulatable>();
            // A target that refuses the stimulus is neither recorded nor reported to the delegate.
            if (stimulatable != null && stimulatable.GetStimulated(info))
            {
                // A target inside the radius on every broadcast stays listed once, but the
                // delegate is still called each time it accepts.
                if (!stimulated.Contains(stimulatable))
                {
                    stimulated.Add(stimulatable);
                }
                if (delegteOnStimulating != null)
                {
                    delegteOnStimulating(colliders[i].gameObject);
                }
            }
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    private StimulationInfo CreateInfo()
    {
        StimulationInfo info = StimulationInfo.Empty;
        info.sender = this;
        info.type = stimulationType;
        info.priority = priority;
        info.elemenType = element;
        info.showFx = showFx;
        return info;
    }
}
