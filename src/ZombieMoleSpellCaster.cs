/*
 * Cycles a mole zombie between the surface and underground using two spells, DigIn and DigOut.
 * StartCastSpell begins either spell. DigIn lowers the zombie's exposure, and EnterUnderground
 * then hides it at depth, invulnerable and without a collider. DigOut brings it back to ground
 * level; HeadOut kills nearby destructables and restores effects, and FinishCastSpell on DigOut
 * calls ExitUnderground, which raises OnMoleExitUnderground. All transitions share
 * lastCastSpellTIme as one timer, reset at cast start and again on arrival underground or above
 * ground, so each dwell period counts from the latest transition.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class ZombieMoleSpellCaster : BasicCharacterSpellCaster 
{
    public enum SpellID
    {
        DigIn = 0, DigOut = 1
    }

    /// <summary>
    /// Forwards to ZombieLogic's flag, so it only works after Awake has fetched zombieLogic.
    /// </summary>
    public bool IsUnderground { get { return zombieLogic.isUnderground; } set { zombieLogic.isUnderground = value; } }

    /// <summary>
    /// Static, so a subscriber hears every mole's exit and receives that mole as the argument.
    /// </summary>
    public static event Action<ZombieMoleSpellCaster> OnMoleExitUnderground;

    public GameObject hole;

    public GameObject fx_digIn_explosion;
    public GameObject fx_digOut_explosion;

    /// <summary>
    /// Bounds for the underground dwell time, which Awake rolls once per instance; it is not rolled
    /// again for each cycle.
    /// </summary>
    public float underGroundTimeMin = 6f;
    public float underGroundTimeMax = 9f;

    public float ongroundTimeMin = 4f;
    public float ongroundTimeMax = 5f;

    public AudioSource m_Audio;
    public AudioSource s_Audio;
    public AudioClip sfx_Jump;
    public AudioClip sfx_DrillIn;
    public AudioClip sfx_Flying;
    public AudioClip sfx_Digging;
    public AudioClip sfx_DigOut;

    /// <summary>
    /// Seconds left in the current dwell period; it goes negative once the period has passed.
    /// Example: underground, underGroundTime 7, last transition at 10 and now 12 gives 7 - 2 = 5.
    /// </summary>
    public float TimeToNextTransition 
    {
        get 
        { 
            float period = IsUnderground ? underGroundTime : ongroundTime;
            return period - (Time.time - lastCastSpellTIme);
        }
    }

    IFaintable faintable;
    ZombieLogic zombieLogic;

    SpellID curSpellID;
    float underGroundTime;
    float ongroundTime;
    Collider[] digoutHeap;

    public override void SetActive(bool active) 
    {
        base.SetActive(active);

        if (active)
        {
            IsUnderground = false;

            // In survival mode, -99 makes the onground period count as already elapsed, so DigIn
            // is allowed at once.
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
            {
                lastCastSpellTIme = -99f;
            }
            else
            {
                // This makes the elapsed time equal ongroundTime minus the delay. Example:
                // ongroundTime 4.5, delay 2, now 100 gives 97.5, so DigIn unlocks just after 102.
                lastCastSpellTIme = Time.time - ongroundTime + castSpellDelayAfterActive;    
            }
        }

    }

    protected override void Awake() 
    {
        base.Awake();

        faintable = gameObject.GetComponent<IFaintable>();

        underGroundTime = UnityEngine.Random.Range(underGroundTimeMin, underGroundTimeMax);
        ongroundTime = UnityEngine.Random.Range(ongroundTimeMin, ongroundTimeMax);

        // The overlap buffer holds two entries, so HeadOut handles at most two destructables per
        // dig-out.
        digoutHeap = new Collider[2];

        zombieLogic = GetComponent<ZombieLogic>();
    }

    public override bool CanCastSpell(int spellID)
    {
        if(isCastingSpell)
        {
            return false;
        }

        // DigIn needs the mole on the surface, the onground period passed and no faint. Every
        // other ID, DigOut included, needs it underground with the underground period passed;
        // faint is not checked for those.
        if (spellID == (int)SpellID.DigIn && !IsUnderground 
            && (Time.time - lastCastSpellTIme) > ongroundTime 
            && !faintable.InFaint)
        {
            return true;
        }
        else if (spellID != (int)SpellID.DigIn && IsUnderground 
            && (Time.time - lastCastSpellTIme) > underGroundTime)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Restarting the timer here means the dwell checks in CanCastSpell count from the start of
    /// this cast.
    /// </summary>
    public override void StartCastSpell(int spellID = (int)SpellID.DigIn)
    {
        isCastingSpell = true;
        lastCastSpellTIme = Time.time;

        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(spellID, 1.5f, true));

        curSpellID = (SpellID)spellID;
        

        if (curSpellID == SpellID.DigOut)
        {
            AudioManager.Stop(s_Audio);
            AudioManager.PlayAudio(m_Audio, sfx_DigOut, false);

            // Undoes the y of -5 set in EnterUnderground.
            transform.position = new Vector3(transform.position.x, 0f, transform.position.z);

            hole.SetActive(true);

            // Reverses EnterUnderground: the long invulnerability ends and the collider is turned
            // back on.
            ExecuteEvents.Execute<IInvulnerable>(gameObject, null, (x, y) => x.ExitInvulnerable());
            ExecuteEvents.Execute<CharacterPhysics>(gameObject, null, (x, y) => x.ToggleCollider(true));

            if (fx_digOut_explosion != null)
            {
                Vector3 origin = transform.position;
                origin.y = 0f;
                GameObject.Instantiate(fx_digOut_explosion, origin, fx_digOut_explosion.transform.rotation);
            }
        }
        else if (curSpellID == SpellID.DigIn)
        {   
            // DigIn only prepares the mole here; the descent itself happens in EnterUnderground.
            // HeadOut later re-enables effects and sets the hit degree to mid.
            faintable.MyHitDegree = HitDegree.super;
            GetComponent<IStimulatable>().canStimulated = false;
            GetComponent<EffectableObject>().SetActive(false);
        }
    }

    public void BeginEnterUnderground()
    {
        AudioManager.PlayAudio(m_Audio, sfx_Jump, false);
    }

    public void BeginAirWave()
    {
        AudioManager.PlayAudio(m_Audio, sfx_Flying, false);
    }

    public void EnterUnderground()
    {
        // The timer restarts on arrival below, so underGroundTime counts from here and not from
        // the cast start.
        lastCastSpellTIme = Time.time;

        hole.SetActive(false);

        ExecuteEvents.Execute<CharacterPhysics>(gameObject, null, (x, y) => x.ToggleCollider(false));
        // The huge duration keeps the mole invulnerable until DigOut calls ExitInvulnerable.
        ExecuteEvents.Execute<IInvulnerable>(gameObject, null, (x, y) => x.EnterInvulnerable(100000000f));
        ExecuteEvents.Execute<IEffectable>(gameObject, null, (x, y) => x.KillAll());

        // Hides the mole 5 units below the surface.
        transform.position = new Vector3(transform.position.x, -5f, transform.position.z);

        IsUnderground = true;   

        if (fx_digIn_explosion != null)
        {
            // The effect spawns at the surface point above the mole, not at its buried position.
            Vector3 origin = transform.position;
            origin.y = 0f;
            GameObject.Instantiate(fx_digIn_explosion, origin, fx_digIn_explosion.transform.rotation);
        }

        AudioManager.PlayAudio(m_Audio, sfx_DrillIn, false);
        // The digging sound loops on s_Audio until DigOut stops it.
        AudioManager.PlayAudio(s_Audio, sfx_Digging, true);
    }

    public void ExitUnderground()
    {
        // Restarts the timer so the onground dwell counts from the moment the mole has emerged.
        lastCastSpellTIme = Time.time;

        ExecuteEvents.Execute<IAttackable>(gameObject, null, (x, y) => x.IsAttackable = true);


        GetComponent<IStimulatable>().canStimulated = true;

        IsUnderground = false;   

        // The null check skips raising the event when there are no subscribers.
        if (OnMoleExitUnderground != null)
        {
            OnMoleExitUnderground(this);
        }
    }

    public void HeadOut() 
    {
        // Searches a 0.3-radius sphere at ground level under the mole and calls OnDeath(0, true)
        // on each destructable found.
        Vector3 origin = transform.position;
        origin.y = 0f;

        int count = Physics.OverlapSphereNonAlloc(origin, 0.3f, digoutHeap, GlobalSettings.destructable);
        CalculatedDamageData dmg = CalculatedDamageData.Max;

        for (int i = 0; i < count; i++)
        {
            ExecuteEvents.Execute<IDeath>(digoutHeap[i].gameObject, null, (x, y) => x.OnDeath(0, true));
        }
        GetComponent<EffectableObject>().SetActive(true);
        zombieLogic.MyHitDegree = HitDegree.mid;
    }

    public override void FinishCastSpell() 
    {
        // The guard makes repeat calls do nothing. Only a finished DigOut runs ExitUnderground; a
        // finished DigIn just returns the mole to idle.
        if (isCastingSpell)
        {
            isCastingSpell = false;

            if (curSpellID == SpellID.DigOut)
            {
                ExitUnderground();
            }
            
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimIdle(IdleAnimWay.normal));       
        }
    }

    /// <summary>
    /// When not already casting, waits for a faint to start and then end, then casts the default
    /// DigIn.
    /// </summary>
    IEnumerator WaitForDigInAfterFaint()
    {
        if (isCastingSpell)
        {
            yield break;
        }

        yield return new WaitUntil(() => faintable.InFaint);
        yield return new WaitWhile(() => faintable.InFaint);

        StartCastSpell();
    }
}
