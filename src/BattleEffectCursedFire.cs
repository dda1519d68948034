/*
 * Applies a burn variant that, on zombies without the boss flag, repeatedly makes the target
 * "lost": it faints and spins in place for a couple of seconds. A kick during that time lengthens
 * the spin and starts a coroutine that, every quarter second, knocks down and damages other
 * zombies near the target, then knocks the target down too. Update drives the lost countdown and
 * an optional doom countdown; when doom expires it deals one heavy hit, knocks the target down and
 * ends the effect. The coroutines run on the BattleController singleton and coordinate with the
 * effect only through isLost, isKicked and faintTimer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BattleEffectCursedFire : BattleEffectBurn
{
    [Header("Cursed fire")]
    public float lost_interval;
    /// <summary>
    /// The first episode comes 0.5 s after Start. Trigger then resets this to lost_interval.
    /// </summary>
    float lost_timer;
    float faintDuration = 2;
    /// <summary>
    /// Remaining spin time. Trigger's loop runs while this is above zero, and OnKicked raises it to
    /// twice faintDuration (4 s) to stretch the current spin.
    /// </summary>
    float faintTimer;
    IFaintable faintable;
    /// <summary>
    /// Spin speed in degrees per second: 1440, which is four full turns each second.
    /// </summary>
    float rotateSpeed = 360 * 4;

    /// <summary>
    /// Shared by all instances. ClearReference nulls it so the next Start loads it again.
    /// </summary>
    static GameObject fireVfxPrefab;

    public float kicked_aoe_damageMultiplier = 0.8f;
    public float kicked_aoe_radius = 3f;
    public float kicked_aoe_faintDuration = 3f;
    /// <summary>
    /// Its damage is set in Start from the sender's attack and dealt unchanged to every zombie in
    /// range on each AoE tick.
    /// </summary>
    CalculatedDamageData kicked_aoe_damageData;
    /// <summary>
    /// Start clears this for targets without ZombieLogic or flagged as bosses, which blocks both
    /// TriggerLost and OnKicked. Die sets it back to true.
    /// </summary>
    bool targetCanLost = true;
    bool isKicked;
    IHealth targetHealth;

    GameObject fx_whirlwind_prefab;
    GameObject fx_whirlwind_instance;
    GameObject fx_hitFx_prefab;

    public BattleEffectCursedFire(Character _sender) : base(_sender)
    {
        attribute.name = BattleEffectName.cursedFire;
        dieOnTargetDeath = true;

        // Doom hits use an element multiplier of 50 and take element relations into account.
        doom_damageParam.elementMultiplier = 50f;
        doom_damageParam.considerElementRelation = true;
    }

    bool isLost;
    public bool IsLost
    {
        get
        {
            return isLost;
        }
    }

    public override void ClearReference()
    {
        base.ClearReference();
        fireVfxPrefab = null;
    }

    public override void Start(GameObject _target)
    {
        if (fireVfxPrefab == null)
        {
            fireVfxPrefab = Resources.Load<GameObject>("Prefabs/Particles/ParticleZombieOnFire_Lvl3");
        }
        // The prefab is handed to the burn base before base.Start so the base's fire effect uses
        // this particle.
        this.override_fx_burn_prefab = fireVfxPrefab;

        base.Start(_target);
        // If base.Start left the effect inactive, none of the cursed-fire state is set up.
        if (!isActive)
            return;
        if (lost_interval <= 0)
        {
            lost_interval = 5;
        }
        timer = Duration;

        targetHealth = target.GetComponent<IHealth>();
        faintable = target.GetComponent<IFaintable>();
        lost_timer = 0.5f;
        isLost = false;
        isKicked = false;

        if (sender != null)
        {
            // For example, attack 47 × 0.8 = 37.6, which truncates to 37. With no sender, a flat
            // 30 is used instead.
            kicked_aoe_damageData.damage = (int)(sender.GetAttribute(CharacterAttributeName.Attack).CurrentValue * kicked_aoe_damageMultiplier);
        }
        else
        {
            kicked_aoe_damageData.damage = 30;
        }
        kicked_aoe_damageData.source = OverrideDamageSource;
        var zombieLogic = target.GetComponent<ZombieLogic>();
        if (zombieLogic == null || zombieLogic.isBoss)
        {
            targetCanLost = false;
        }
        if (fx_whirlwind_prefab == null)
        {
            fx_whirlwind_prefab = Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath("Particle_ZombieLostWind", PrefabsGenre.Particles));
        }
        if (fx_hitFx_prefab == null)
        {
            fx_hitFx_prefab = Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath("ZombieHitByNormalBall_1", PrefabsGenre.Particles));
        }
        // doom_timer above zero is what arms the countdown in Update. With doom disabled it keeps
        // its previous value, which is 0 for a new instance.
        if (doom_enabled)
        {
            doom_timer = doom_delay;
        }
    }

    public override void Update()
    {
        base.Update();
        if (fx_whirlwind_instance != null && target != null)
        {
            // Keeps the whirlwind one unit above the target while it spins.
            fx_whirlwind_instance.transform.position = target.transform.position + Vector3.up;
        }

        // The lost countdown ticks only while the target is alive and not fainted, so time spent
        // fainted does not count toward the next episode.
        if (isActive && targetCanLost && targetHealth != null && !targetHealth.IsDead && faintable != null && !faintable.InFaint)
        {
            if (lost_timer < 0)
            {
                TriggerLost();
            }
            else
            {
                lost_timer -= Time.deltaTime;
            }
        }

        // Doom fires once, on the frame the timer crosses zero, and Doom itself ends the effect
        // through Die.
        if (isActive && target != null && doom_timer > 0)
        {
            doom_timer -= Time.deltaTime;
            if (doom_timer <= 0)
            {
                Doom(target);
            }
        }
    }

    public override void Die()
    {
        base.Die();
        targetCanLost = true;
        targetHealth = null;
        canBePurged = false;
        // Clearing isLost also stops a running spin or AoE coroutine at its next loop check.
        isLost = false;
    }

    public void TriggerLost()
    {
        if (isLost == false && isActive && targetCanLost)
        {
            // The coroutine runs on BattleController, not on this effect, so it continues until
            // its own loop conditions fail.
            SingleInstance<BattleController>.Instance.StartCoroutine(Trigger());
        }
    }

    IEnumerator Trigger()
    {
        isLost = true;
        // The next episode is counted from the start of this one.
        lost_timer = lost_interval;

        var dir = Random.insideUnitCircle;
        faintable.EnterFaint(faintDuration);
        faintTimer = faintDuration;

        var targetRigidbody = target.GetComponent<Rigidbody>();

        // The spin stops early if isLost is cleared, the target is destroyed or deactivated, or
        // the target has no Rigidbody.
        while (isLost && target != null && target.activeSelf && faintTimer > 0 && targetRigidbody != null)
        {
            // While the target is fallen down, rotation is skipped but faintTimer keeps running.
            if (faintable.IsFallDown == false)
            {
                var rot = target.transform.rotation * Quaternion.Euler(0, rotateSpeed * Time.deltaTime, 0);
                targetRigidbody.MoveRotation(rot);
            }
            faintTimer -= Time.deltaTime;
            yield return null;
        }
        // Clearing isLost here also ends a running AoE loop at its next tick.
        isLost = false;
        isKicked = false;
    }

    IEnumerator DamageNearbyZombiesWhenKicked()
    {
        if (fx_whirlwind_prefab != null)
        {
            fx_whirlwind_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_whirlwind_prefab, target.transform.position + Vector3.up,
                                    fx_whirlwind_prefab.transform.rotation);
        }

        WaitForSeconds waitForTick = new WaitForSeconds(0.25f);
        // Kept here because the spin clears isKicked when it ends, before this loop's last check.
        bool wasKicked = isKicked;
        // Passes run 0.25 s apart, so a zombie that stays within range is knocked down and damaged
        // on every tick.
        while (isLost && target != null && isActive)
        {
            for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
            {
                GameObject zombie = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
                if (zombie == target || zombie == null)
                    continue;
                float sqrDistance = CustomMethods.GetSquaredHorizontalDistance(target.transform.position, zombie.transform.position);
                // Squared horizontal distances are compared, so with radius 3 a zombie counts when
                // its squared distance is below 9.
                if (sqrDistance < kicked_aoe_radius * kicked_aoe_radius)
                {
                    ExecuteEvents.Execute<IFaintable>(zombie, null, delegate (IFaintable x, BaseEventData y)
                    {
                        x.FallDown(kicked_aoe_faintDuration, false, true, FallDownAnimWay.random);
                    });
                    ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, delegate (IOnAppyDamage x, BaseEventData y)
                    {
                        x.OnApplyDamage(kicked_aoe_damageData, showDamageFx: true);
                    });

                    // The hit particle sits one unit up, offset toward the target by the zombie's
                    // height scale. For example, a zombie at the origin with scale 1 and the
                    // target at (3,0,4) gives a direction of (0.6,0,0.8) and a position of
                    // (0.6,1,0.8).
                    Vector3 pos = zombie.transform.position + Vector3.up;
                    Vector3 dir = target.transform.position - zombie.transform.position;
                    dir.y = 0;
                    dir.Normalize();
                    dir *= zombie.transform.localScale.y;

                    pos += dir;

                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hitFx_prefab, pos);
                }
            }
            yield return waitForTick;
        }


        // After the AoE, the target is knocked down. isKicked is then cleared so a later kick can
        // start a new round.
        if (wasKicked)
        {
            ExecuteEvents.Execute<IFaintable>(target, null, delegate (IFaintable x, BaseEventData y)
            {
                x.FallDown(kicked_aoe_faintDuration, false, true, FallDownAnimWay.random);
            });
            isKicked = false;
        }

        // The whirlwind goes back to the pool, so Update stops moving it.
        if (fx_whirlwind_instance != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_whirlwind_instance);
            fx_whirlwind_instance = null;
        }
    }

    public void OnKicked()
    {
        // isLost is not checked here. If the target is not lost, the AoE loop body never runs and
        // the target goes straight to the final fall-down.
        if (!isKicked && targetCanLost)
        {
            isKicked = true;
            // This only lengthens a Trigger loop that is already running.
            faintTimer = faintDuration * 2;
            ExecuteEvents.Execute<IFaintable>(target, null, delegate (IFaintable x, BaseEventData y)
            {
                x.EnterFaint(faintDuration);
            });

            SingleInstance<BattleController>.Instance.StartCoroutine(DamageNearbyZombiesWhenKicked());
        }
    }

    /// <summary>
    /// Seconds from Start until doom, when doom_enabled is set.
    /// </summary>
    public int doom_delay = 15;
    float doom_timer = 0;
    [Header("Doom")]
    public bool doom_enabled = false;
    DamageCalculator.Param doom_damageParam;

    void Doom(GameObject doomedTarget)
    {
        // Damage scales with half the stack level, floored at 1: stackLevel 1 gives 1 and
        // stackLevel 5 gives 2.
        var damage = DamageCalculator.Calculate(
            sender,
            null,
            Mathf.Max(1, stackLevel / 2),
            OverrideDamageSource,
            doom_damageParam
        );
        ExecuteEvents.Execute<IOnAppyDamage>(doomedTarget, null, delegate (IOnAppyDamage x, BaseEventData y)
        {
            x.OnApplyDamage(damage);
        });
        ExecuteEvents.Execute<IFaintable>(doomedTarget, null, delegate (IFaintable x, BaseEventData y)
        {
            x.FallDown(3);
        });
        if (doom_vfx_prefab == null)
        {
            doom_vfx_prefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_FireImpactMega_2");
        }
        // Any exception from the particle spawn is swallowed, so Die still runs.
        try
        {
            Vector3 pos = doomedTarget.transform.position;
            pos.y += 1;
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(doom_vfx_prefab, pos);
        }
        catch { }
        this.Die();
    }

    /// <summary>
    /// Cached per instance and loaded on the first Doom.
    /// </summary>
    GameObject doom_vfx_prefab;
    static ExecuteEvents.EventFunction<IFaintable> dlo;
}
