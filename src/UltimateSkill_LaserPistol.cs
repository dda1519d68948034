/*
 * Runs a timed pinball "execution" ultimate: while it is active, each enemy the tracked ball hits
 * is either killed outright or damaged out of a shared HP budget. CastSkillBegan refills that
 * budget and the guaranteed-kill count, and subscribes to flipper, cannon and ball events. Those
 * handlers pick the ball to track, count flipper contacts and spend the budget. CastSkillOver
 * unsubscribes and restores state once the flipper contacts run out, the tracked ball disappears
 * or the budget falls to 1 or less. Two coroutines only draw the laser beam and shrink the bodies
 * of executed targets.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_LaserPistol : UltimateSkill {
    [Header("Laser Pistol")]
    public int baseMaxExecutableHp = 4000;
    public int maxExecutableHpIncrement = 4000;
    public SkillGrowableValue_Int maxExecutableHpIncrement_tier2;
    public float damageMultiplierToMaxExecuteHp = 0.3f;
    public float extraDamageMultiplierToBoss = 0.5f;
    public SkillGrowableValue_Float maxExecutableHp_mulToMaxHp;
    public SkillGrowableValue_Float maxExecutableHp_mulToMaxHp_tier2;
    
    public AudioClip audio_shoot;
    public AudioClip audio_laserImpact;

    [Header("Extra flipper touch")]
    public int flipperTouch_level = 10;
    public int flipperTouch_amount = 2;

    int maxGuaranteedExecutionAmount = 1;
    [Header("Guarantee Kill")]
    public SkillGrowableValue_Int guaranteedKill_extraAmount;

    /// <summary>
    /// Number of flipper contacts with the tracked ball that the skill survives; it starts at 1,
    /// plus flipperTouch_amount from flipperTouch_level. The flag lets only one contact count until
    /// a flipper hit or a cannon release sets it again.
    /// </summary>
    int flipperTouch_remainingAmount;
    bool flipperTouch_canConsumeAmount;

    HeroAlienSpellCaster heroAlienSpellCaster;
    [Header("VFX")]
    public LineRenderer laserLineRenderer;
    public GameObject fx_laserStart;
    public GameObject fx_laserHit;
    public GameObject fx_laserHitExplosion;
    public EffectableObjectColorMod colorMod_execution;

    public float laser_shootDuration = 0.1f;
    public float laser_keepDuration = 0.05f;
    public float laser_explosionDuration = 1f;
    public float laser_deadBodyShrinkSpeed = 0.95f;

    /// <summary>
    /// Non-null while a beam is being drawn, so hits in that window still deal damage but draw no
    /// second beam.
    /// </summary>
    Coroutine shootLaserCoroutine;

    /// <summary>
    /// Recomputed on every read, so it follows the owner's current max HP. Example with no tier-2
    /// bonuses at level 3: 4000 + 2 * 4000 = 12000; a multiplier of 0.1 on 5000 max HP adds 500.
    /// </summary>
    int MaxExecutableHp {
        get {
            int amount = baseMaxExecutableHp + (level - 1) * maxExecutableHpIncrement
                + maxExecutableHpIncrement_tier2.finalValue(level);
            float mul = maxExecutableHp_mulToMaxHp.finalValue(level)
                + maxExecutableHp_mulToMaxHp_tier2.finalValue(level);
            if (mul > 0f) {
                amount += Mathf.RoundToInt(owner.MyHealth.MaxHP * mul);
            }
            return amount;
        }
    }
    
    int guaranteedExecutionAmount;
    /// <summary>
    /// HP budget that both execution and plain damage draw down; the skill ends when it drops to 1
    /// or below.
    /// </summary>
    int currentExecutableHp;
    PinballGameLogic currentPinball;

    CalculatedDamageData damageData;

    private void Awake() {
        laserLineRenderer.enabled = false;
        if (fx_laserStart != null) {
            fx_laserStart.gameObject.SetActive(false);
        }
    }

    public override void SetOwner(Character _owner) {
        base.SetOwner(_owner);
        heroAlienSpellCaster = _owner.MyGameObject.GetComponent<HeroAlienSpellCaster>();
        // Parenting the muzzle effect to the shoot point at zero offset makes it follow the
        // caster's muzzle.
        fx_laserStart.transform.SetParent(heroAlienSpellCaster.shootPoint);
        fx_laserStart.transform.localPosition = Vector3.zero;
    }

    public override void CastSkillBegan(GameObject target, Vector3 position) {
        currentPinball = null;
        // These resets run even on a re-cast while the skill is active, so casting again refills
        // the budget and guaranteed kills without subscribing the handlers a second time.
        currentExecutableHp = MaxExecutableHp;
        guaranteedExecutionAmount = maxGuaranteedExecutionAmount
            + guaranteedKill_extraAmount.finalValue(level);

        BattleController.Instance.RetrieveBall(BattleController.Instance.MainBall, true, true);
        BattleController.Instance.canSwitchHero = false;
        if (fx_laserStart != null) {
            fx_laserStart.gameObject.SetActive(true);
        }
        if (isActive == false) {
            base.CastSkillBegan(target, position);

            flipperTouch_canConsumeAmount = true;
            flipperTouch_remainingAmount = 1;
            if (level >= flipperTouch_level) {
                flipperTouch_remainingAmount += flipperTouch_amount;
            }
            // The handlers are attached only on the first activation, which keeps each event from
            // firing its handler twice.
            FlipperPhysicalLogic.OnFlipperTouchBall += FlipperPhysicalLogic_OnFlipperTouchBall;
            FlipperPhysicalLogic.OnFlipperHitBall += FlipperPhysicalLogic_OnFlipperHitBall;
            CannonLogic.OnCannonReleased += CannonLogic_OnCannonReleased;
            PinballGameLogic.OnBallDisappear += PinballGameLogic_OnBallDisappear;
            PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
        }
    }

    public override void CastSkillOver() {
        // Unsubscribing runs even when inactive, so repeated calls from several end conditions do
        // no harm.
        FlipperPhysicalLogic.OnFlipperTouchBall -= FlipperPhysicalLogic_OnFlipperTouchBall;
        FlipperPhysicalLogic.OnFlipperHitBall -= FlipperPhysicalLogic_OnFlipperHitBall;
        PinballGameLogic.OnBallDisappear -= PinballGameLogic_OnBallDisappear;
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        CannonLogic.OnCannonReleased -= CannonLogic_OnCannonReleased;
        if (isActive) {
            base.CastSkillOver();
            BattleController.Instance.canSwitchHero = true;
            ExecuteEvents.Execute<CharacterAnim>(heroAlienSpellCaster.gameObject, null,
                (x, y) => x.OnAnimIdle(IdleAnimWay.normal));
            if (currentPinball != null) {
                // Undoes the halved forward force applied when the tracked ball was released from
                // the cannon.
                currentPinball.GetComponent<PinballPhysicalLogic>().zAxisFocreMultiplier = 1f;
            }
            currentPinball = null;
            laserLineRenderer.enabled = false;
            if (fx_laserStart != null) {
                fx_laserStart.gameObject.SetActive(false);
            }
        }
    }

    IEnumerator ShootLaserToTarget(GameObject target) {
        // Flattening y makes the caster turn only around the vertical axis toward the target.
        var dir = target.transform.position - heroAlienSpellCaster.transform.position;
        dir.y = 0f;
        Quaternion lookRot = Quaternion.LookRotation(dir, Vector3.up);

        Vector3 targetPosition = target.transform.position + Vector3.up;
        // Each frame the caster rotates 30 * deltaTime of the way toward the target until it is
        // within 2 degrees; only then is the beam drawn.
        yield return new WaitUntil(() => {
            if (Quaternion.Angle(lookRot, heroAlienSpellCaster.transform.rotation) < 2f) {
                return true;
            } else {
                heroAlienSpellCaster.transform.rotation
                    = Quaternion.Lerp(heroAlienSpellCaster.transform.rotation,
                    lookRot, 30f * Time.deltaTime);
                return false;
            }
        });

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_shoot, false);
        laserLineRenderer.enabled = true;
        laserLineRenderer.SetPosition(0, heroAlienSpellCaster.shootPoint.position);
        float timer = 0f;
        Vector3 endPos = heroAlienSpellCaster.shootPoint.position;
        // The beam end moves from the muzzle to one unit above the target over laser_shootDuration
        // and re-reads the muzzle position every frame.
        while (timer < laser_shootDuration) {
            endPos = Vector3.Lerp(heroAlienSpellCaster.shootPoint.position, targetPosition, timer / laser_shootDuration);
            laserLineRenderer.SetPosition(1, endPos);
            timer += Time.deltaTime;
            yield return null;
        }
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_laserImpact, false);
        laserLineRenderer.SetPosition(1, targetPosition);
        BattleController.Instance.gameObjectPool.Spawn(fx_laserHit, targetPosition);

        yield return new WaitForSeconds(laser_keepDuration);
        laserLineRenderer.enabled = false;
        // Clearing the handle lets the next enemy hit start a new beam.
        shootLaserCoroutine = null;
    }

    IEnumerator ExecuteTarget(GameObject target) {
        float timer = laser_explosionDuration;
        
        Vector3 targetPos = target.transform.position;
        targetPos.y += 0.5f;
        
        // The body shrinks by a fixed factor every frame, so the effect depends on frame rate. The
        // loop stops early if the target is destroyed or deactivated, and the explosion then
        // appears at the last tracked position.
        while (timer > 0f && target != null && target.activeSelf) {
            {
                var pos = target.transform.position;
                targetPos.Set(pos.x, target.transform.position.y + 0.5f,
                    target.transform.position.z);
            }
            target.transform.localScale *= laser_deadBodyShrinkSpeed;
            
            timer -= Time.deltaTime;
            yield return null;
        }
        BattleController.Instance.gameObjectPool.Spawn(fx_laserHitExplosion,
            targetPos, fx_laserHitExplosion.transform.rotation);
    }

    private void FlipperPhysicalLogic_OnFlipperTouchBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot) {
        // Only the ball captured at cannon release counts, and at most once per rearm.
        if (currentPinball != null && ball.gameObject == currentPinball.gameObject) {
            if (flipperTouch_canConsumeAmount) {
                flipperTouch_remainingAmount--;
                flipperTouch_canConsumeAmount = false;
                if (flipperTouch_remainingAmount <= 0) {
                    CastSkillOver();
                }
            }
        }
    }

    private void CannonLogic_OnCannonReleased(GameObject pinballGo) {
        if (currentPinball == null) {
            // The first ball fired after the cast is tracked for the rest of the skill, with its
            // forward force halved.
            currentPinball = pinballGo.GetComponent<PinballGameLogic>();
            currentPinball.GetComponent<PinballPhysicalLogic>().zAxisFocreMultiplier = 0.5f;
        }
        flipperTouch_canConsumeAmount = true;
    }

    private void FlipperPhysicalLogic_OnFlipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot) {
        // A flipper hit rearms counting, so the next touch uses up one of the remaining contacts.
        flipperTouch_canConsumeAmount = true;
    }

    private void PinballGameLogic_OnBallDisappear(PinballGameLogic pinball) {
        if (pinball == currentPinball) {
            CastSkillOver();
        }
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot) {
        if (target.HasLayer(GlobalSettings.enemyLayer)) {
            var executionTargetHealth = target.GetComponent<IHealth>();
            if (executionTargetHealth == null) {
                return;
            }
            if (shootLaserCoroutine == null) {
                shootLaserCoroutine = StartCoroutine(ShootLaserToTarget(target));
            }
            ZombieLogic zombieLogic = target.GetComponent<ZombieLogic>();
            bool isBoss = zombieLogic != null && zombieLogic.isBoss;

            bool isCrate = false;
            ZombiePropLogic propLogic;
            if (zombieLogic == null) {
                propLogic = target.GetComponent<ZombiePropLogic>();
                if (propLogic != null) {
                    isCrate = true;
                }
            }


            // Execution applies only to regular zombies or crates, never bosses. It needs a spare
            // guaranteed kill or a budget strictly above the target's current HP; otherwise the
            // target falls through to capped plain damage.
            if ((currentExecutableHp > executionTargetHealth.CurrentHP ||
                guaranteedExecutionAmount > 0) && isBoss == false
                && (zombieLogic != null || isCrate)) {
                bool executionSuccess = false;
                // Guaranteed kills are used first and cost no budget.
                if (guaranteedExecutionAmount > 0) {
                    guaranteedExecutionAmount--;
                    executionSuccess = true;
                }
                else if (currentExecutableHp < executionTargetHealth.CurrentHP) {
                    currentExecutableHp -= (int)(MaxExecutableHp * damageMultiplierToMaxExecuteHp);
                }
                else {
                    // Example: a budget of 4000 against a 1500 HP zombie kills it and leaves 2500.
                    currentExecutableHp -= executionTargetHealth.CurrentHP;
                    executionSuccess = true;
                }

                // A kill goes through the death handler directly; otherwise the maximum damage
                // value is applied.
                if (executionSuccess) {
                    ExecuteEvents.Execute<IDeath>(target, null, (x, y) =>
                        x.OnDeath(0, true));
                }
                else {
                    ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
                        x.OnApplyDamage(CalculatedDamageData.Max, true));
                }
                // The execution tint and shrink only run if the target actually died.
                if (executionTargetHealth.IsDead) {
                    ExecuteEvents.Execute<IChangeColorMod>(target, null, (x, y) =>
                        x.PushColorChange(colorMod_execution));

                    StartCoroutine(ExecuteTarget(target));
                }
            }
            else {
                // Damage is capped at damageMultiplierToMaxExecuteHp of the full budget. Example:
                // a 4000 maximum gives a 1200 cap, and with 800 budget left the hit deals 800.
                int realDamage = Mathf.Min(
                    currentExecutableHp,
                    (int)(MaxExecutableHp * damageMultiplierToMaxExecuteHp));

                damageData.damage = realDamage;
                if (isBoss) {
                    // Bosses take only part of that damage, but the full realDamage is still taken
                    // from the budget.
                    damageData.damage = (int)(damageData.damage * extraDamageMultiplierToBoss);
                }
                ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
                    x.OnApplyDamage(damageData, true));
                currentExecutableHp -= realDamage;
            }

            // Every enemy hit that passes the early checks can end the skill here once the budget
            // is spent.
            if (currentExecutableHp <= 1) {
                CastSkillOver();
            }
        }
    }
}
