/*
 * Base spell caster that keeps an activation flag, the time of the last cast and whether a cast is
 * in progress. InCoolDown compares the time since lastCastSpellTIme with SpellInterval, which
 * defaults to 10 seconds, as does SpellRadius. Most members are empty or fixed defaults for
 * subclasses to override.
 */
using UnityEngine;

public abstract class AbstracterCharacterSpellCaster : MonoBehaviour, ISpellCaster, IActive
{
    public bool drawGizmos;
    protected IAttributeContainerReference<Character> characterRef;

    [HideInInspector]
    public float lastCastSpellTIme;

    protected AbstracterCharacterSpellCaster() { }

    protected virtual void Awake()
    {

    }

    protected virtual float castSkillIntervalMultiplier
    {
        get
        {
            return 1f;
        }
    }

    public float LastCastSpellTime
    {
        get
        {
            return lastCastSpellTIme;
        }
    }

    protected bool isActivated = false;

    public virtual void SetActive(bool active)
    {
        isActivated = active;
    }

    public virtual bool IsActivated
    {
        get
        {
            return isActivated;
        }
    }

    public virtual void OnSpellAnimHit()
    {

    }

    #region ISpellCaster

    public virtual bool CanCastSpell(int spellID)
    {
        return true;
    }

    public virtual float SpellInterval
    {
        get
        {
            return 10f;
        }
    }

    public virtual bool InCoolDown
    {
        get
        {
            // lastCastSpellTIme starts at 0, so with the 10-second default the caster stays in
            // cooldown for the first 10 seconds of game time.
            return Time.time - lastCastSpellTIme < SpellInterval;
        }
    }

    public bool isCastingSpell { get; set; }


    public virtual void StartCastSpell(int spellID = 0)
    {
    }

    public virtual void FinishCastSpell()
    {
        // Only this method clears the casting flag; the base StartCastSpell never sets it.
        isCastingSpell = false;
    }


    public virtual void ExecuteSkill() { }

    public virtual float SpellRadius
    {
        get
        {
            return 10f;
        }
    }


    #endregion // ISpellCaster


}
