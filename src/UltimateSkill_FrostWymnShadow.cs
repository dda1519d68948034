/*
 * Turns the hero's pinball into a frost wyrm for a level-based duration. While active, the ball
 * moves to the IgnoreZombiePinball layer with a changed z-axis force multiplier, and the wyrm
 * follows it. Casting again while active adds another full duration to the remaining time. When
 * the timer runs out, the wyrm explodes and fires a fan of soul projectiles, then CastSkillOver
 * restores the ball's layer and force multiplier. Each time a soul reaches its target, the
 * frozen-enemy count that scales projectile damage is refreshed, and small bursts are triggered at
 * high levels.
 */
using UnityEngine;
using System.Collections;

public class UltimateSkill_FrostWymnShadow : UltimateSkill {
    public SkillGrowableValue_Float wymn_touchDamageMultiplier;
    public SkillGrowableValue_Float wymn_touchDamageMultiplier_tier2;
    public SkillGrowableValue_Float extraDamageMultiplierIncrement_tier2;
    public GameObject fx_wymn_prefab;
    public GameObject ammo_wymnSoul;
    private FrostWymn fx_wymn_instance;

    /// <summary>
    /// Layer id looked up once in Awake. It is applied to the ball during the skill.
    /// </summary>
    int ignoreZombieLayer;
    /// <summary>
    /// The ball's layer before the cast, restored in CastSkillOver.
    /// </summary>
    int initLayer;
    PinballGameLogic pinball;
    /// <summary>
    /// Refreshed from the wyrm's hit count. It raises DamageMultiplier for every later projectile.
    /// </summary>
    int frozenEnemyAmount;

    [Header("FrostWymnShadow")]
    public float baseFrozen_EffectDuration = 8f;
    public float frozenEffect_DurationIncrement = 2f;

    public float overrideZAxisFocreMultiplier = 1.5f;

    public int baseDuration = 8;
    public int durationIncrement = 2;
    public int maxDuration = 16;

    public int baseBulletAmount = 7;
    public int bulletAmountIncrement = 2;
    public int maxBulletAmount = 15;

    public float baseDamageMultiplier = 1f;
    public float baseDamageMultiplierIncrement = 0.3f;

    public float baseExtraDamageMultiplier = 0.05f;
    public float extraDamageMultiplierIncrement = 0.02f;

    public float ammo_wymnSoulFlySpeed = 10f;

    public SkillGrowableValue_Float antiNonFrozen_damageMul;
    [Header("Non-Frozen Enemy")]
    public int antiNonFrozen_level = 5;

    [Header("Small Burst")]
    public int smallBurst_level = 10;
    public int smallBurst_threshold = 10;
    public int smallBurst_projectilAmount = 4;
    /// <summary>
    /// Counts soul arrivals during one cast. It drives the small-burst trigger and resets on each
    /// fresh cast.
    /// </summary>
    int smallBurst_count;

    /// <summary>
    /// Example: level 3 gives 7 + 2·2 = 11 bullets. From level 5 the count stays at the cap of 15.
    /// </summary>
    int BulletAmount { get { return Mathf.Min(baseBulletAmount + ((level - 1) * bulletAmountIncrement), maxBulletAmount); } }
    public float TouchDamageMultiplier { 
        get { return wymn_touchDamageMultiplier.finalValue(level) + wymn_touchDamageMultiplier_tier2.finalValue(level); } 
    }
    float DamageMultiplier { 
        get {
            float baseDamageMultiplier_result = baseDamageMultiplier + ((level - 1) * baseDamageMultiplierIncrement);
            float baseExtraDamageMultiplier_result = baseExtraDamageMultiplier + (level - 1) * (extraDamageMultiplierIncrement + extraDamageMultiplierIncrement_tier2.finalValue(level));
            // The extra part grows with each frozen enemy. Example at level 1, where every
            // per-level term is zero: 1 + 0.05 × 4 frozen enemies = 1.2.
            return (baseDamageMultiplier_result + (baseExtraDamageMultiplier_result * frozenEnemyAmount)); 
        } 
    }
    /// <summary>
    /// Example: level 3 gives 8 + 2·2 = 12 seconds of freeze.
    /// </summary>
    float FrozenEffectDuration { get { return baseFrozen_EffectDuration + (level - 1) * (frozenEffect_DurationIncrement); } }

    private void Awake() {
        ignoreZombieLayer = LayerMask.NameToLayer("IgnoreZombiePinball");
    }

    public override int Level {
        get {
            return base.Level;
        }
        set {
            base.Level = value;
            // The duration stops rising at maxDuration. Example: level 5 gives 8 + 4·2 = 16, the
            // cap.
            duration = Mathf.Min(baseDuration + ((level - 1) * durationIncrement), maxDuration);
        }
    }

    private void OnEnable() {
        // A static event, so the handler is added on enable and removed in OnDisable. Without the
        // removal, a disabled skill would keep receiving arrivals.
        FrostWymnSoul.onReachTarget += FrostWymnSoul_onReachTarget;
    }

    private void FrostWymnSoul_onReachTarget(FrostWymnSoul soul) {
        if (isActive) {
            frozenEnemyAmount = fx_wymn_instance.HitEnemyCount;
            smallBurst_count++;
            // Only from smallBurst_level. It fires on every smallBurst_threshold-th arrival, for
            // example the 10th, 20th and so on with the defaults.
            if (level >= smallBurst_level && smallBurst_count % smallBurst_threshold == 0) {
                SmallBurst();
            }
        }
    }

    private void OnDisable() {
        FrostWymnSoul.onReachTarget -= FrostWymnSoul_onReachTarget;
    }

    public override void CastSkillBegan(GameObject target, Vector3 position) {
        if (!isActive) {
            base.CastSkillBegan(target, position);
            frozenEnemyAmount = 0;
            smallBurst_count = 0;
            // The ball's layer and force multiplier change only on a fresh cast. CastSkillOver
            // puts them back.
            pinball = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
            initLayer = pinball.gameObject.layer;
            pinball.gameObject.layer = ignoreZombieLayer;
            pinball.GetComponent<PinballPhysicalLogic>().zAxisFocreMultiplier = overrideZAxisFocreMultiplier;

            // The wyrm is created once and then reused by toggling it active. Init runs on every
            // cast so its duration and multipliers follow the current level.
            if (fx_wymn_instance == null) {
                GameObject fx_wymn_go = Instantiate(fx_wymn_prefab, pinball.transform.position, fx_wymn_prefab.transform.rotation) as GameObject;
                fx_wymn_instance = fx_wymn_go.GetComponent<FrostWymn>();
                fx_wymn_instance.GetComponent<FrostWymn>().Init(owner, FrozenEffectDuration, TouchDamageMultiplier, level >= antiNonFrozen_level, antiNonFrozen_damageMul.finalValue(level));
            } else {
                fx_wymn_instance.gameObject.SetActive(true);
                fx_wymn_instance.Init(owner, FrozenEffectDuration, TouchDamageMultiplier, level >= antiNonFrozen_level, antiNonFrozen_damageMul.finalValue(level));
            }

        } else {
            // When cast while already active, the running timer is extended instead of starting a
            // new skill.
            timer += Duration;
        }
    }

    protected override IEnumerator SkillCoroutine() {
        timer = Duration;
        
        // Counts the timer down in scaled time and keeps the wyrm on the ball each frame. The wait
        // ends once the timer is at or below zero.
        yield return new WaitUntil(() => {
            if(timer > 0) {
                timer -= Time.deltaTime;
                if (fx_wymn_instance != null && pinball != null) {
                    fx_wymn_instance.transform.position = pinball.transform.position;
                    
                }
                return false;
            }
            return true;
        });
        // The count is refreshed one last time so the explosion's projectiles use the final number
        // of frozen enemies.
        frozenEnemyAmount = fx_wymn_instance.HitEnemyCount;
        Explode();

        // Short pause after the explosion before the skill ends and the ball is restored.
        yield return new WaitForSeconds(0.5f);
        CastSkillOver();
    }

    public override void CastSkillOver() {
        // Restores state only once, while the skill is still active.
        if (isActive) {
            base.CastSkillOver();
            if (pinball != null) {
                pinball.gameObject.layer = initLayer;
                pinball.GetComponent<PinballPhysicalLogic>().zAxisFocreMultiplier = 1;
            }
            if (fx_wymn_instance != null) {
                fx_wymn_instance.gameObject.SetActive(false);
            }
        }
    }

    void Explode() {
        PinballGameLogic ball = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
        PinballPhysicalLogic physics = ball.GetComponent<PinballPhysicalLogic>();
        if (physics.IsOnGround) {
            // A grounded ball is held still with zero velocity during the burst and released at
            // the end of this method.
            physics.MyRigidBody.isKinematic = true;
            physics.MyRigidBody.velocity = Vector3.zero;
        }

        if (fx_wymn_instance != null && ball != null) {
            fx_wymn_instance.transform.position = ball.transform.position;
            fx_wymn_instance.Explode();
        }

        // The seeds sit at opposite x extremes, so the first zombie replaces both. With no
        // zombies, their midpoint is (0, 0, -10).
        Vector3 minimum = new Vector3(20, 0, -10);
        Vector3 maximum = new Vector3(-20, 0, -10);

        for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++) {
            if (i >= SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count) {
                continue;
            }

            GameObject currentZombie = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];

            if (currentZombie == null) {
                continue;
            }

            Vector3 currentZombiePosition = currentZombie.transform.position;
            if (currentZombiePosition.x > maximum.x) {
                maximum = currentZombie.transform.position;
            }

            if (currentZombie.transform.position.x < minimum.x) {
                minimum = currentZombie.transform.position;
            }
        }



        Vector3 middlePoint = (maximum + minimum) / 2;
        Vector3 direction = middlePoint - ball.transform.position;

        // Integer division. Example: 7 bullets give 51 degrees apart, not 51.43.
        float degree = 360 / BulletAmount;

        // The loop runs from -a to BulletAmount-a-1, so every BulletAmount fires that many
        // projectiles. Example: 11 bullets fires 11.
        int a = BulletAmount / 2;
        for (int i = -a; i < BulletAmount - a; i++) {
            // Angles are centred on forward, so the fan spreads to both sides of world +z.
            Vector3 dir = Quaternion.Euler(0, i * degree, 0) * Vector3.forward;
            SpawnProjectile(dir);
        }

        if (physics.IsOnGround) {
            physics.MyRigidBody.isKinematic = false;
        }
    }

    void SmallBurst() {
        // The count is read once, so each burst fires exactly smallBurst_projectilAmount attempts.
        // A null random pick skips that projectile.
        for (int i = 0, count = smallBurst_projectilAmount; i < count; i++) {
            GameObject target = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.GetRandomItemFromList();

            if (target != null) {
                Vector3 direction = target.transform.position - pinball.transform.position;
                SpawnProjectile(direction);
            }
        }
    }

    void SpawnProjectile(Vector3 dir) {
        Vector3 spawnPosition = pinball.transform.position;
        // Every soul starts at a fixed height of 1.2 above the ball's ground position.
        spawnPosition.y = 1.2f;
        GameObject projectile_soul = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ammo_wymnSoul, spawnPosition);
        // The direction is flattened before normalizing, so each soul flies horizontally.
        dir.y = 0;
        dir.Normalize();

        GenericAmmo soul_logic = projectile_soul.GetComponent<GenericAmmo>();
        soul_logic.SetOwner(owner);
        
        // Targets a point 40 units along the direction at the configured fly speed.
        soul_logic.MoveTo(projectile_soul.transform.position + dir * 40, ammo_wymnSoulFlySpeed, 10);
        // The multiplier is read at spawn time, so it reflects the frozen-enemy count at that
        // moment.
        soul_logic.damageParam.elementMultiplier = DamageMultiplier;
    }
}
