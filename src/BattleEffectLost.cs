/*
 * Puts the target into a lost state in which it repeatedly faints and spins in place. If the
 * target is kicked during this state, it becomes a whirlwind that knocks down and damages nearby
 * zombies. Update counts down the duration, keeps the whirlwind effect on the target and starts
 * the Trigger coroutine every lost_interval seconds. OnKicked starts the area-damage coroutine.
 * The two coroutines share isLost and faintTimer: when Trigger's spin ends it clears isLost, which
 * also stops the area loop, and OnKicked raises faintTimer so both last longer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class BattleEffectLost : BattleEffect {
    /// <summary>
    /// Seconds between spins; Start replaces zero or negative values with 5.
    /// </summary>
    public float lost_interval;
    /// <summary>
    /// Settings for the kicked area attack: damage as a fraction of the sender's Attack, the
    /// horizontal radius, and how long each zombie that is hit stays knocked down.
    /// </summary>
    public float kicked_aoe_damageMultiplier = 0.8f;
    public float kicked_aoe_radius = 3.0f;
    public float kicked_aoe_faintDuration = 3.0f;
    
    /// <summary>
    /// Counts down to the next spin. It starts at 0.5, so the first spin begins about half a second
    /// after Start.
    /// </summary>
    private float lost_timer;
    private float faintTimer;

    private float faintDuration = 2.0f;
    private float rotateSpeed = 1440f;
    private CalculatedDamageData kicked_aoe_damageData;
    private bool isKicked;

    private GameObject fx_whirlwind_prefab;
    private GameObject fx_whirlwind_instance;
    private GameObject fx_hitFx_prefab;

    private bool isLost;
    public bool IsLost { get { return isLost; } }

    public BattleEffectLost(Character _sender) {
        genes = BattleEffectGenre.faint;
        attribute.name = BattleEffectName.lost;
        attribute.element = ElementType.None;
        sender = _sender;
        param.duration = 10.0f;
        dieOnTargetDeath = true;
    }

    public override void Start(GameObject _target) {
        base.Start(_target);
        if (lost_interval <= 0) {
            lost_interval = 5.0f;
        }
        timer = Duration;
        lost_timer = 0.5f;

        isLost = true;
        isKicked = false;

        if (sender != null) {
            // The AoE damage is taken from the sender's Attack attribute at Start, so later changes to
            // it have no effect on this instance.
            kicked_aoe_damageData.damage = (int)(sender.GetAttribute((int)CharacterAttributeName.Attack).CurrentValue * kicked_aoe_damageMultiplier);
        } else {
            //for debug
            kicked_aoe_damageData.damage = 30;
        }

        if (fx_whirlwind_prefab == null) {
            fx_whirlwind_prefab = Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath("Particle_ZombieLostWind", PrefabsGenre.Particles));
        }

        if (fx_hitFx_prefab == null) {
            fx_hitFx_prefab = Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath("ZombieHitByNormalBall_1", PrefabsGenre.Particles));
        }

    }

    public override void Update() {
        base.Update();
        
        // Die runs once the timer reaches zero or goes below it.
        if (timer > 0) {
            timer -= Time.deltaTime;
        } else if (timer <= 0) {
            timer = 0;
            Die();
        }

        if (fx_whirlwind_instance != null && target != null) {
            fx_whirlwind_instance.transform.position = target.transform.position + Vector3.up;
        }

        if (lost_timer < 0) {
            lost_timer = lost_interval;
            SingleInstance<BattleController>.Instance.StartCoroutine(Trigger());
        } else {
            lost_timer -= Time.deltaTime;
        }
    }

    public override void Die() {
        base.Die();
        isLost = false;
    }

    private System.Collections.IEnumerator Trigger() {
        isLost = true;
        Vector3 dir = Random.insideUnitCircle;
        IFaintable faintable = target.GetComponent<IFaintable>();
        faintable.EnterFaint(faintDuration);
        faintTimer = faintDuration;
        Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();
        // The loop ends when the effect dies, the target is gone or inactive, faintTimer runs out,
        // or there is no Rigidbody. Ending clears isKicked so that a later kick is accepted again.
        while (isLost && target != null 
                && target.activeSelf
                && faintTimer > 0 
                && targetRigidbody != null) {
            if (!faintable.IsFallDown) {
                // Adds rotateSpeed * deltaTime degrees around Y each frame; 1440 degrees per
                // second is four full turns per second. No rotation is applied while the target is
                // fallen down.
                Quaternion rot = target.transform.rotation * Quaternion.Euler(0, rotateSpeed * Time.deltaTime, 0);
                targetRigidbody.MoveRotation(rot);
            }
            faintTimer -= Time.deltaTime;
            yield return null;
        }
        isLost = false;
        isKicked = false;
    }

    private IEnumerator DamageNearbyZombiesWhenKicked() {
        if (fx_whirlwind_prefab != null) {
            fx_whirlwind_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
                                        fx_whirlwind_prefab,
                                        target.transform.position + Vector3.up,
                                        fx_whirlwind_prefab.transform.rotation
                                    );
        }
        WaitForSeconds waitForTick = new WaitForSeconds(0.25f);
        // isKicked is captured at the start so the final knock-down still happens even if Trigger
        // clears isKicked before this loop ends.
        bool wasKicked = isKicked;
        // Every 0.25 seconds, every other alive zombie in the current stage within the radius is
        // hit. Distances are compared squared, so a radius of 3 means a squared distance under 9.
        while (isLost && target != null && isActive) {
            for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; ++i) {
                GameObject otherZombie = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
                if (otherZombie == target || otherZombie == null) continue;
                float sqrHorizDistance = CustomMethods.GetSquaredHorizontalDistance(target.transform.position, otherZombie.transform.position);
                if (sqrHorizDistance < kicked_aoe_radius * kicked_aoe_radius) {
                    ExecuteEvents.Execute<IFaintable>(otherZombie, null, (x, y) => {
                        x.FallDown(kicked_aoe_faintDuration, false, true, FallDownAnimWay.random);
                    });

                    ExecuteEvents.Execute<IOnAppyDamage>(otherZombie, null, (x, y) => {
                        x.OnApplyDamage(kicked_aoe_damageData, true);
                    });
                    // The hit effect appears one unit up and is pushed toward the target by the
                    // hit zombie's Y scale, for example 1.2 units for a scale of 1.2.
                    Vector3 pos = otherZombie.transform.position + Vector3.up;
                    Vector3 dir = target.transform.position - otherZombie.transform.position;
                    dir.y = 0;
                    dir.Normalize();
                    dir *= otherZombie.transform.localScale.y;
                    pos += dir;
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hitFx_prefab, pos);
                }
            }
            yield return waitForTick;
        }
        // When the loop ends, a kicked target is itself knocked down. The whirlwind is then
        // returned to the pool, and clearing the reference stops Update from moving it.
        if (wasKicked) {
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => {
                x.FallDown(kicked_aoe_faintDuration, false, true, FallDownAnimWay.random);
            });
            isKicked = false;
        }
        if (fx_whirlwind_instance != null) {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fx_whirlwind_instance);
            fx_whirlwind_instance = null;
        }
    }

    public void OnKicked() {
        // Kicks are ignored while one is already being handled. faintTimer becomes twice
        // faintDuration, 4 seconds by default, so a running spin and the area damage tied to it
        // last longer.
        if (!isKicked) {
            isKicked = true;
            faintTimer = faintDuration * 2;
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => {
                x.EnterFaint(faintDuration);
            });
            SingleInstance<BattleController>.Instance.StartCoroutine(DamageNearbyZombiesWhenKicked());
        }
    }
}
