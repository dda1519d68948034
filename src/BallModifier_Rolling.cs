/*
 * Adds level-gated extras to the knock-down ball's charged mode. A shield effect is shown while
 * charged and resized whenever the ball's physical attributes change. Hits on fainted targets get
 * extra damage, and a far direct shot releases an area burst that damages and knocks down nearby
 * enemies. At higher levels the flippers steer a charged, rolling ball, which also raises the
 * damage multiplier. Charged enemy hits count toward granting and then levelling an EarthShock
 * passive skill.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Rolling : BallModifier_KnockDown {
    [Header("Rolling")]
    public GameObject fx_shield;
    private ScaleParticles particle_shiled_scaleParticles;
    public AudioClip[] audio_chargedRollingImpact;

    [Header("Lvl 3-5 Extra damage")]
    public int extraDamage_level = 3;
    public float baseExtraDamageMultiplier = 1f;
    public float extraDamageIncrement = 0.35f;
    public SkillGrowableValue_Float extraDamage_v2;

    [Header("Lvl 5 AOE on hit")]
    public int aoe_level = 5;
    public float aoe_radius = 4;
    public float aoe_faintDuration = 5;
    public float aoe_distanceThreshold = 10;
    public SkillGrowableValue_Float aoe_damageMultiplier;
    public DamageCalculator.Param aoe_damageParam;
    public GameObject fx_aoe_prefab;

    /// <summary>
    /// Allocated once with room for 8, so an area burst affects at most 8 colliders.
    /// </summary>
    Collider[] aoe_heap;
    CalculatedDamageData aoe_damageData;

    [Header("Controll")]
    public int control_level = 9;
    public float control_speed_x = 5f;
    public float control_maxSpeed_z = 5f;
    public SkillGrowableValue_Float control_extraDamageMul;

    /// <summary>
    /// Set on each physics step while steering and cleared on any step that does not steer, so the
    /// control damage bonus applies only during active steering.
    /// </summary>
    bool control_activated = false;

    [Header("Passive Upgrade")]
    public int passiveUpgrade_level = 10;
    public int passiveUpgrade_threshold = 50;

    PassiveSkill passiveUpgrade_skillInstance = null;
    int passiveUpgrade_hitAmount = 0;

    // get
    float ExtraDamageMultiplier {
        get {
            float result = 1;
            if (level >= extraDamage_level) {
                // At level 5 with an extra value of 0: 1 + 0.35 * 2 = 1.7.
                result = baseExtraDamageMultiplier + extraDamageIncrement * (level - 3) + extraDamage_v2.finalValue(level);
            }
            if (level >= control_level && control_activated) {
                result *= control_extraDamageMul.finalValue(level);
            }
            return result;
        }
    }

    protected override void Awake() {
        base.Awake();
        particle_shiled_scaleParticles = fx_shield.GetComponent<ScaleParticles>();
    }

    protected override void OnEnable() {
        base.OnEnable();
        pinballPhysicLogic.onPhysicAttributeApplied += OnPinabllPhysicAttributeApplied;
    }

    protected override void OnDisable() {
        base.OnDisable();
        if (pinballPhysicLogic != null) {
            pinballPhysicLogic.onPhysicAttributeApplied -= OnPinabllPhysicAttributeApplied;
        }
        control_activated = false;
    }

    void FixedUpdate() {
        if (level >= control_level) {
            // Steering requires charged mode, contact with the ground, and forward z motion above
            // 0.1.
            if (mode == Mode.charged) {
                if (pinballPhysicLogic != null && pinballPhysicLogic.IsOnGround) {
                    if (pinballPhysicLogic.MyRigidBody.velocity.z > 0.1f) {
                        var bc = SingleInstance<BattleController>.Instance;
                        var leftFlipper = bc.Ship.leftFlipper;
                        var rightFlipper = bc.Ship.rightFlipper;

                        float leftPower = leftFlipper.IsPressed ? 1 : 0;
                        // Left pushes toward +x and right toward -x. With both held, the force
                        // sums to zero, but the speed clamp and damage bonus still apply.
                        float rightPower = rightFlipper.IsPressed ? -1 : 0;

                        // controllable at right and left down in charged mode
                        if (leftPower > 0 || rightPower < 0) {
                            control_activated = true;
                            var rigidBody = pinballPhysicLogic.MyRigidBody;
                            var v = rigidBody.velocity;

                            // apply speed limit
                            float absZSpeed = Mathf.Abs(v.z);
                            // Keeps the sign and clamps only the magnitude; with a limit of 5, a z
                            // speed of 8 becomes 5.
                            if (absZSpeed > control_maxSpeed_z) {
                                v.z = Mathf.Sign(v.z) * control_maxSpeed_z;
                                rigidBody.velocity = v;
                            }

                            // apply control force
                            rigidBody.AddForce(Vector3.right * (leftPower + rightPower) * control_speed_x * Time.fixedDeltaTime, ForceMode.VelocityChange);
                            // Returning skips the reset below, which keeps the control flag set
                            // for this step.
                            return;
                        }
                    }
                }
            }
        }

        control_activated = false;
    }

    void OnPinabllPhysicAttributeApplied(PinballPhysicalLogic pinballPhysic) {
        if (particle_shiled_scaleParticles != null) {
            // The shield's particle size follows the ball's x scale, so a resized ball keeps a
            // matching shield.
            particle_shiled_scaleParticles.particleSize = pinballPhysic.transform.localScale.x;
            particle_shiled_scaleParticles.UpdateScale();
        }
    }

    public override void DecorateDamageToTarget(ref CalculatedDamageData data, GameObject target) {
        base.DecorateDamageToTarget(ref data, target);

        // extra damage
        if (level >= 3) {
            var faintTarget = target.GetComponent<IFaintable>();
            if (faintTarget != null && faintTarget.InFaint && faintTarget.FaintDuration >= 3) {
                data.damage = Mathf.RoundToInt(ExtraDamageMultiplier * data.damage);
            }
        }
    }

    protected override void ChangeMode(Mode _mode) {
        base.ChangeMode(_mode);
        if (mode == Mode.notCharged) {
            if (fx_shield != null) {
                fx_shield.SetActive(false);
            }
        }
        else if (mode == Mode.charged) {
            if (fx_shield != null) {
                fx_shield.SetActive(true);
            }
        }
    }

    public override void HitTarget(GameObject target) {
        base.HitTarget(target);
        if (level >= aoe_level && pinballGameLogic.IsDirectShoot) {
            if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) {
                var pos = transform.position;
                // The burst fires only when the ball is more than aoe_distanceThreshold units
                // beyond the ship in -z.
                if (pos.z < SingleInstance<BattleController>.Instance.ShipStim.transform.position.z - aoe_distanceThreshold) {
                    if (aoe_heap == null) {
                        aoe_heap = new Collider[8];
                    }
                    // Damage is computed once per burst, recorded as physical, and tagged Nature
                    // before it is sent to every enemy found.
                    aoe_damageParam.attackMultiplier = aoe_damageMultiplier.finalValue(level);
                    aoe_damageData = DamageCalculator.Calculate(owner, null, 1f, gameObject, aoe_damageParam);
                    aoe_damageData.physicalDamage = aoe_damageData.damage;
                    aoe_damageData.elementType = ElementType.Nature;
                    int amount = Physics.OverlapSphereNonAlloc(transform.position, aoe_radius, aoe_heap, GlobalSettings.enemyLayer);
                    for (int i = 0; i < amount; i++) {
                        var go = aoe_heap[i].gameObject;
                        ExecuteEvents.Execute<IOnAppyDamage>(go, null, (x, y) => { x.OnApplyDamage(aoe_damageData); });
                        // Each overlapped object receives both damage and a knockdown of
                        // aoe_faintDuration, but only through components that implement these
                        // interfaces.
                        ExecuteEvents.Execute<IFaintable>(go, null, (x, y) => { x.FallDown(aoe_faintDuration, true, true, FallDownAnimWay.random); });
                    }

                    if (fx_aoe_prefab != null) {
                        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_aoe_prefab, transform.position);
                    }

                    SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 1, 60);
                }
            }
        }

        if (level >= passiveUpgrade_level) {
            if ((mode == Mode.charged)) {
                if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) {
                    passiveUpgrade_hitAmount++;
                    // At the threshold, UpgradePassiveSkill resets the counter, so 50 charged
                    // enemy hits are needed for each step.
                    if (passiveUpgrade_hitAmount >= passiveUpgrade_threshold) {
                        UpgradePassiveSkill();
                    }
                }
            }
        }
    }

    void UpgradePassiveSkill() {
        passiveUpgrade_hitAmount = 0;
        var infoQueue = owner.MyGameObject.GetComponent<InfoQueue>();
        BattleInfo battleInfo = new BattleInfo(string.Empty, Color.yellow, 55);
        try {
            if (passiveUpgrade_skillInstance == null) {
                // The first step creates the EarthShock skill at level 1 for the owner and shows
                // its name.
                passiveUpgrade_skillInstance = (PassiveSkill)Singleton<SkillPool>.Instance.GetSkillLogicInstance(typeof(PassiveSkill_EarthShock).ToString(), owner.MyGameObject.transform, 1);
                passiveUpgrade_skillInstance.SetOwner(owner);
                battleInfo.text = passiveUpgrade_skillInstance.SkillMeta.DisplayName;
            }
            else {
                // Later steps raise the level by one, up to the level the current player owns. At
                // the cap, an empty message is still queued.
                int maxLevel = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(typeof(PassiveSkill_EarthShock).ToString());
                if (passiveUpgrade_skillInstance.Level < maxLevel) {
                    passiveUpgrade_skillInstance.Level += 1;
                    battleInfo.text = string.Format("{0}+1", passiveUpgrade_skillInstance.SkillMeta.DisplayName);
                }
            }
            infoQueue.Enqueue(battleInfo);
        }
        catch {
        }
    }
}
