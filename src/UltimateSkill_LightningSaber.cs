/*
 * Runs a timed ultimate that attaches a pooled lightning saber to the hero's main ball for a
 * level-scaled duration. CastSkillBegan either starts the skill, which turns off any twin clone,
 * spawns and configures the saber and subscribes to ball hits, or, if already active, extends the
 * running timer. SkillCoroutine counts the timer down, keeps the saber on the ball and shows it
 * only while the ball is active and on the ground, then calls CastSkillOver to return the saber to
 * the pool. Direct hits by the real ball trigger a fast spin and, from a set level, pull nearby
 * non-boss zombies toward the ball.
 */
using System.Collections;
using UnityEngine;

public class UltimateSkill_LightningSaber : UltimateSkill {
    [Header("Lightning Saber")]
    public int maxDuration = 18;
    public int durationIncrement = 1;
    /// <summary>
    /// Holds the inspector duration captured in Awake, so each cast computes duration from it
    /// instead of compounding earlier results.
    /// </summary>
    private int baseDuration;
    public float baseRadius = 4f;
    public float radiusIncrement = 0.5f;
    public float maxRadius = 7f;

    public SkillGrowableValue_Float damageMul_t2;

    public float baseDamageMultiplier = 0.8f;
    public float damageIncrement = 0.15f;

    [Header("Lvl3+ Suck nearby enemies")]
    public int suckZombiesOnBullseye_level = 3;
    public float suckForce = 2_000_000f;
    public int baseSuckRadius = 2;
    public int suckRadiusIncrement = 1;
    public int maxSuckRadius = 6;
    
    [Header("Lvl5+ Clear zombie buff")]
    public int clearZombieBuff_level = 5;

    [Header("Fast Spin")]
    public int fastSpin_level = 10;

    [Header("Fast Reload")]
    public int fastReload_level = 10;

    /// <summary>
    /// Example: level 5 gives 4 + 4 * 0.5 = 6; from level 7 on it stays at maxRadius 7.
    /// </summary>
    float saberModeRadius {
        get {
            return Mathf.Min(
                baseRadius + (level - 1) * radiusIncrement,
                maxRadius);
        }
    }

    /// <summary>
    /// Example: level 3 gives 0.8 + 2 * 0.15 = 1.1, plus the tier-2 value.
    /// </summary>
    float DamageMultiplier {
        get {
            return baseDamageMultiplier + damageIncrement * (level - 1)
                + damageMul_t2.finalValue(level);
        }
    }

    /// <summary>
    /// Counts from level 3, so level 3 gives 2 and level 7 or higher reaches the cap of 6; below
    /// level 3 the formula would shrink the radius.
    /// </summary>
    int SuckRadius {
        get {
            int radius = baseSuckRadius + (level - 3) * suckRadiusIncrement;
            radius = Mathf.Min(maxSuckRadius, radius);
            return radius;
        }
    }

    public GameObject saberPrefab;
    LightningSaber saberInstance = null;
    PinballGameLogic mainBall;
    PinballPhysicalLogic mainBallPhysics;
    BallModifier_Clone ballModTwin;

    private void Awake() {
        baseDuration = duration;
    }

    /// <summary>
    /// Unsubscribing here stops a disabled component from still receiving the static hit event.
    /// </summary>
    private void OnDisable() {
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }

    public override void CastSkillBegan(GameObject target, Vector3 position) {
        // Example: level 5 with base 10 gives 14, and the result never exceeds maxDuration 18.
        duration = Mathf.Min(maxDuration, baseDuration + (level - 1) * durationIncrement);
        if (!isActive) {
            base.CastSkillBegan(target, position);

            mainBall = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
            mainBallPhysics = mainBall.GetComponent<PinballPhysicalLogic>();

            // A clone-modified ball is limited to one ball: its existing clone is removed and
            // spawning is paused until CastSkillOver turns it back on.
            if (mainBall.m_Modifier != null && mainBall.m_Modifier is BallModifier_Clone) {
                ballModTwin = (BallModifier_Clone)mainBall.m_Modifier;
                var cloneBall = ballModTwin.CloneBall;
                ballModTwin.canSpawnClone = false;
                if (cloneBall != null) {
                    cloneBall.GetComponent<PinballGameLogic>().OnDisappear();
                }
            }
            
            // The saber is spawned only once; its feature flags come from comparing the level with
            // each unlock level.
            if (saberPrefab != null && saberInstance == null) {
                GameObject instance = BattleController.Instance.gameObjectPool.Spawn(
                    saberPrefab, mainBall.transform.position, Quaternion.identity);
                if (instance != null) {
                    saberInstance = instance.GetComponent<LightningSaber>();
                    saberInstance.Initialize(saberModeRadius, owner,
                        mainBall.transform, DamageMultiplier);
                    saberInstance.canClearZombieBuffs = level >= clearZombieBuff_level;
                    saberInstance.canFastReload = level >= fastReload_level;
                    saberInstance.canFastSpin = level >= fastSpin_level;
                }
            }
            try {
                // A missing DamagableLogic component is ignored, so the cast continues without it.
                owner.MyGameObject.GetComponent<DamagableLogic>().isDamagable = true;
            }
            catch (System.NullReferenceException) {
                
            }

            PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
        }
        else {
            // A re-cast while active adds a full duration to the remaining time instead of
            // resetting it.
            timer += Duration;
        }
    }

    protected override IEnumerator SkillCoroutine() {
        // Waiting one frame before reading Duration lets setup in the base cast finish first.
        yield return null;
        timer = Duration;
        yield return new WaitUntil(() => {
            if (timer < 0f) {
                return true;
            }
            timer -= Time.deltaTime;

            saberInstance.transform.position = mainBall.transform.position;
            // While fast spinning on the ground, the ball loses half its velocity every frame.
            if (saberInstance.IsFastSpinning && mainBallPhysics.IsOnGround) {
                mainBallPhysics.MyRigidBody.velocity *= 0.5f;
            }


            // The saber is visible only while the ball is active and grounded, and hides when
            // either condition fails.
            if (mainBall.gameObject.activeSelf && saberInstance.gameObject.activeSelf == false 
                && mainBallPhysics.IsOnGround) {
                saberInstance.gameObject.SetActive(true);
            }
            else if (saberInstance.gameObject.activeSelf) {
                if (mainBall.gameObject.activeSelf == false || mainBallPhysics.IsOnGround == false) {
                    saberInstance.gameObject.SetActive(false);
                }
            }
            return false;
        });
        CastSkillOver();
    }

    public override void CastSkillOver() {
        // Unsubscribing comes before the active check, so ending twice still leaves no handler
        // attached.
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        if (!isActive) {
            return;
        }
        base.CastSkillOver();

        if (ballModTwin != null) {
            ballModTwin.canSpawnClone = true;
        }
        if (saberInstance != null) {
            BattleController.Instance.gameObjectPool.AddObjectToPool(saberInstance.gameObject);
            saberInstance = null;
        }
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot) {
        // Only direct shots by the real ball count; clone balls are ignored.
        if (isDirectShoot && !pinball.IsClone) {
            if (level >= suckZombiesOnBullseye_level) {
                // The count is read once before the loop, so the list must not change while
                // zombies are being pulled.
                int zCount = BattleController.Instance.CurrentStage.alivedZombies.Count;
                for (int i = 0; i < zCount; i++) {
                    var aliveZombieGo = BattleController.Instance.CurrentStage.alivedZombies[i];
                    if (aliveZombieGo == target) {
                        continue;
                    }
                    var zombieComp = aliveZombieGo.GetComponent<ZombieLogic>();
                    var zombieRb = aliveZombieGo.GetComponent<Rigidbody>();
                    if (zombieComp == null || zombieComp.isBoss || zombieRb == null) {
                        continue;
                    }
                    float zombieDist2 = CustomMethods.GetSquaredHorizontalDistance(aliveZombieGo.transform.position, pinball.transform.position);
                    // Comparing squared horizontal distances avoids a square root. Example: at
                    // level 4 the radius is 3, so zombies closer than 9 squared units are pulled
                    // with a horizontal force toward the ball.
                    if (zombieDist2 < SuckRadius * SuckRadius) {
                        var dir = pinball.transform.position - aliveZombieGo.transform.position;
                        dir.y = 0f;
                        dir.Normalize();
                        zombieRb.AddForce(dir * suckForce);
                    }
                }
            }
            if (saberInstance != null) {
                saberInstance.StartFastSpin();
            }
        }
    }
}
