/*
 * Freezes a target for Duration. Start faints it, toggles its collider, freezes its rigidbody,
 * unequips it, plays an activation sound and pushes a grayscale tint. Update shapes the animator
 * over the countdown in three phases: a slow-down ramp, a middle phase with the animator disabled,
 * and a speed-up ramp near the end. Die removes the tint and modifier and re-enables the animator.
 * AddStack restarts the countdown and re-enters the faint. The activation clip is static, loaded
 * once and cleared by ClearReference.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 時止：在時間結束前，會一直保持faint狀態
/// </summary>
public class BattleEffectTimestop : BattleEffect {

    private EffectableObjectColorMod colorMod;

    /// <summary>
    /// The default of 20 is replaced by Duration in Start and drives both phase thresholds.
    /// </summary>
    private float frozenTime = 20f;

    /// <summary>
    /// 自動進入減速之時間。
    /// </summary>
    private float slowdownTime = 0.05f;

    /// <summary>
    /// 自動進入加速之時間。
    /// </summary>
    private float speedupTime = 0.1f;

    /// <summary>
    /// Not used by the shown code; the tint is grayscale only.
    /// </summary>
    private Color frozenMainColor = new Color(200f / 255f, 200f / 255f, 200f / 255f);

    private Color frozenAdditiveColor = new Color(100f / 255f, 100f / 255f, 100f / 255f);

    private Animator targetAnimator;

    private CharacterAnimLogic animLogic;

    public GameObject Target {
        get {
            return target;
        }
    }

    private AttributeModifier animSpeedModifier;
    public static AudioClip sfx_timestopActivate;

    public BattleEffectTimestop(Character _sender)
    {
        this.attribute.name = BattleEffectName.timestop;
        this.attribute.element = ElementType.Nature;
        this.durationFade = true;
        this.sender = _sender;
        this.genes = BattleEffectGenre.faint;
        this.colorMod = new EffectableObjectColorMod();
        this.colorMod.grayScale = true;
        this.dieOnTargetDeath = true;
        this.isStackable = true;

        if(sfx_timestopActivate == null)
        {
            sfx_timestopActivate = Resources.Load<AudioClip>("Audio/sfx_exorcistSeal");
        }

        animSpeedModifier = new AttributeModifier(1f, AttributeModifierAlgorithmType.Equal);
    }

    public override void ClearReference()
    {
        sfx_timestopActivate = null;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        if (this.Duration <= 0f)
        {
            if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            {
                Debug.LogError("fTime <= 0");
                return;
            }
        }

        // Captured once per start, so the phase boundaries stay tied to this start's duration even
        // after AddStack resets timer.
        frozenTime = Duration;

        timer = frozenTime;
        ExecuteEvents.Execute<IFaintable>(target, null, (x, y) =>
        {
            x.EnterFaint(Duration);
        });
        ExecuteEvents.Execute<CharacterPhysics>(target, null, (x, y) =>
        {
            x.ToggleCollider(true);
        });
        ExecuteEvents.Execute<CharacterPhysics>(target, null, (x, y) =>
        {
            x.FreezeRigidbody();
        });
        ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) =>
        {
            x.UnequipAll();
        });

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_timestopActivate, false);

        // The tint needs the inherited effectable reference; Die uses the same check before
        // removing it by name.
        if(target_Effectable != null)
        {
            target_ChangeColorMod.PushColorChange(colorMod);
        }

        // The animator may sit on a child, while the anim logic is looked up on the root; both are
        // optional.
        targetAnimator = target.GetComponentInChildren<Animator>();
        animLogic = target.GetComponent<CharacterAnimLogic>();
    }

    public override void Update () {
        if (isActive == false)
            return;

        if (timer > 0f)
        {
            timer -= Time.deltaTime;

            // Example with frozenTime 20: the slow-down phase covers timer 20 to 19 (the first
            // 5%), the speed-up phase covers timer below 2 (the last 10%), and the animator is
            // disabled in between.
            if(timer > (frozenTime - slowdownTime * frozenTime))
            {
                if (animLogic != null)
                {
                    // Ramps from 1 at the start down to 0 at timer 19 in the example, and the same
                    // modifier instance is re-added each frame with its new value.
                    animSpeedModifier.value = 1f - ((frozenTime - timer) / (slowdownTime * frozenTime));
                    animLogic.AddAnimatorSpeedModifier(animSpeedModifier);
                }
            }
            else if (timer < speedupTime * frozenTime)
            {
                if (targetAnimator != null)
                {
                    targetAnimator.enabled = true;
                }

                if (animLogic != null)
                {
                    // Ramps from 0 at timer 2 up to 1 at timer 0, after the animator has been
                    // re-enabled.
                    animSpeedModifier.value = 1f - (timer / (speedupTime * frozenTime));
                    animLogic.AddAnimatorSpeedModifier(animSpeedModifier);
                }
            }
            else
            {
                if (animLogic != null)
                {
                    // In the middle phase the modifier is removed and the animator disabled, so
                    // the pose holds still.
                    animLogic.RemoveAnimatorSpeedModifier(animSpeedModifier);
                }

                if (targetAnimator != null)
                {
                    targetAnimator.enabled = false;
                }
            }
        }
        else if (timer <= 0f)
        {
            timer = 0f;
            Die();
        }
    }

    public override void Die()
    {
        if (target_Effectable != null)
        {
            target_ChangeColorMod.RemoveColorChange(colorMod.name);
        }

        if(animLogic != null)
        {
            animLogic.RemoveAnimatorSpeedModifier(animSpeedModifier);
        }

        if (targetAnimator != null)
        {
            targetAnimator.enabled = true;// 時止結束，恢復attack與walk的動畫。但還是faint
            // Nulled so a later Die call does not touch the animator again.
            targetAnimator = null;
        }

        base.Die();
    }

    public override void AddStack(int level = 1)
    {
        if (isStackable == false)
            return;

        if (timer > 0f)// 目前生效中的 EffectPack Duration，刷新 Pack Duration
        {
            // Only a running timestop is extended; timer resets to Duration while frozenTime keeps
            // the value from Start.
            timer = Duration;

            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => 
            {
                x.EnterFaint(Duration);
            });
        }
    }
}
