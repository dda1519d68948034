/*
 * Strengthens flippers with growable values. Before a flipper hits a zombie it scales the kick
 * force and adds damage based on attack and element attack, and from polymorph_level it turns a
 * zombie into a prop after enough hits. After the hit it shortens the reload cooldown. When a
 * flipper hits the ball it may steer the ball toward the zombie closest to the kick direction. A
 * coroutine waits for the battle to begin, then attaches two looping effects to the left and right
 * flippers; OnDisable moves them back under this object for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
public class PassiveSkill_StrongFlipper_2 : PassiveSkill
{
    /// <summary>
    /// Force bonus above 1 at level 1; extraForceIncrement is added for each further level.
    /// </summary>
    public float baseExtraForceMultiplier = 0.11f;
    public float extraForceIncrement = 0.1f;
    protected float ExtraForceMultiplier
    {
        get
        {
            // Example at level 4: 1 + 0.11 + 3 × 0.1 = 1.41.
            return 1f + baseExtraForceMultiplier + ((level - 1) * extraForceIncrement);
        }
    }

    //显示在 Inspector 上用的
    [Header("Attack based damage")]
    public SkillGrowableValue_Float hitDamageToAttackMultiplier;
    public SkillGrowableValue_Float hitDamageToAttackMultiplier_v2;
    /// <summary>
    /// Sum of both growable values at the current level; the same factor is applied to Attack and
    /// to ElementAttack.
    /// </summary>
    float HitDamageMultiplier
    {
        get { return hitDamageToAttackMultiplier.finalValue(level) + hitDamageToAttackMultiplier_v2.finalValue(level); }
    }

    [Header("Homing")]
    public float homing_duration = .5f;
    public GameObject homing_fx_trail;
    public SkillGrowableValue_Int homing_angleThreshold;
    /// <summary>
    /// Frame in which the ball was last redirected.
    /// </summary>
    private int homing_lastFrame;

    [Header("Reduce Reloading Cooldown")]
    public SkillGrowableValue_Float reloadCooldown_reduction;

    [Header("Polymorph")]
    public int polymorph_level = 10;
    public int polymorph_hitRequirement = 10;
    public GameObject polymorph_propPrefab;

    [Header("VFX")]
    public GameObject empower_vfx_prefab;
    /// <summary>
    /// Index 0 belongs to the left flipper and index 1 to the right, as set in DelayInit.
    /// </summary>
    ParticleSystem[] empower_vfx_instanceArray; //[left, right]

    /// <summary>
    /// One counter is shared by hits on all zombies, not kept per zombie; it resets only when a
    /// conversion succeeds.
    /// </summary>
    private int polymorph_hitCount = 0;

    /// <summary>
    /// Awake runs before OnEnable, so the array exists before DelayInit or OnDisable reads it.
    /// </summary>
    void Awake()
    {
        empower_vfx_instanceArray = new ParticleSystem[2];
    }

    protected void OnEnable()
    {
        FlipperGameLogic.beforeFlipperHitZombie += BeforeFlipperHitZombie;
        FlipperGameLogic.afterFlipperHitZombie += AfterFlipperHitZombie;
        FlipperPhysicalLogic.OnFlipperHitBall += FlipperPhysicalLogic_OnFlipperHitBall;
        // Effects cannot be attached yet because the flippers may not exist until the battle
        // begins; the coroutine stops when the component is disabled.
        StartCoroutine(DelayInit());
    }

    protected void OnDisable()
    {
        FlipperGameLogic.beforeFlipperHitZombie -= BeforeFlipperHitZombie;
        FlipperGameLogic.afterFlipperHitZombie -= AfterFlipperHitZombie;
        FlipperPhysicalLogic.OnFlipperHitBall -= FlipperPhysicalLogic_OnFlipperHitBall;

        //PARENT vfx to self
        for (int i = 0; i < empower_vfx_instanceArray.Length; ++i)
        {
            // Effects are reparented rather than destroyed, so the next OnEnable reuses them
            // instead of instantiating again.
            var vfxInstance = empower_vfx_instanceArray[i];
            if (vfxInstance != null)
                vfxInstance.transform.SetParent(transform);
        }
    }

    System.Collections.IEnumerator DelayInit()
    {
        BattleController battleCtrl = BattleController.Instance;
        // Polls every frame until a BattleController exists and reports the battle as begun.
        yield return new WaitUntil(() => BattleController.Instance != null && BattleController.Instance.IsBattleBegan == true);

        //VFX: instantiate and parent them to flipper
        for (int i = 0; i < empower_vfx_instanceArray.Length; ++i)
        {
            var vfxInstance = empower_vfx_instanceArray[i];
            // Each effect is placed under the first child of its flipper.
            Transform vfxParent = (i == 0) ? BattleController.Instance.Ship.leftFlipper.transform.GetChild(0) : BattleController.Instance.Ship.rightFlipper.transform.GetChild(0);

            // If an instance survives from an earlier enable, it is moved instead of spawned
            // again, which avoids duplicate effects.
            if (vfxInstance == null)
            {
                var vfxGO = Instantiate(empower_vfx_prefab, vfxParent);
                vfxInstance = vfxGO.GetComponent<ParticleSystem>();
                empower_vfx_instanceArray[i] = vfxInstance;
            }
            else
            {
                vfxInstance.transform.SetParent(vfxParent);
            }

            // The local transform is reset so the effect sits at a fixed offset on the flipper
            // regardless of prefab values.
            vfxInstance.transform.localRotation = Quaternion.identity;
            vfxInstance.transform.localPosition = new Vector3(135, 0, -50);
            vfxInstance.transform.localScale = Vector3.one;
            vfxInstance.Play();
        }
    }

    void RedirectBallDirection(FlipperPhysicalLogic sender, PinballPhysicalLogic ball)
    {
        // Recorded when the ball is redirected.
        homing_lastFrame = Time.frameCount;

        GameObject target = null;
        float targetMinAngle = 999999;
        // Candidate zombies are compared against the direction the flipper kicks the ball from its
        // anchor.
        var dir = FlipperPhysicalLogic.GetKickDirection(sender.kickAnchor.position, ball.transform.position);

        // Only zombies on the enemy layer that have a health component and are not dead are
        // considered.
        foreach (var zombie in BattleController.Instance.CurrentStage.alivedZombies)
        {
            if (CustomMethods.HasLayer(zombie, GlobalSettings.enemyLayer))
            {
                //[gameplay]不作用hit zombie
                var health = zombie.GetComponent<IHealth>();
                if (health == null || health.IsDead) continue;

                //[gameplay]检查夹角
                var angle = Vector3.Angle(dir, zombie.transform.position - ball.transform.position);
                if (angle > 180) angle = 360 - angle;
                angle = Mathf.Abs(angle);
                // Zombies outside the cone are skipped; for example with a threshold of 30,
                // zombies at 10° and 25° qualify and one at 40° does not.
                if (angle > homing_angleThreshold.finalValue(level)) continue;

                //write down the candidate
                if (angle < targetMinAngle)
                {
                    // Keeps the smallest angle, so in the example above the zombie at 10° becomes
                    // the target.
                    targetMinAngle = angle;
                    target = zombie;
                }
            }
        }

        if (target != null)
        {
            // overrideExistingHoming is false, so a homing target already on the ball is not
            // replaced; the trail effect is shown whenever a target was found.
            ball.SetHomingTarget(target, homing_duration, overrideExistingHoming: false);
            ball.ShowHomingVfx(homing_fx_trail);
        }
    }

    void ConvertTargetToProp(GameObject zombie)
    {
        if (zombie != null)
        {
            ZombieLogic zombieCtrl = zombie.GetComponent<ZombieLogic>();
            // Bosses and objects without ZombieLogic are not converted, and the counter is then
            // left unchanged, so the next eligible hit tries again.
            if (zombieCtrl == null || zombieCtrl.isBoss) return;

            polymorph_hitCount = 0;

            var pos = zombie.transform.position;
            pos.y = Mathf.Max(0.5f, pos.y); //prop unit has been lifting 0.5 in height in its propData, so it won't be occluded by terrain

            // The prop is spawned first; the zombie is then sent OnDeath and OnDisappear so it is
            // removed in its place.
            var prop = Instantiate(polymorph_propPrefab, pos, polymorph_propPrefab.transform.rotation);
            ExecuteEvents.Execute<IDeath>(zombie, null, (x, y) => x.OnDeath(0, true));
            ExecuteEvents.Execute<IDeath>(zombie, null, (x, y) => x.OnDisappear());
        }
    }

    void FlipperPhysicalLogic_OnFlipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        // Homing is attempted only when the angle threshold at this level is above 0 and the
        // sender is one of the ship's two flippers.
        if (homing_lastFrame < Time.frameCount + 2 && homing_angleThreshold.finalValue(level) > 0)
            if (sender == SingleInstance<BattleController>.Instance.Ship.leftFlipper ||
            sender == SingleInstance<BattleController>.Instance.Ship.rightFlipper)
                RedirectBallDirection(sender, ball);
    }

    #region 击飞增强逻辑
    protected void BeforeFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce)
    {
        // Force is scaled before damage; kickZombieForce is a ref parameter read by the caller
        // after this returns.
        kickZombieForce *= ExtraForceMultiplier;
        // Example with m = 0.5, Attack 100 and ElementAttack 40: the two rounded additions give 50
        // + 20 = 70 extra damage.
        float m = HitDamageMultiplier;

        //ATTACK based
        damageData.damage += Mathf.RoundToInt(owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue * m);
        //SKILLPOINT based
        damageData.damage += Mathf.RoundToInt(owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * m);

        // Every hit from polymorph_level on counts toward the requirement, and the zombie hit at
        // the threshold is the one converted.
        if (level >= polymorph_level)
        {
            polymorph_hitCount += 1;
            if (polymorph_hitCount >= polymorph_hitRequirement)
                ConvertTargetToProp(zombie);
        }
    }

    protected void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData)
    {
        // Cooldown cut per zombie hit at this level; zero or less skips the call.
        var cd_reduction = reloadCooldown_reduction.finalValue(level);
        if (cd_reduction > 0)
        {
            // A failure while changing the cooldown is caught so the hit still completes, and it
            // is logged only when gameplay logging at medium degree is enabled.
            try
            {
                SingleInstance<BattleController>.Instance.AddRetrieveBallCooldown(-cd_reduction);
            }
            catch
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                {
                    Debug.LogErrorFormat("Failed to reducing reloading cooldown on hitting a zombie with the skill: {0}.", name);
                }
            }
        }
    }
    #endregion
}
