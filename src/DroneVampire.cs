/*
 * Drives a drone that hunts an assigned target, drains it while in range, then flies to a hero's
 * health bar and heals. setTarget starts a hunt, and FixedUpdate then jitters the drone around the
 * target's top, grows it as drained points build up and hits the target at intervals. When the
 * threshold is reached, FixedUpdate calls FinishAttack and then HealHero. HealHero picks a hero
 * and tweens the drone to that hero's UI health number, and the tween's completion callback
 * OnDestinationReached applies the heal and puts the drone back by the ball. With no target and no
 * heal under way, the drone circles above the ball.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;

public class DroneVampire : Drone
{
    public enum healType
    {
        healAll,
        healCurrent,
        healLowest
    }

    public LayerMask attackableLayer;
    public float minScale = 1f;
    public float maxScale = 2.5f;
    public float verticalOffsetMultiplier = 0.9f;
    public float lerpSpeed = 20f;

    public float hitTargetTimeMin = 0.3f;
    public float hitTargetTimeMax = 1.5f;

    public float followBallSmooth = 10f;
    public float bloodBurstPositionDiff = 0.05f;
    public float flyingRadius = 0.5f;
    public float flyingOverBallRadius = 0.3f;

    public GameObject collecitve_health;
    private Vector3 hpbar_position;
    private Hero lowestHPHero;
    public GameObject particle_aura_prefab;
    public GameObject particle_burst;

    /// <summary>
    /// drainHealthSpeed is the drained points gained per second in range; drainnedHealthPoint adds
    /// them up until healThreshold and is reset to 0 by HealHero.
    /// </summary>
    private float drainHealthSpeed = 0.5f, drainnedHealthPoint;
    private int healthAmount = 1;
    private float healThreshold = 10f;
    /// <summary>
    /// Seconds of poison that FinishAttack puts on the target; 0 or less adds none.
    /// </summary>
    private float poisonDuration;
    public float attackTimeMin = 0.1f;

    public float attackTimeMax = 0.3f;

    // currently unused
    public int maxExplosionDamage = 10;
    private GameObject particle_aura_instance;
    /// <summary>
    /// destination is the point the drone lerps toward during a hunt; ErraticMovement picks a new
    /// one each time attackTimer runs out.
    /// </summary>
    private Vector3 destination, cDestination;
    private float hitTargetTimer;
    private float attackTimer;
    /// <summary>
    /// attacking flips with each new destination; hasTarget marks a hunt in progress, and healing
    /// covers the flight to the health bar until OnDestinationReached.
    /// </summary>
    private bool attacking, hasTarget, healing, healAll;
    private IActive targetActive;
    private Vector3 vecToTarget;
    /// <summary>
    /// Offset from the target's pivot up to its top; setTarget keeps only the y part.
    /// </summary>
    private Vector3 targetTopPosition;
    public int droneNumber { get; set; }

    public GameObject target { get; set; }

    public Transform ballTransform { get; set; }

    /// <summary>
    /// A drone can take a target only when it is neither hunting nor healing.
    /// </summary>
    public bool IsAvailable
    {
        get { return !hasTarget && !healing; }
    }

    /// <summary>
    /// Clears the hunt when the drone is disabled, so any poison still gets applied and the aura
    /// goes back to the pool.
    /// </summary>
    private void OnDisable()
    {
        FinishAttack();
    }

    /// <summary>
    /// Ignored while a target is held, so a drone keeps its first target until FinishAttack clears
    /// it; the first hit waits the full hitTargetTimeMax.
    /// </summary>
    public void setTarget(GameObject newTarget)
    {
        if (target == null)
        {
            target = newTarget;
            hasTarget = true;
            targetActive = target.GetComponent<IActive>();
            targetTopPosition = ObjectPhysicScale.GetGameObjectPhysicScale(target);
            targetTopPosition.x = targetTopPosition.z = 0;
            hitTargetTimer = hitTargetTimeMax;
        }
    }

    public void FixedUpdate()
    {
        if (hasTarget && target != null && target.activeSelf)
        {
            // speed equals the seconds spent draining so far, because drainnedHealthPoint grows by
            // drainHealthSpeed per second; Lerp clamps it at 1, so both intervals shrink from max
            // to min over the first second in range (at 0.5 per second, 0.5 drained gives speed
            // 1).
            var speed = drainnedHealthPoint / drainHealthSpeed;
            // Attacking fluctuating target
            var topPosition = target.transform.position + targetTopPosition * verticalOffsetMultiplier;
            // On expiry the timer restarts with an interval of 0.3 s down to 0.1 s by speed, and a
            // new destination is picked.
            if (attackTimer < 0)
            {
                attackTimer = Mathf.Lerp(attackTimeMax, attackTimeMin, speed);
                ErraticMovement(topPosition, target.transform.localScale.y);
                attacking = !attacking;
            }
            else
            {
                attackTimer -= Time.deltaTime;
            }

            // Vampire Movement
            transform.position = Vector3.Lerp(transform.position, destination, lerpSpeed * Time.deltaTime);

            // Only horizontal distance counts, so a target above or below the drone can still be
            // drained.
            float horizontalDistSq = CustomMethods.GetSquaredHorizontalDistance(transform.position, target.transform.position);

            // With flyingRadius 0.5 the target must be within 1.5 units, compared squared (2.25)
            // to skip a square root.
            float attackRadius = 1 + flyingRadius;

            // A target whose IActive reports it deactivated ends the hunt at once, before any
            // drain this frame.
            if (targetActive != null && !targetActive.IsActivated)
            {
                FinishAttack();
                return;
            }

            if (target != null && horizontalDistSq <= attackRadius * attackRadius)
            {
                // Draining
                drainnedHealthPoint += drainHealthSpeed * Time.deltaTime;

                // Scale grows with progress toward healThreshold: 5 of 10 points gives Lerp(1,
                // 2.5, 0.5) = 1.75.
                transform.localScale = Vector3.one * Mathf.Lerp(minScale, maxScale, drainnedHealthPoint / healThreshold);

                // Damaging
                if (hitTargetTimer > 0)
                {
                    hitTargetTimer -= Time.deltaTime;
                }
                else
                {
                    // Hits come every 1.5 s at first and speed up toward 0.3 s as speed goes from
                    // 0 to 1.
                    hitTargetTimer = Mathf.Lerp(hitTargetTimeMax, hitTargetTimeMin, speed);
                    // The burst sits half the target's depth in front of its top, then jitters
                    // within bloodBurstPositionDiff in x and y only.
                    var bloodBurstPosition = topPosition + Vector3.forward * 0.5f * target.transform.localScale.z;
                    bloodBurstPosition += (Vector3)Random.insideUnitCircle * bloodBurstPositionDiff;
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_burst, bloodBurstPosition, particle_burst.transform.rotation, null);
                    AudioManager.PlayAudio(m_Audio, sfx_hit);
                    // Only components on the target that implement IFaintable get the hit
                    // recovery.
                    ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterHitRecovery(0.5f, HitDegree.mid, HitAnimWay.normal));
                }

                // Reached Heal Threshold
                if (drainnedHealthPoint >= healThreshold)
                {
                    // FinishAttack runs first, so poison lands and the target is released before
                    // HealHero resets the drain and sets healing.
                    FinishAttack();
                    HealHero();
                }
            }
        }
        else if (healing)
        {
            // No target is held during the flight to the health bar, and FinishAttack keeps it
            // cleared.
            FinishAttack();
        }
        else
        {
            // Runs on every idle frame; with no target it only clears flags.
            FinishAttack();
            if (ballTransform != null)
            {
                // Each drone circles the ball at its own height and angular speed: droneNumber 2
                // orbits at 1.5 units up, at 3 rad/s.
                Vector3 newDestination = ballTransform.position + new Vector3(Mathf.Cos(Time.time * (1 + droneNumber))
                                                                              * flyingOverBallRadius, 1 + 0.25f * droneNumber,
                    Mathf.Sin(Time.time * (1 + droneNumber))
                    * flyingOverBallRadius);
                transform.position =
                    Vector3.Lerp(transform.position, newDestination, followBallSmooth * Time.deltaTime);
            }
        }
    }

    private void FinishAttack()
    {
        // Poison is applied only when a target is still held, including one that has just turned
        // inactive.
        if (target != null && poisonDuration > 0)
        {
            // The effect comes from the shared pool with the current hero set as its source.
            BattleEffect be = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.poisoned, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            be.param.duration = poisonDuration;
            ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(be));
        }

        target = null;
        hasTarget = false;

        if (particle_aura_instance != null)
        {
            // The reference is cleared after pooling so a later call does not pool the same object
            // twice.
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(particle_aura_instance);
            particle_aura_instance = null;
        }
    }


    private void ErraticMovement(Vector3 center, float scale = 1)
    {
        if (attacking)
        {
            destination = 2 * center - transform.position;
        }
        else
        {
            destination = center + Random.onUnitSphere * flyingRadius * scale * scale;
        }

        var rand = Random.onUnitSphere;

        // The final destination is a random point on a sphere around center, of radius
        // flyingRadius while attacking and half that otherwise.
        destination = center + rand * flyingRadius * (!attacking ? 0.5f : 1f);
    }

    private void CircularMovement(Vector3 center, float radius, float height, float t)
    {
        float angle = t * Mathf.Deg2Rad;
        float x = radius * Mathf.Cos(angle);
        float z = radius * Mathf.Sin(angle);
        destination = center + new Vector3(x, height, z);
    }

#region Drone Specific Things

    /// <summary>
    /// Reads the tier's parameters 0, 1 and 2 as heal amount, drain speed and poison duration; a
    /// value that fails to parse leaves its field at 0.
    /// </summary>
    public override void SetTier(int _tier)
    {
        base.SetTier(_tier);

        int.TryParse(powerup.getParamAttributeBetween(0, false), out healthAmount);
        // Invariant culture keeps the decimal point as '.' whatever the device locale is.
        float.TryParse(powerup.getParamAttributeBetween(1, true), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out drainHealthSpeed);
        float.TryParse(powerup.getParamAttributeBetween(2, true), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out poisonDuration);

        // Heal-all is on only for the exact string "True".
        healAll = powerup.GetCurrentTierAttribute.param4 == "True";
    }

    /*PLAY/CHANGE DRONE VAMPIRE EFFECTS FROM THIS FUNCTION*/
    public void HealHero()
    {
        // The drain resets here, and healing stays true until OnDestinationReached, so IsAvailable
        // stays false for the whole flight.
        drainnedHealthPoint = 0;
        healing = true;

        // With no heroes, no hero is picked and hpbar_position keeps its earlier value.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count > 0)
        {
            lowestHPHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[0];

            foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                // Picks the living hero with the lowest HP, starting from hero 0: with A at
                // 100/100, B at 40/80 and C dead, B wins, because dead heroes read as 100000000
                // and never rank lower.
                if (getHealth(hero) < getMaxHealth(hero) || isDead(lowestHPHero))
                {
                    if (getHealth(hero) < getHealth(lowestHPHero) || getHealth(lowestHPHero) == getMaxHealth(lowestHPHero))
                    {
                        if (getHealth(hero) > 0 && !hero.MyGameObject.GetComponent<IHealth>().IsDead)
                        {
                            lowestHPHero = hero;
                        }
                    }
                }
            }

            int i = 0;

            // i tracks the index of iconPair, so the matching pair's HP number is converted from
            // UI space to a world position.
            foreach (HeroIconPair iconPair in SingleInstance<BattleUILogic>.Instance.heroSequenceUI.getHeroIconPairList())
            {
                if (lowestHPHero == iconPair.hero)
                {
                    hpbar_position = SingleInstance<BattleUILogic>.Instance.GetUIPanelPositoinInWorld(SingleInstance<BattleUILogic>.Instance.heroSequenceUI.getHeroIconPairList()[i].icon.hpNum.transform.position);
                }
                i++;
            }
        }

        // The flight lasts 1 second even when the game is paused or slowed, and iTween calls
        // OnDestinationReached by name when it ends.
        iTween.MoveTo(gameObject, iTween.Hash("position", hpbar_position, "time", 1, "easetype", iTween.EaseType.easeInOutSine,
            "ignoretimescale", true, "oncomplete", "OnDestinationReached"));
    }

    /// <summary>
    /// Heals either every hero or only the hero that HealHero picked, each by healthAmount.
    /// </summary>
    public void OnDestinationReached()
    {
        if (healAll)
        {
            foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                ExecuteEvents.Execute<IHealth>(hero.MyGameObject, null, (x, y) => x.OnHealed(healthAmount, HealingLevel.Low));
        }
        else
        {
            ExecuteEvents.Execute<IHealth>(lowestHPHero.MyGameObject, null, (x, y) => x.OnHealed(healthAmount, HealingLevel.Low));
        }

        healing = false;
        this.transform.localScale = minScale * Vector3.one;
        // Puts the drone back one unit above the ball at minimum scale, ready for the idle orbit.
        this.transform.position = ballTransform.position + Vector3.up;
        // Rereads the tier parameters into the fields.
        SetTier(currentTier);
    }

    protected bool isDead(Hero hero)
    {
        return hero.MyGameObject.GetComponent<IHealth>().IsDead;
    }

    protected float getHealth(Hero hero)
    {
        if (hero.MyGameObject.GetComponent<IHealth>().IsDead)
        {
            // A very large value stands for dead heroes, so they never count as the lowest in
            // HealHero.
            return 100000000f;
        }

        return hero.MyGameObject.GetComponent<IHealth>().CurrentHP;
    }

    protected float getMaxHealth(Hero hero)
    {
        return hero.MyGameObject.GetComponent<IHealth>().MaxHP;
    }

#endregion
}
