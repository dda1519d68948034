/*
 * Makes each zombie activated while tracking immune to all effects after a level-scaled delay. The
 * activation handler, attached in StartTracking and detached in StopTracking, starts a timer
 * coroutine on the zombie's EffectableObject. That coroutine sets the immunity flag once the delay
 * has passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelChallengeEffectImmunity : LevelChallengeMod
{
    int ImmunityDelay
    {
        get
        {
            // Level 0 gives 15 seconds and level 1 gives 10.
            return 15 - 5 * level;
        }
    }

    public LevelChallengeEffectImmunity ()
    {
        type = Type.effectImmunity;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, ImmunityDelay);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }


    void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic)
    {
        var effectable = zombieLogic.GetComponent<EffectableObject>();
        if (effectable != null)
        {
            // Running the coroutine on the effectable ties it to that object, so Unity stops it if
            // the object is destroyed or deactivated.
            effectable.StartCoroutine(SetEffectImmunity(effectable));
        }
    }


    IEnumerator SetEffectImmunity(EffectableObject effectable)
    {
        yield return new WaitForSeconds(ImmunityDelay);
        // Skips zombies that were destroyed or disabled during the wait.
        if (effectable != null && effectable.isActiveAndEnabled)
        {
            effectable.ImmuneToAllEffects = true;
        }
    }
}
