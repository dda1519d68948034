/*
 * Drives a character's Animator from gameplay calls such as idle, walk, hit, death, dance and
 * fire. Awake hashes parameter and state names once. Most calls then either fire a trigger, often
 * only when the current base-layer state differs, or play a state directly. In the MapCore scene
 * several calls skip triggers and health checks and jump straight into the state. Animator speed
 * is a CustomAttribute whose modifiers are pushed to Animator.speed on each add or remove and
 * cleared on disable.
 */
using UnityEngine;

public class CharacterAnimLogic : MonoBehaviour, CharacterAnim, IActive
{
    protected Animator anim;
    /// <summary>
    /// Idle, dance and dance-over need this to be present; hit and fall-down tolerate its absence.
    /// </summary>
    protected IHealth health;

    protected float currentMovementSpeed;
    protected float walkAnimSpeed;

    protected float updateTime = 0.2f;
    protected float updateTimer = 0;

    /// <summary>
    /// Parameter hashes for the controller's floats and triggers; state hashes follow further down.
    /// </summary>
    protected int anim_hash_Speed;
    protected int anim_hash_IdleWay;
    protected int anim_hash_WalkWay;
    protected int anim_hash_DeadWay;
    protected int anim_hash_FaintWay;
    protected int anim_hash_DanceWay;
    protected int anim_hash_SpellWay;
    protected int anim_hash_hitWay;
    protected int anim_hash_prepaerAttackWay;
    protected int anim_hash_trigPrepareAttack;
    protected int anim_hash_trigSpell;
    protected int anim_hash_trigDead;
    protected int anim_hash_trigAttack;
    protected int anim_hash_trigIdle;
    protected int anim_hash_trigWalk;
    protected int anim_hash_trigHit;
    protected int anim_hash_trigOnFire;
    protected int anim_hash_trigOffFire;
    protected int anim_hash_trigFaint;
    protected int anim_hash_trigUnfaint;
    protected int anim_hash_trigAlert;
    protected int anim_hash_trigDance;
    protected int anim_hash_trigOffDance;
    protected int anim_hash_trigStandUp;
    protected int anim_hash_trigFalldown;

    protected int anim_hash_dead;
    protected int anim_hash_alerted;
    protected int anim_hash_faint;
    protected int anim_hash_attack;
    protected int anim_hash_raiseHand;
    protected int anim_hash_idle;
    protected int anim_hash_hit;
    protected int anim_hash_fallDown;
    protected int anim_hash_standUp;
    protected int anim_hash_spell;
    protected int anim_hash_walk;
    protected int anim_hash_onfire;
    protected int anim_hash_dance;
    protected int anim_hash_digin;
    protected int anim_hash_digout;

    protected bool checkCurrentScene = false;
    protected bool inMapScene = false;

    /// <summary>
    /// The scene name is checked once per component and cached, so a component that outlives a
    /// scene change keeps its first answer.
    /// </summary>
    protected bool playAnimationDirectly
    {
        get
        {
            if (!checkCurrentScene)
            {
                checkCurrentScene = true;
                inMapScene = GlobalGameController.currentScene.Equals("MapCore");
            }
            return inMapScene;
        }
    }

    protected bool isActive;

    public bool canChangeAnimSpeed = true;
    /// <summary>
    /// Its base comes from the animator speed in Awake, and its CurrentValue is what gets written
    /// to Animator.speed.
    /// </summary>
    protected CustomAttribute animatorSpeed = new CustomAttribute(1f);

    protected virtual void Awake()
    {
        anim = gameObject.GetComponentInChildren<Animator>();
        health = GetComponent<IHealth>();

        anim_hash_Speed = Animator.StringToHash("Speed");
        anim_hash_IdleWay = Animator.StringToHash("IdleWay");
        anim_hash_WalkWay = Animator.StringToHash("WalkWay");
        anim_hash_DeadWay = Animator.StringToHash("DeadWay");
        anim_hash_FaintWay = Animator.StringToHash("FaintWay");
        anim_hash_DanceWay = Animator.StringToHash("DanceWay");
        anim_hash_SpellWay = Animator.StringToHash("SpellWay");
        anim_hash_hitWay = Animator.StringToHash("HitWay");
        anim_hash_prepaerAttackWay = Animator.StringToHash("PrepareAttackWay");

        anim_hash_trigDead = Animator.StringToHash("trigDead");
        anim_hash_trigAttack = Animator.StringToHash("trigAttack");
        anim_hash_trigSpell = Animator.StringToHash("trigSpell");
        anim_hash_trigIdle = Animator.StringToHash("trigIdle");
        anim_hash_trigWalk = Animator.StringToHash("trigWalk");
        anim_hash_trigHit = Animator.StringToHash("trigHit");
        anim_hash_trigOnFire = Animator.StringToHash("trigOnFire");
        anim_hash_trigOffFire = Animator.StringToHash("trigOffFire");
        anim_hash_trigFaint = Animator.StringToHash("trigFaint");
        anim_hash_trigUnfaint = Animator.StringToHash("trigUnfaint");
        anim_hash_trigAlert = Animator.StringToHash("trigAlert");
        anim_hash_trigDance = Animator.StringToHash("trigDance");
        anim_hash_trigOffDance = Animator.StringToHash("trigOffDance");
        anim_hash_trigStandUp = Animator.StringToHash("trigStandUp");
        anim_hash_trigFalldown = Animator.StringToHash("trigFallDown");
        anim_hash_trigPrepareAttack = Animator.StringToHash("trigPrepareAttack");

        // Names prefixed with Base Layer are full-path hashes, compared against
        // AnimatorStateInfo.fullPathHash in the idle and dance checks and also accepted by
        // Animator.Play.
        anim_hash_alerted = Animator.StringToHash("Base Layer.Alerted");
        anim_hash_faint = Animator.StringToHash("Base Layer.Faint");
        anim_hash_attack = Animator.StringToHash("Base Layer.Attack");
        anim_hash_raiseHand = Animator.StringToHash("Base Layer.RaiseHand");
        anim_hash_idle = Animator.StringToHash("Base Layer.Idle");
        anim_hash_hit = Animator.StringToHash("Base Layer.Hit");
        anim_hash_fallDown = Animator.StringToHash("Base Layer.FallDown");
        anim_hash_standUp = Animator.StringToHash("Base Layer.StandUp");
        anim_hash_spell = Animator.StringToHash("Base Layer.CastSpell");
        anim_hash_walk = Animator.StringToHash("Base Layer.Walk");
        anim_hash_onfire = Animator.StringToHash("Base Layer.OnFire");
        anim_hash_dance = Animator.StringToHash("Base Layer.Dance");
        // Dig In and Dead are hashed as short names, which Animator.Play also accepts.
        anim_hash_digin = Animator.StringToHash("Dig In");
        anim_hash_digout = Animator.StringToHash("Base Layer.Dig Out");
        anim_hash_dead = Animator.StringToHash("Dead");

        if (anim != null)
        {
            // Without an animator the speed base keeps the 1 given at construction.
            animatorSpeed.BaseValue = anim.speed;
        }
    }

    protected virtual void Start()
    {
        if (anim == null)
        {
            // Falls back to the first child's Animator; GetChild(0) throws when this object has no
            // children.
            anim = transform.GetChild(0).GetComponent<Animator>();
        }
        // The error is logged only when DebugLogUtility allows gameplay logs at MEDIUM degree.
        if (anim == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
        {
            Debug.LogError("Cannot find animator");
        }
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
        // Drops every speed modifier and writes the base speed back, so slow or haste effects do
        // not carry over when the object is enabled again.
        if (animatorSpeed != null)
        {
            animatorSpeed.ClearModifier();
            if (anim != null)
            {
                anim.speed = animatorSpeed.CurrentValue;
            }
        }
    }

    public void SetAnimator(Animator _animator)
    {
        anim = _animator;
    }

    public Animator GetAnimator()
    {
        return anim;
    }

    public void ResetAllTrigger()
    {
        // Skipped when the animator is missing or not yet initialized, so it can be called before
        // the Animator is ready.
        if (anim != null && anim.isInitialized)
        {
            anim.ResetTrigger(anim_hash_trigDead);
            anim.ResetTrigger(anim_hash_trigAttack);
            anim.ResetTrigger(anim_hash_trigIdle);
            anim.ResetTrigger(anim_hash_trigWalk);
            anim.ResetTrigger(anim_hash_trigHit);
            anim.ResetTrigger(anim_hash_trigOnFire);
            anim.ResetTrigger(anim_hash_trigOffFire);
            anim.ResetTrigger(anim_hash_trigFaint);
            anim.ResetTrigger(anim_hash_trigUnfaint);
            anim.ResetTrigger(anim_hash_trigAlert);
            anim.ResetTrigger(anim_hash_trigDance);
            anim.ResetTrigger(anim_hash_trigOffDance);
            anim.ResetTrigger(anim_hash_raiseHand);
            anim.ResetTrigger(anim_hash_trigPrepareAttack);
        }
    }

	public void SetActive(bool active)
	{
		isActive = active;
	}

	public bool IsActivated
	{
		get
		{
			return isActive;
		}
	}

	public virtual void OnAnimAttack(float attackWay, float attackSpeed = 1f)
    {
        anim.SetTrigger(anim_hash_trigAttack);
    }

    public virtual void OnAnimPrepareAttack(float prepareAttackWay = 0, int step = 0)
    {
        // Both values are set in the same call, so the float is already in place when the animator
        // next evaluates the trigger.
        anim.SetTrigger(anim_hash_trigPrepareAttack);
        anim.SetFloat(anim_hash_prepaerAttackWay, prepareAttackWay);
    }

    public virtual void OnAnimSpell(float spellWay, float spellSpeed = 1f, bool autoIdleAfterSpell = true)
    {
        // Clearing pending triggers first stops a queued transition from pulling the animator out
        // of the spell; Play with layer -1 and time 0 restarts the spell state from its beginning.
        ResetAllTrigger();
        anim.Play(anim_hash_spell, -1, 0f);
    }

    public virtual void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
    {
        // In the map scene idle is played directly and restarted, with no death or dance handling.
        if (playAnimationDirectly)
        {
            anim.SetFloat(anim_hash_IdleWay, (float)idleWay);
            anim.Play(anim_hash_idle, -1, 0f);
            return;
        }

        // Dead characters keep their current state and idle is ignored.
        if (health.IsDead)
        {
            return;
        }

        AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);

        // A dancing character also gets trigOffDance alongside trigIdle.
        if (info.fullPathHash == anim_hash_dance)
        {
            anim.SetTrigger(anim_hash_trigOffDance);
        }

        anim.SetFloat(anim_hash_IdleWay, (float)idleWay);
        // trigIdle fires only outside the Idle state; when already idle, only IdleWay changes.
        if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash != anim_hash_idle)
        {
            anim.SetTrigger(anim_hash_trigIdle);
        }
    }

    public virtual void OnAnimWalk(WalkAnimWay walkAnimWay = WalkAnimWay.normal)
    {
        if (playAnimationDirectly)
        {
            anim.SetFloat(anim_hash_WalkWay, (float)walkAnimWay);
            anim.Play(anim_hash_walk, -1, 0f);
            return;
        }

        // IsName compares the short state name, so any layer-0 state called Walk counts.
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Walk"))
        {
            anim.SetTrigger(anim_hash_trigWalk);
        }
    }

    public virtual void OnAnimAlert()
    {
        if (playAnimationDirectly)
        {
            // In the map scene alert reuses the hit state.
            anim.Play(anim_hash_hit, -1, 0f);
            return;
        }
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Alerted"))
        {
            anim.SetTrigger(anim_hash_trigAlert);
        }
    }

    public virtual void OnAnimHit(HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false, bool random = false)
    {
        if (playAnimationDirectly)
        {
            anim.Play(anim_hash_hit, -1, 0f);
            return;
        }

        // Hits on a dead character, or on one without IHealth, are ignored.
        if (health != null && !health.IsDead)
        {
            anim.SetFloat(anim_hash_hitWay, (float)hitAnimWay);
            anim.SetTrigger(anim_hash_trigHit);
        }
    }

    public virtual void OnAnimDeath(float dieWay = 0f, bool random = true)
    {
        // Speed is forced to 1 so death plays at normal pace whatever modifiers are active; the
        // modifiers themselves stay.
        anim.speed = 1.0f;
        int animId = 0;
        if (random)
        {
            // Random.Range with ints excludes the upper bound, so DeadWay is 0 or 1.
            animId = UnityEngine.Random.Range(0, 2);
            anim.SetFloat(anim_hash_DeadWay, animId);
        }
        else
        {
            anim.SetFloat(anim_hash_DeadWay, dieWay);
        }
        anim.Play(anim_hash_dead);
    }

    public virtual void OnAnimFaint(FaintAnimWay faintAnimWay = FaintAnimWay.frozen)
    {
        anim.SetTrigger(anim_hash_trigFaint);
    }

    public virtual void OnAnimUnfaint()
    {
        // Unfaint fires only while in the Frozen state, so calls during other states do nothing.
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Frozen"))
        {
            anim.SetTrigger(anim_hash_trigUnfaint);
        }
    }

    public virtual void OnAnimDance(DanceType danceType)
    {
        if (playAnimationDirectly)
        {
            anim.Play(anim_hash_dance, -1, 0f);
            return;
        }

        // Outside the map scene a dead character never starts dancing.
        if (health.IsDead)
        {
            return;
        }

        // Dance parameters and the trigger are set only when not already dancing, so a second call
        // neither restarts nor changes the dance.
        if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash != anim_hash_dance)
        {
            anim.SetFloat(anim_hash_DanceWay, (float)danceType);
            anim.SetTrigger(anim_hash_trigDance);
        }
    }

    public virtual void OnAnimDanceOver()
    {
        if (health.IsDead)
        {
            return;
        }

        // Only a living character that is currently dancing gets trigOffDance.
        if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == anim_hash_dance)
        {
            anim.SetTrigger(anim_hash_trigOffDance);
        }
    }

    public virtual void OnAnimOnFire()
    {
        // Skips the trigger while already OnFire so it is not left pending.
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName("OnFire"))
        {
            anim.SetTrigger(anim_hash_trigOnFire);
        }
    }

    public virtual void OnAnimOffFire()
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("OnFire"))
        {
            anim.SetTrigger(anim_hash_trigOffFire);
            // Also clears a pending OnFire trigger so it cannot send the animator straight back
            // into OnFire.
            anim.ResetTrigger(anim_hash_trigOnFire);
        }
    }

    public virtual void OnAnimFallDown(FallDownAnimWay falldownAnimWay = FallDownAnimWay.random)
    {
        if (health != null && !health.IsDead)
        {
            // Resets trigFallDown and plays FallDown directly, only for a living character with
            // IHealth.
            anim.ResetTrigger(anim_hash_trigFalldown);
            anim.Play(anim_hash_fallDown);
        }
    }

    public virtual void OnAnimStandUp()
    {
        anim.SetTrigger(anim_hash_trigStandUp);
    }

    public virtual void OnAnimDigIn()
    {
        // Restarts the dig states from time 0 on whichever layer holds them.
        anim.Play(anim_hash_digin, -1, 0f);
    }

    public virtual void OnAnimDigOut()
    {
        anim.Play(anim_hash_digout, -1, 0f);
    }

    public void AddAnimatorSpeedModifier(AttributeModifier modifier)
    {
        if (animatorSpeed != null)
        {
            animatorSpeed.AddModifier(modifier);

            if (anim != null)
            {
                // Pushes the recomputed speed right away; without an animator the modifier is
                // still recorded.
                anim.speed = animatorSpeed.CurrentValue;
            }
        }
    }

    public void RemoveAnimatorSpeedModifier(AttributeModifier modifier)
    {
        if (animatorSpeed != null)
        {
            animatorSpeed.RemoveModifier(modifier);
            if (anim != null)
            {
                // The speed is rewritten after each removal, so it always reflects the remaining
                // modifiers.
                anim.speed = animatorSpeed.CurrentValue;
            }
        }
    }
}
