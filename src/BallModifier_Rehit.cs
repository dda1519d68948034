/*
 * Marks the first enemy this ball hits, then keeps steering the ball back into that target and
 * scales its damage by level-based rules. HitTarget places the mark and updates the hit counters.
 * FixedUpdate moves the mark effect, expires the mark, and either starts a rehit or pulls the ball
 * toward the target. DecorateDamageToTarget reads the same counters to apply the main and other
 * target multipliers, the periodic damage boost and crit run, and the backstab trigger. A new mark
 * can only be placed after a flipper touches this ball, a target is executed, or the component is
 * re-enabled, because each of these resets canAddMark.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallModifier_Rehit : BallModifier {
    [Header("Rehit")]
    public bool canRehit = true;
    /// <summary>
    /// Seconds a mark lasts. Hits do not extend it, because lastMarkTargetTime is set only when
    /// ChangeTarget places a mark.
    /// </summary>
    public float markDuration = 15f;
    public int maxRehitAmountCap = 8;
    public SkillGrowableValue_Int maxRehitAmount;
    public float rehitForce = 0.5f;
    public float cancelHitTime = 1.5f;
    /// <summary>
    /// Compared against a squared distance in FixedUpdate, so 2.8 triggers once the ball is about
    /// 1.67 units from the target.
    /// </summary>
    public float rehitDistance = 2.8f;
    public float baseDamageOnMainTarget = 0.5f;
    public float damageOnMainTargetIncrement = 0.1f;
    public SkillGrowableValue_Float damageOnMainTarget_tier2;
    public float damageReductionOnOtherTarget = 0.5f;
    public SkillGrowableValue_Float damageOnOtherTarget_tier2;

    /// <summary>
    /// Counts repeat hits on the same object while rehit is allowed. It is not cleared when the
    /// ball switches objects, only wrapped past 100000 and zeroed in OnDisable.
    /// </summary>
    int continuousHitCount = 0;
    [Header("Mark")]
    public GameObject fx_mark;

    [Header("3 hit Damage Boost")]
    public bool doDamageBoost = false;
    public int damageBoostThreshold = 3;
    public float damageBoost_extraDamageBase = 1.5f;
    public float damageBoost_extraDamageIncrement = 0.5f;
    public SkillGrowableValue_Float damageBoost_extraDamageIncrement_tier2;

    // extra damage param
    BattleInfo info_damageBoost;

    [Header("5 hit Crit Hit")]
    public bool doCrit = false;
    public int critHitTreshold = 5;
    public int critHitAmount = 3;
    public GameObject fx_slash_prefab;

    /// <summary>
    /// Remaining hits that are forced to be critical; any target consumes one, not just the marked
    /// one.
    /// </summary>
    int curCritHitAmount = 0;

    BattleInfo info_crit;

    [Header("Backstab")]
    public int backstab_level = 10;
    public AudioClip[] backstab_clip;
    public int backstab_threshold = 8;
    public int backstab_amount = 5;
    public float backstab_interval = 0.1f;

    bool backstab_activated = false;
    /// <summary>
    /// Counts hits on the marked target since the last backstab; BackstabCoroutine sets it back to
    /// zero.
    /// </summary>
    int backstab_hitMainTargetCount = 0;

    Transform currentTarget;
    Vector3 targetTopPositionOffset;
    GameObject lastHitTarget = null;
    float lastMarkTargetTime;
    float lastHitTime;
    /// <summary>
    /// Stays false after the first mark until a flipper touch, an executed target, or OnDisable
    /// sets it back to true.
    /// </summary>
    bool canAddMark = true;
    bool isRehitting = false;
    int curRehitNum = 0;

    public bool IsRehitting { get { return isRehitting; } }
    /// <summary>
    /// The growable value is capped, so a skill value of 10 with the default cap still yields 8.
    /// </summary>
    public int CurMaxRehitNum { get { return Mathf.Min(maxRehitAmountCap, maxRehitAmount.finalValue(level)); } }
    public int CurRehitNum { get { return curRehitNum; } }
    /// <summary>
    /// At level 3 with a tier-2 value of 0: 1 + 0.5 + 2 * 0.1 = 1.7.
    /// </summary>
    public float DamageMultiplierOnMainTarget { get { return 1 + baseDamageOnMainTarget + (level - 1) * damageOnMainTargetIncrement + damageOnMainTarget_tier2.finalValue(level); } }
    /// <summary>
    /// With defaults and a tier-2 value of 0, other targets take half damage while a mark exists.
    /// </summary>
    public float DamageMultiplierOnOtherTarget { get { return 1 - damageReductionOnOtherTarget + damageOnOtherTarget_tier2.finalValue(level); } }
    float ExtraDamageMultplier {
        get {
            if (level < 3) {
                return 0;
            }
            // The increment is multiplied by the tier-2 value, not added. At level 5 with a tier-2
            // value t, the result is 1.5 + 2 * 0.5 * t.
            return damageBoost_extraDamageBase + (level - 3) * damageBoost_extraDamageIncrement * damageBoost_extraDamageIncrement_tier2.finalValue(level);
        }
    }

    public override int Level {
        get {
            return base.Level;
        }

        // The setter only turns the boost and crit flags on; lowering the level does not turn them
        // off.
        set {
            base.Level = value;
            if (level >= 3) {
                doDamageBoost = true;
            }
            if (level >= 5) {
                doCrit = true;
            }
        }
    }

    protected override void Awake() {
        base.Awake();

        Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.dance, 30);
        // With the default thresholds these read "Lucky 3" and "Lucky 555".
        info_damageBoost = new BattleInfo(string.Format("Lucky {0}", damageBoostThreshold), Color.yellow, 55);
        info_crit = new BattleInfo(string.Format("Lucky {0}{0}{0}", critHitTreshold), Color.yellow, 55f);

    }

    protected override void OnEnable() {
        base.OnEnable();
        canRehit = true;

        if (fx_mark != null) {
            fx_mark.SetActive(false);
        }

        // Static event, so it is unsubscribed in OnDisable to keep disabled balls from resetting
        // their marking.
        FlipperPhysicalLogic.OnFlipperTouchBall += FlipperPhysicalLogic_OnFlipperTouchBall;
    }

    protected override void OnDisable() {
        base.OnDisable();
        canAddMark = true;
        // Clearing the target also reparents and hides the mark effect and resets the rehit count.
        ChangeTarget(null);
        backstab_activated = false;
        continuousHitCount = 0;
        FlipperPhysicalLogic.OnFlipperTouchBall -= FlipperPhysicalLogic_OnFlipperTouchBall;
    }


    void FixedUpdate() {
        if (isPaused) {
            return;
        }
        if (currentTarget != null && currentTarget.gameObject.activeSelf) {
            if (fx_mark != null) {
                fx_mark.transform.position = currentTarget.transform.position + targetTopPositionOffset;
            }

            if (Time.time - lastMarkTargetTime > markDuration) {
                ChangeTarget(null);
            }
        }
        else {
            // A missing or inactive target ends rehitting even if the mark has not expired.
            if (canRehit) {
                CancelRehit();
            }
        }

        if (canRehit && currentTarget != null && currentTarget.gameObject.activeSelf) {
            var ballPos = pinballGameLogic.transform.position;
            // Once the ball reaches within one unit of the stage's z position, rehitting stops for
            // this mark until the marked target is hit again.
            if (ballPos.z >= SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 1.0f) {
                CancelRehit();
            }

            // cancel rehit after timeout
            if (Time.time - lastHitTime > cancelHitTime) {
                CancelRehit();
            }

            // Force is applied as a velocity change on every physics step while rehitting, until a
            // hit on the marked target clears isRehitting.
            if (isRehitting) {
                // attract to target
                var dir = currentTarget.position - pinballGameLogic.transform.position;
                // Only a direction longer than one unit is normalized, so a far target is
                // pulled with unit strength while a close one is pulled more gently in
                // proportion to distance.
                if (dir.sqrMagnitude > 1) {
                    dir = dir.normalized;
                }
                pinballPhysicLogic.MyRigidBody.AddForce(dir * rehitForce, ForceMode.VelocityChange);
            }
            else {
                // rehit if distance is large enough
                float distSqr = (currentTarget.position - pinballGameLogic.transform.position).sqrMagnitude;
                // A rehit starts only when the ball has moved away from the target after touching
                // it.
                if (distSqr > rehitDistance) {
                    Rehit(currentTarget);
                }
            }
        }
        else {
            if (isRehitting) {
                CancelRehit();
            }

            if (currentTarget == null || !currentTarget.gameObject.activeSelf) {
                ChangeTarget(null);
            }
        }
    }

    public override void DecorateDamageToTarget(ref CalculatedDamageData data, GameObject target) {
        base.DecorateDamageToTarget(ref data, target);
        // decorate damage
        if (currentTarget != null) {
            // Multipliers apply only while a mark exists; without one, damage is left unchanged
            // here.
            if (target.transform == currentTarget) {
                data.damage = (int)(data.damage * DamageMultiplierOnMainTarget);
            }
            else {
                data.damage = (int)(data.damage * DamageMultiplierOnOtherTarget);
            }
        }

        // extra damage
        if (doDamageBoost && target.transform == currentTarget && ((continuousHitCount + 1) % damageBoostThreshold) == 0) {
            data.damage += Mathf.RoundToInt(ExtraDamageMultplier * data.damage);
            var boostQueue = target.GetComponent<InfoQueue>();
            if (boostQueue != null) {
                boostQueue.Enqueue(info_damageBoost);
            }
        }

        // crit
        if (doCrit && target.transform == currentTarget && ((continuousHitCount + 1) % critHitTreshold) == 0) {
            // Starts a run of critHitAmount forced crits, which includes the current hit.
            curCritHitAmount = critHitAmount;
            var critQueue = target.GetComponent<InfoQueue>();
            if (critQueue != null) {
                critQueue.Enqueue(info_crit);
            }
        }

        if (curCritHitAmount > 0) {
            curCritHitAmount--;
            if (data.isCritical == false) {
                data.isCritical = true;
                // The extra damage comes from baseDamage, not the already multiplied damage,
                // scaled by the owner's CritDamage attribute.
                data.damage += (int)(data.baseDamage * owner.GetAttribute(CharacterAttributeName.CritDamage).CurrentValue);

                // fx
                if (fx_slash_prefab != null) {
                    var history = pinballPhysicLogic.LastestPastFrame;
                    SpawnSlashFx(history, target.transform.position);
                }
            }
        }

        if (level >= backstab_level && !backstab_activated) {
            if (target.transform == currentTarget) {
                // The count must be above zero so a fresh reset does not trigger. The
                // backstab_activated flag blocks a second run while one is active.
                if (backstab_hitMainTargetCount > 0 && backstab_hitMainTargetCount % backstab_threshold == 0) {
                    StartCoroutine(BackstabCoroutine(target));
                }
            }
        }
    }

    /// <summary>
    /// Each call spends one rehit, and the call that reaches zero cancels instead. With a maximum
    /// of 3, the first two calls pull the ball and the third ends rehitting.
    /// </summary>
    void Rehit(Transform target) {
        isRehitting = true;
        curRehitNum--;
        if (curRehitNum <= 0) {
            CancelRehit();
        }
    }

    void ChangeTarget(Transform target) {
        currentTarget = target;
        if (currentTarget != null) {
            lastMarkTargetTime = Time.time;
            // The offset is computed once per mark and reused by FixedUpdate, so the mark hovers
            // above the target's physical top.
            targetTopPositionOffset = ObjectPhysicScale.GetGameObjectRelateivePhysicTop(currentTarget.gameObject) * 2
                                        + Vector3.up * 2;
            if (fx_mark != null) {
                fx_mark.transform.position = currentTarget.transform.position + targetTopPositionOffset;
                fx_mark.transform.rotation = Quaternion.identity;
                // Reparented away from the ball so it does not travel with it; it is parented back
                // and its scale reset when the mark is cleared.
                fx_mark.transform.SetParent(SingleInstance<BattleController>.Instance.transform);
                fx_mark.SetActive(true);
            }
            canRehit = true;
        }
        else {
            if (fx_mark != null && fx_mark.activeSelf) {
                fx_mark.transform.SetParent(transform);
                fx_mark.transform.localScale = Vector3.one;
                fx_mark.SetActive(false);
            }
            canRehit = false;
        }

        // Runs for both placing and clearing a mark, so each new mark starts with a full rehit
        // count.
        curRehitNum = CurMaxRehitNum;
        isRehitting = false;
    }

    void CancelRehit() {
        isRehitting = false;
        canRehit = false;
    }

    public override void HitTarget(GameObject target) {
        base.HitTarget(target);
        if (CustomMethods.HasLayer(1 << target.layer, GlobalSettings.enemyLayer)) {
            // Only the first enemy hit after a reset becomes the target; later hits keep the
            // existing mark.
            if (canAddMark && currentTarget == null) {
                canAddMark = false;
                ChangeTarget(target.transform);
            }
            if (target.transform == currentTarget) {
                // A hit on the marked target restores rehitting, which timeouts and the z check
                // had switched off.
                canRehit = true;

                // Backstab count
                backstab_hitMainTargetCount++;
            }
            if (canRehit) {
                lastHitTime = Time.time;
                if (target == lastHitTarget) {
                    continuousHitCount++;
                    if (continuousHitCount > 100000) {
                        continuousHitCount = 0;
                    }
                }
                else {
                    lastHitTarget = target;
                }

                // Touching the marked target ends the current pull, so the next rehit starts once
                // the ball moves away again.
                if (currentTarget != null && target.transform == currentTarget) {
                    isRehitting = false;
                }
            }
        }
    }

    public override void EnterFever(float duration = 99) {
        base.EnterFever(duration);
        // FixedUpdate returns early while paused, so the mark and pull freeze during fever.
        isPaused = true;
        CancelRehit();
    }
    public override void ExitFever() {
        base.ExitFever();
        isPaused = false;
    }


    void SpawnSlashFx(Vector3 startPosition, Vector3 targetPosition) {
        var dir = targetPosition - startPosition;
        // The direction is flattened to the horizontal plane so the slash stays upright, and the
        // effect is raised one unit above the target.
        dir.y = 0;
        dir.Normalize();

        targetPosition.y += 1;
        var rotation = Quaternion.LookRotation(dir, Vector3.up);
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_slash_prefab,
                                                                        targetPosition,
                                                                        rotation);
    }

    void ResetMarkingAbility() {
        canAddMark = true;
        curRehitNum = CurMaxRehitNum;
    }


    IEnumerator BackstabCoroutine(GameObject excludedObject) {
        // The flag is set and the counter cleared first, so damage applied during the run cannot
        // start another one.
        backstab_activated = true;
        backstab_hitMainTargetCount = 0;
        var waitForNextHit = new WaitForSeconds(backstab_interval);
        var battleController = SingleInstance<BattleController>.Instance;
        int count = 0;

        while (battleController != null
                && pinballGameLogic != null
                && battleController.CurrentBattleState == BattleController.State.inStage
                && count < backstab_amount) {

            yield return waitForNextHit;
            // The triggering target is excluded, so each strike lands on some other living zombie.
            GameObject tempTarget = CustomMethods.GetRandomItemFromList(battleController.CurrentStage.alivedZombies, (z) => z != excludedObject);
            if (tempTarget != null) {
                var targetPosition = tempTarget.transform.position;

                // A point one unit behind the zombie makes the slash face along its forward
                // direction.
                var fakeHistory = targetPosition - tempTarget.transform.forward;

                // spawn fx
                SpawnSlashFx(fakeHistory, targetPosition);

                // deal damage
                pinballGameLogic.ApplyDamageToTarget(tempTarget);

                // apply combo
                battleController.comboManager.AddCombo(1);

                // add hit recovery if posible
                var faintable = tempTarget.GetComponent<IFaintable>();
                if (faintable != null) {
                    faintable.EnterHitRecovery(1, HitDegree.mid, HitAnimWay.normal, false);
                }

                // play sfx
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, backstab_clip);
            }
            // Counting also happens when no zombie was found, so with defaults the run ends after
            // 5 waits of 0.1 s.
            count++;
        }
        backstab_activated = false;
    }

    void FlipperPhysicalLogic_OnFlipperTouchBall(FlipperPhysicalLogic sender,
                                                PinballPhysicalLogic ball,
                                                ShipItemSlot slot) {
        // The event fires for every ball, so only touches on this ball reset marking.
        if (ball == this.pinballPhysicLogic) {
            ResetMarkingAbility();
        }
    }

    public override void OnExecuteTarget(GameObject target) {
        base.OnExecuteTarget(target);
        ResetMarkingAbility();
    }
}
