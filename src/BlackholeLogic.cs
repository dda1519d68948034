/*
 * Runs a timed black-hole area effect in a battle scene. Start derives the damage and shrink radii
 * from the core particle system. setTimer schedules auto-destruction and the near-death and
 * explosion sounds, and beginEffect starts the repeating tick. Each tick gathers colliders around
 * the core and passes each to suckObject, which starts per-object coroutines for zombies, balls
 * and ammo; it then spends an accumulated damage pool on random zombies, scaled by how many balls
 * are held. The coroutines poll the shared counter and release their objects once it reaches zero,
 * and zombies are restored when OnFallOnGround fires after they land.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BlackholeLogic : MonoBehaviour
{

    /// <summary>
    /// Tick rate for both the damage tick and the lingering tick. Values of zero or below are
    /// replaced by 1 before being used as a divisor.
    /// </summary>
    public float ticksPerSecond = 1f; //1f
    /// <summary>
    /// Length of the active phase in seconds. With ticksPerSecond 1 it yields 10 ticks, and the
    /// explosion is scheduled at this time.
    /// </summary>
    public float duration = 10f; //10f

    [Header("Effects")]
    public float forceStrength = 5000f;
    public float infiniteMassTime = 1f;
    public float suckBallSpeed = 1f;
    [Range(0f, 1f)]
    public float minimumScale = 0.5f;
    public float L10_FinalExplosionMultiplier = 0.1f;
    public float L10_ZombieOutsideBlackholeMultiplier = 0.2f;
    /// <summary>
    /// Shared by every instance: set in Awake, cleared in OnDisable and OnDestroy, so it reflects
    /// whichever instance changed it last.
    /// </summary>
    public static bool blackholeExists = false;

    /// <summary>
    /// Zombies currently held by the hole. Membership decides whether suckObjectZombie does
    /// first-time setup or only shrinks; it also divides the damage pool in tick.
    /// </summary>
    private List<GameObject> zombiesInHoleList = new List<GameObject>();
    /// <summary>
    /// Balls caught by the hole. The count multiplies the damage added on each tick.
    /// </summary>
    private List<GameObject> ballsInHoleList = new List<GameObject>();
    private List<GameObject> objectsAnimatingList = new List<GameObject>();
    /// <summary>
    /// Ammo already captured. Later calls for these objects only check whether they reached the
    /// core.
    /// </summary>
    private List<GameObject> ammoInHoleList = new List<GameObject>();

    /// <summary>
    /// Static and shared by all instances, so the same modifier reference can be added to and
    /// removed from a zombie's mass.
    /// </summary>
    public static AttributeModifier massAttr_infiniteMass = new AttributeModifier(9999999, AttributeModifierAlgorithmType.Addition);
    public static AttributeModifier massAttr_halfMass = new AttributeModifier(0.5f, AttributeModifierAlgorithmType.LinearMultiplication);

    [Header("Damage")]
    public LayerMask damagableLayer;
    [Range(0f, 10f)]
    public float damageMultiplierForPlayerAttack;
    [Range(0f, 10f)]
    public float damageMultiplierForPlayerMagic;
    /// <summary>
    /// Damage pool carried across ticks. Any part below a full hit, or left over because no zombie
    /// was in range, stays for the next tick.
    /// </summary>
    private float damageToDeal;
    /// <summary>
    /// Sum of every in-radius hit. The final explosion deals a fraction of it.
    /// </summary>
    private float totalDamageDealt;

    [Range(0f, 1f)]
    public float particleSystemRadiusMultiplier;
    /// <summary>
    /// Set in Start from the core particle size. Zombies inside it take full damage, and balls or
    /// ammo inside it count as swallowed.
    /// </summary>
    private float damageRadius;
    /// <summary>
    /// A quarter larger than damageRadius. Held zombies inside it keep shrinking.
    /// </summary>
    private float scaleRadius;

    public float effectRadius = 5f;
    [HideInInspector]
    public float counter;

    [HideInInspector]
    public float minimizeDuration = 10f;
    [HideInInspector]
    public float minimizeDegree = 2f;
    [HideInInspector]
    public float lingeringGravityTime = 10f;

    /// <summary>
    /// Reused buffer for the non-allocating overlap queries. Results beyond its 150 slots are
    /// dropped.
    /// </summary>
    private Collider[] colliderInRange;

    [Range(0f, 1f)]
    public float scaleMultiplierPerSuck;
    public float returnToNormalScaleTime;

    public bool appliesShake;
    public Transform blackholeCenter;
	public ParticleSystem coreAnim;

    [Header("Level 10")]
    public bool dealFinalExplosionDamage;
    public bool dealDamageToZombiesOutside;
    public GameObject L10_FinalExplosionImpact;
    [HideInInspector]
    public bool minimizeZombiesOnComplete;
    [HideInInspector]
    public bool lingeringGravity;

    /// <summary>
    /// Equal-type density modifier that suckObjectPinball puts on each captured ball and removes on
    /// release.
    /// </summary>
    private AttributeModifier ballDensityModifier;

    public delegate void BlackHoleEvent(BlackholeLogic blackHole);
    /// <summary>
    /// Raised from sfx_NearDeath, which runs at 80% of duration.
    /// </summary>
    public BlackHoleEvent OnBlackHoleBeforeExplosion;

    [Header("Wormhold talent")]
    public GameObject[] swappableObjects;

    [HideInInspector]
    public float swapZombieRatio;

    [Header("SFX")]
    public AudioSource m_Audio;
    public AudioSource as_audio1;
    public AudioSource as_audio2;
    public AudioSource as_audio3;
    public AudioClip sfx_nearDeathClip;
    public AudioClip sfx_explosion;
    public AudioClip sfx_loop1;
    public AudioClip sfx_loop2;

    public AudioClip[] hit_sfx;
    public AudioClip[] zombie_sfx;

    Hero cacheHero;

    void Awake()
    {
        // Created per instance so a ball can have this hole's modifier added and removed by
        // reference.
        this.ballDensityModifier = new AttributeModifier(500, AttributeModifierAlgorithmType.Equal);
        blackholeExists = true;
    }

    private void OnDisable()
    {
        blackholeExists = false;
    }

    // Use this for initialization
    void Start()
    {
        // Allocated once so tick and lingeringTick do not allocate on every query.
        this.colliderInRange = new Collider[150];
        // Depends on blackholeCenter having a ParticleSystem. For example, startSize 4 with
        // multiplier 0.5 gives damageRadius 2 and scaleRadius 2.5.
        this.damageRadius = this.blackholeCenter.GetComponent<ParticleSystem>().startSize * this.particleSystemRadiusMultiplier;
        this.scaleRadius = this.damageRadius * 1.25f;
        this.totalDamageDealt = 0f;
        AudioManager.PlayAudio(this.as_audio1, this.sfx_loop1, true);
        AudioManager.PlayAudio(this.as_audio2, this.sfx_loop2, true);
    }


    /// <summary>
    /// Schedules teardown and the end-of-effect sounds. Destruction waits for the scale-restore
    /// time and, when lingering gravity is on, the lingering time as well. For example, 10 + 2 + 10
    /// gives 22 seconds.
    /// </summary>
    public void setTimer()
    {
        if (this.lingeringGravity)
        {
            this.GetComponent<ParticleSystemAutoDestroy>().SetDestroyTime(duration + returnToNormalScaleTime + lingeringGravityTime);
            if (this.ticksPerSecond <= 0f)
            {
                this.ticksPerSecond = 1f;
            }

            // Lingering pushes start only once the active phase ends, then repeat every
            // 1/ticksPerSecond seconds until the object is destroyed.
            this.InvokeRepeating("lingeringTick", this.duration, 1f / this.ticksPerSecond);
        }
        else
        {
            this.GetComponent<ParticleSystemAutoDestroy>().SetDestroyTime(duration + returnToNormalScaleTime);
        }
        
        this.Invoke("sfx_Explosion", this.duration);
        // With duration 10, the near-death cue plays at 8 s and the explosion at 10 s.
        this.Invoke("sfx_NearDeath", this.duration * 0.8f);
    }

    public void sfx_Explosion()
    {
        AudioManager.PlayAudio(this.m_Audio, this.sfx_explosion, false);
        // In lingering mode the first loop keeps playing through the lingering phase; otherwise
        // all three loops are stopped.
        if(this.lingeringGravity)
        {
            AudioManager.Stop(this.as_audio2);
            AudioManager.Stop(this.as_audio3);
        }
        else
        {
            AudioManager.Stop(this.as_audio1);
            AudioManager.Stop(this.as_audio2);
            AudioManager.Stop(this.as_audio3);
        }

        if (this.dealFinalExplosionDamage)
        {
            // Every zombie alive at this moment takes the same amount. For example,
            // totalDamageDealt 2000 with multiplier 0.1 gives 200 each, truncated to an int.
            for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
            {
                CalculatedDamageData damageData = new CalculatedDamageData((int)(this.totalDamageDealt * this.L10_FinalExplosionMultiplier), Relation.none, false);
                ExecuteEvents.Execute<IOnAppyDamage>(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i], null, (x, y) => x.OnApplyDamage(damageData, true));
                ExecuteEvents.Execute<CharacterAnim>(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i], null, (x, y) => x.OnAnimHit(HitAnimWay.longer, false, false));
                if (this.L10_FinalExplosionImpact != null)
                {
                    // The impact spawns above the zombie's pivot by half its Y scale, roughly at
                    // mid-body for a unit-height model.
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.L10_FinalExplosionImpact, (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i].transform.position + Vector3.up * SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i].transform.localScale.y / 2f));
                }
            }
        }
    }

    public void sfx_NearDeath()
    {
        AudioManager.PlayAudio(this.m_Audio, this.sfx_nearDeathClip, false);
        if(this.OnBlackHoleBeforeExplosion != null)
        {
            this.OnBlackHoleBeforeExplosion(this);
        }
    }

    public void beginEffect()
    {
        // Computed before ticksPerSecond is clamped, so it uses the configured value. For example,
        // 10 s at 2 ticks per second gives 20 ticks.
        this.counter = (duration * ticksPerSecond);
        if (this.ticksPerSecond <= 0f)
        {
            this.ticksPerSecond = 1f;
        }

        if(this.appliesShake)
        {
            Camera.main.GetComponent<CameraShakeLanvirel>().invokeShake(this.duration);
        }
        // The first tick runs immediately, then every 1/ticksPerSecond seconds until tick cancels
        // itself.
        this.InvokeRepeating("tick", 0f, 1f / this.ticksPerSecond);
    }

    /// <summary>
    /// After the active phase, repeatedly pushes nearby zombies outward from this transform, not
    /// from blackholeCenter. Bosses and zombies that refuse physical effects only play a hit
    /// animation.
    /// </summary>
    private void lingeringTick()
    {
        int colliderCount = Physics.OverlapSphereNonAlloc(base.transform.position, this.effectRadius, this.colliderInRange, (int)this.damagableLayer);
        for (int i = 0; i < colliderCount; i++)
        {
            ZombieLogic zlTemp = this.colliderInRange[i].GetComponent<ZombieLogic>();
            IFaintable ifFaint = this.colliderInRange[i].GetComponent<IFaintable>();
            if (zlTemp != null)
            {
                if (zlTemp.isBoss || ifFaint != null && ifFaint.CanAffectPhysicalEffect == false)
                {
                    ExecuteEvents.Execute<CharacterAnim>(this.colliderInRange[i].gameObject, null, (x, y) => x.OnAnimHit(HitAnimWay.normal, false, false));
                    continue;
                }
                Rigidbody rb = this.colliderInRange[i].GetComponent<Rigidbody>();
                //Non boss zombie
                if (rb != null)
                {
                    Vector3 dir = this.colliderInRange[i].transform.position - base.transform.position;
                    dir.Normalize();
                    // Impulse is five times the strength used while sucking.
                    rb.AddForce(dir * this.forceStrength * 5f, ForceMode.Impulse);
                }
            }
        }
    }

    private void tick()
    {
        // One pass of the active phase. Every hit collider is processed by suckObject before any
        // damage is dealt, so zombies entering this tick already count in zombiesInHoleList.
        int colliderCount = Physics.OverlapSphereNonAlloc(this.blackholeCenter.position, this.effectRadius, this.colliderInRange, (int)this.damagableLayer);
        List<Collider> colliList = new List<Collider>() { };
        for (int i = 0; i < colliderCount; i++)
        {
            
			this.suckObject(colliderInRange[i].gameObject);
            colliList.Add(colliderInRange[i]);
        }

        if (this.ballsInHoleList.Count > 0)
        {
            this.cacheHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
            // Adds balls × sqrt(attackMul·damage·(1+crit·critDmg)·magicMul·element) × zombies/4.
            // For example, 2 balls, damage 100, crit 0.5×2, element 50, both multipliers 1 and 4
            // zombies: sqrt(100·2·50)=100, ×4/4 = 100, ×2 balls = 200.
            this.damageToDeal += ballsInHoleList.Count * ((Mathf.Sqrt(this.damageMultiplierForPlayerAttack * cacheHero.Attribute_Damage.CurrentValue *
                    (1 + cacheHero.Attribute_CritChance.CurrentValue * cacheHero.Attribute_CritDamage.CurrentValue) *
                    this.damageMultiplierForPlayerMagic * cacheHero.Attribute_ElementDamage.CurrentValue)) *
                    zombiesInHoleList.Count / 4f);

            // One hit is the pool split evenly over held zombies, never below 1. In the example,
            // 200/4 gives 50 per hit.
            CalculatedDamageData damage = new CalculatedDamageData(Mathf.Max(1, Mathf.FloorToInt(damageToDeal / zombiesInHoleList.Count)), Relation.none, false, cacheHero.MyGameObject);
            damage.elementType = ElementType.Nature;
            if (this.damageMultiplierForPlayerAttack > 0 || this.damageMultiplierForPlayerMagic > 0)
            {
                // Splits the hit by the ratio of the two multipliers. With 1 and 1, a 50 hit
                // becomes 25 physical and 25 elemental.
                damage.physicalDamage = Mathf.RoundToInt(damage.damage * this.damageMultiplierForPlayerAttack / (this.damageMultiplierForPlayerAttack + this.damageMultiplierForPlayerMagic));
                damage.elementDamage = damage.damage - damage.physicalDamage;
            }
            // This equals balls/sqrt(zombies). For example, 2 balls and 4 zombies give 1, so sound
            // always plays; 1 ball and 16 zombies give 0.25.
            float sfx_ratio = ballsInHoleList.Count * Mathf.Sqrt(zombiesInHoleList.Count) / zombiesInHoleList.Count;
            int index;
            // Picks colliders at random without repeats until all are tried or the pool drops
            // below one hit. Only in-radius zombies draw the pool down.
            while (colliList.Count > 0 && damageToDeal >= 1)
            {
                index = UnityEngine.Random.Range(0, colliList.Count);
                if (colliList[index].GetComponent<ZombieLogic>() != null)
                {
                    if ((colliList[index].transform.position - this.blackholeCenter.position).magnitude <= this.damageRadius)
                    {
                        ExecuteEvents.Execute<IOnAppyDamage>(colliList[index].gameObject, null, (x, y) => x.OnApplyDamage(damage, true));
                        if (UnityEngine.Random.Range(0f, 1f) < sfx_ratio)
                        {
                            AudioManager.PlayAudio(this.m_Audio, this.hit_sfx, false, UnityEngine.Random.Range(0f, 0.25f));
                            AudioManager.PlayAudio(this.m_Audio, this.zombie_sfx, false, UnityEngine.Random.Range(0f, 0.25f));
                            SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
                        }
                        // Every hit reduces the pool and raises the explosion total by the same
                        // amount.
                        this.damageToDeal -= damage.damage;
                        this.totalDamageDealt += damage.damage;
                    }
                    else if (this.dealDamageToZombiesOutside)
                    {
                        // Outside hits use their own reduced damage object, so the shared value
                        // stays intact for later hits; outside hits do not draw down damageToDeal.
                        CalculatedDamageData outsideDamage = new CalculatedDamageData((int)(this.L10_ZombieOutsideBlackholeMultiplier * damage.damage), Relation.none, false, cacheHero.MyGameObject);
                        outsideDamage.elementType = ElementType.Nature;
                        if (this.damageMultiplierForPlayerAttack > 0 || this.damageMultiplierForPlayerMagic > 0)
                        {
                            // For example, with multiplier 0.2 a 50 hit becomes 10, split 5 and 5
                            // when both multipliers are equal.
                            outsideDamage.physicalDamage = Mathf.RoundToInt(outsideDamage.damage * this.damageMultiplierForPlayerAttack / (this.damageMultiplierForPlayerAttack + this.damageMultiplierForPlayerMagic));
                            outsideDamage.elementDamage = outsideDamage.damage - outsideDamage.physicalDamage;
                        }
                        ExecuteEvents.Execute<IOnAppyDamage>(colliList[index].gameObject, null, (x, y) => x.OnApplyDamage(outsideDamage, true));
                    }
                }
                colliList.RemoveAt(index);
            }
        }

        this.counter--;

        // Reaching zero stops ticking; every coroutine polling counter then moves to its release
        // steps.
        if(this.counter <= 0)
        {
            this.CancelInvoke("tick");
        }
    }

    //Method for sucking an object in range
    private void suckObject(GameObject target)
    {
        //First, process zombies:
        if (target.GetComponent<ZombieLogic>() != null)
        {
            ZombieLogic zlTemp = target.GetComponent<ZombieLogic>();

            // Bosses and the two named ooze types are never captured and only flinch.
            if (zlTemp.isBoss || zlTemp.zombieName == "Ooze_Slow" || zlTemp.zombieName == "Ooze_Poison")
            {
                ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) => x.OnAnimHit(HitAnimWay.normal, false, false));
            }
            //if not the boss, Then they are able to get sucked into the black hole
            else
            {
                // Zombies within half the damage radius are stopped dead instead of being pushed.
                if ((target.transform.position - this.blackholeCenter.position).magnitude <= this.damageRadius / 2f)
                {
                    target.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
                    this.StartCoroutine(this.suckObjectZombie(target));
                }
                else
                {
                    Rigidbody rb = target.GetComponent<Rigidbody>();
                    // The coroutine runs on every tick the zombie is in range. After the first
                    // call it only shrinks the zombie.
                    this.StartCoroutine(this.suckObjectZombie(target));
                    if (rb != null)
                    {
                        Vector3 dir = (target.transform.position - this.blackholeCenter.position);
                        // Horizontal parts are scaled by distance/effectRadius and the vertical
                        // part by (effectRadius − distance)/effectRadius. For example, with
                        // effectRadius 5 and offset (2,1,0) at about 2.24, this gives about (0.89,
                        // 0.55, 0) before normalizing.
                        dir = new Vector3(dir.x * dir.magnitude / this.effectRadius, dir.y * (this.effectRadius - dir.magnitude) / this.effectRadius, dir.z * dir.magnitude / this.effectRadius);
                        dir.Normalize();
                        rb.AddForce(dir * this.forceStrength, ForceMode.Impulse);
                    }
                }
            }
        }
        else if (target.GetComponent<ZombieTroy>() != null)
        {
            Rigidbody rb = target.GetComponent<Rigidbody>();
            if (rb != null)
            {
                Vector3 dir = (target.transform.position - this.blackholeCenter.position);
                dir = new Vector3(dir.x, 0f, dir.z);
                dir.Normalize();
                // Pulls horizontally toward the core as a continuous acceleration that ignores
                // mass.
                rb.AddForce(-dir * 500f, ForceMode.Acceleration);
            }
        }
        else if (target.GetComponent<PinballPhysicalLogic>() != null)
        {
            // Objects tagged Zombie skip capture and get only a small horizontal impulse,
            // forceStrength/250; for example, 5000 gives 20.
            if (target.tag != "Zombie")
            {
                this.StartCoroutine(this.suckObjectPinball(target));
                return;
            }
            Rigidbody rb = target.GetComponent<Rigidbody>();
            if (rb != null)
            {
                Vector3 dir = target.transform.position - this.blackholeCenter.position;
                dir = new Vector3(dir.x, 0f, dir.z);
                dir.Normalize();
                rb.AddForce(dir * this.forceStrength / 250f, ForceMode.Impulse);
            }
        }
        else if (target.GetComponent<GenericAmmo>() != null)
        {
            //Last, check the lingering ammo
            if (target.tag == "Zombie")
            {
                Rigidbody rb = target.GetComponent<Rigidbody>();
                this.StartCoroutine(this.suckAmmo(target));
                if (rb != null)
                {
                    Vector3 dir = (target.transform.position - this.blackholeCenter.position);
                    dir.Normalize();
                    rb.AddForce(dir * this.forceStrength, ForceMode.Impulse);
                }
            }
        }
    }

    /// <summary>
    /// Waits a random 0 to 1 second, then sends a ball-hit event with no ball, and drops the object
    /// from objectsAnimatingList.
    /// </summary>
    private IEnumerator animateObject(GameObject other)
    {
        yield return new WaitForSeconds(Random.Range(0f, 1f));
        ExecuteEvents.Execute<IBallHit>(other, null, (x, y) => x.OnBallHit(null, Vector3.zero));
        this.objectsAnimatingList.Remove(other);
        yield break;
    }

    private IEnumerator suckAmmo(GameObject other)
    {
        // Repeat calls come from later ticks. They only kill the ammo once it is within the damage
        // radius.
        if (this.ammoInHoleList.Contains(other))
        {
            if ((other.transform.position - this.blackholeCenter.position).magnitude <= damageRadius)
            {
                other.GetComponent<IDeath>().OnDeath(0, true);
            }
            yield break;
        }
        this.ammoInHoleList.Add(other);

        // The original constraints, gravity and kinematic state are saved here and restored after
        // the effect.
        RigidbodyConstraints beforeConstraints = other.GetComponent<Rigidbody>().constraints;
        bool beforeGravity = other.GetComponent<Rigidbody>().useGravity;
        bool beforeKinematic = other.GetComponent<Rigidbody>().isKinematic;
        Rigidbody otherRigidbody = other.GetComponent<Rigidbody>();
        otherRigidbody.useGravity = false;
        otherRigidbody.constraints = RigidbodyConstraints.None;
        otherRigidbody.mass = 500f;
        otherRigidbody.isKinematic = false;

        // Physics stays overridden for as long as the effect runs.
        while (this.counter > 0F)
        {
            yield return null;
        }

        if (other != null)
        {
            otherRigidbody.useGravity = beforeGravity;
            otherRigidbody.constraints = beforeConstraints;
            otherRigidbody.velocity = Vector3.zero;
            otherRigidbody.mass = 1f;
            otherRigidbody.isKinematic = beforeKinematic;
            // Returned to the shared pool instead of being destroyed.
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(other);
        }

        yield break;
    }

    private IEnumerator suckObjectPinball(GameObject other)
    {
        // Only the first call for a ball runs the capture; later ticks return at once.
        if (this.ballsInHoleList.Contains(other) == false)
        {
            this.ballsInHoleList.Add(other);

            PinballGameLogic pinballGameLogic = other.GetComponent<PinballGameLogic>();
            if (pinballGameLogic != null && pinballGameLogic.m_Modifier != null)
            {
                pinballGameLogic.m_Modifier.gameObject.SetActive(false);
            }

            PinballPhysicalLogic pinballPhysic = other.GetComponent<PinballPhysicalLogic>();
            pinballPhysic.PausePhysic();
            // Density is fixed at 500 and applied with physics paused, so the ball is heavy while
            // held.
            pinballPhysic.DensityAttribute.AddModifier(this.ballDensityModifier);
            pinballPhysic.ApplyBallPhysicalAttributes(false);

            other.GetComponent<Collider>().isTrigger = true;

            // The reload button stays hidden while a ball is held.
            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;

            while (this.counter > 0F && pinballPhysic != null && pinballPhysic.MyRigidBody != null)
            {
                // Set every frame so the ball stays kinematic and moves only by the translation
                // below.
                pinballPhysic.MyRigidBody.isKinematic = true;
                //if the ball gets to the damagable radius, then the ball is hidden in the core
                if ((other.transform.position - this.blackholeCenter.position).magnitude <= this.damageRadius)
                {
                    // A ball in the core is parked half the damage radius above the center, and
                    // zero scale hides it.
                    other.transform.position = this.blackholeCenter.position + Vector3.up * this.damageRadius / 2f;

                    other.transform.localScale = Vector3.zero;
                }
                //else send the ball to the center of the black hole
                else if (!SingleInstance<BattleController>.Instance.Cannon.IsActivated)
                {
                    Vector3 distanceBallHole = this.blackholeCenter.position - other.transform.position;
                    distanceBallHole.Normalize();
                    // Moves at suckBallSpeed world units per second, independent of frame rate.
                    other.transform.Translate(distanceBallHole * this.suckBallSpeed * Time.deltaTime, Space.World);
                }

                yield return null;
            }

            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;

            if (pinballGameLogic != null && pinballGameLogic.m_Modifier != null)
            {
                pinballGameLogic.m_Modifier.gameObject.SetActive(true);
            }

            if (other != null)
            {
                other.GetComponent<Collider>().isTrigger = false;
            }

            if (pinballPhysic != null)
            {
                // Physics and density return to normal and the ball is fired again with OnShoot.
                pinballPhysic.UnpausePhysic();
                pinballPhysic.DensityAttribute.RemoveModifier(this.ballDensityModifier);
                pinballPhysic.OnShoot();
            }
        }

        yield break;
    }

    //Method for zombies getting sucked in
    private IEnumerator suckObjectZombie(GameObject other)
    {
        // Later calls shrink the zombie only while its Y scale is above minimumScale and it is
        // inside scaleRadius. With factor 0.9 from scale 1, six sweeps give 0.531 and a seventh
        // gives 0.478, after which shrinking stops.
        if (zombiesInHoleList.Contains(other))
        {
            Vector3 initialScale = other.transform.localScale;
            if (initialScale.y > minimumScale)
            {
                if ((other.transform.position - blackholeCenter.position).magnitude <= scaleRadius)
                {
                    other.transform.localScale = other.transform.localScale * scaleMultiplierPerSuck;
                    if (other.GetComponent<SuicideExplosionAttack>() != null)
                    {
                        // Clearing the layer mask before the death call means the zombie's own
                        // explosion has no layers to hit.
                        other.GetComponent<SuicideExplosionAttack>().attackableLayer = 0;
                        ExecuteEvents.Execute<IDeath>(other, null, (x, y) => x.OnDeath(0, true));
                    }
                }
            }
            yield break;
        }
        this.zombiesInHoleList.Add(other);

        other.GetComponent<EffectableObject>().SetActive(false);

        Vector3 initialScale2 = other.transform.localScale;
        Rigidbody otherRigidbody = other.GetComponent<Rigidbody>();
        ZombieLogic otherZombieLogic = other.GetComponent<ZombieLogic>();
        float returnScaleTimer = this.returnToNormalScaleTime;
        // Faces the zombie along the line from the hole toward it, and this is reapplied every
        // frame below.
        other.transform.rotation = Quaternion.LookRotation(other.transform.position - base.transform.position);

        otherRigidbody.constraints = RigidbodyConstraints.None;
        otherZombieLogic.AddMassModifier(massAttr_infiniteMass);
        otherRigidbody.drag = 2.5f;
        otherRigidbody.useGravity = false;

        // The faint lasts the remaining effect time in seconds.
        ExecuteEvents.Execute<IFaintable>(other, null, (x, y) => x.EnterFaint(this.counter / ticksPerSecond));

        if (other.GetComponent<ZombieAnimLogic>().isActiveAndEnabled)
        {
            other.GetComponent<ZombieAnimLogic>().OnAnimExplosion();
        }
        // Infinite mass lasts 0.9 to 1.1 times infiniteMassTime, cut short if the effect ends
        // sooner. For example, with 0.5 s left it waits 0.5 s.
        float tempIMT = Random.Range(infiniteMassTime * 0.9f, infiniteMassTime * 1.1f);
        if (tempIMT < counter / ticksPerSecond)
        {
            yield return new WaitForSeconds(tempIMT);
        }
        else
        {
            yield return new WaitForSeconds(counter / ticksPerSecond);
        }

        otherZombieLogic.RemoveMassModifier(massAttr_infiniteMass);

        // For the rest of the effect the zombie is reset every frame: half mass, no constraints,
        // no gravity and drag 2.5.
        while (this.counter > 0F)
        {
            otherRigidbody.constraints = RigidbodyConstraints.None;
            otherZombieLogic.AddMassModifier(massAttr_halfMass);
            otherRigidbody.drag = 2.5f;
            otherRigidbody.useGravity = false;
            other.transform.rotation = Quaternion.LookRotation(other.transform.position - base.transform.position);
            yield return null;
        }

        other.GetComponent<EffectableObject>().SetActive(true);
        otherZombieLogic.RemoveMassModifier(massAttr_halfMass);
        // Infinite mass is reapplied for the fall. OnFallOnGround removes it after landing.
        otherZombieLogic.AddMassModifier(massAttr_infiniteMass);

        otherRigidbody.useGravity = true;

        if (ExecuteEvents.CanHandleEvent<IFaintable>(other))
        {
            // OnFallOnGround is passed as the landing callback and finishes the release.
            ExecuteEvents.Execute<IFaintable>(other, null, (x, y) => x.BlowIntoAir(3f, true, this.OnFallOnGround));
        }
        // Freezing X and Z position keeps the launch vertical.
        otherRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;

        if (this.swapZombieRatio > 0f)
        {
            float rand = UnityEngine.Random.Range(0f, 1f);
            // With ratio 0.3, about 30% of released zombies are swapped. The zombie is then killed
            // and made to disappear, and scale restoring is skipped.
            if (rand < this.swapZombieRatio)
            {
                GameObject replaceObject = CustomMethods.GetRandomItemFromArray<GameObject>(this.swappableObjects);
                if (replaceObject != null)
                {
                    GameObject gObjTemp = UnityEngine.Object.Instantiate<GameObject>(replaceObject, other.transform.position, Quaternion.Euler(UnityEngine.Random.insideUnitSphere * 360F));
                    Rigidbody rb = gObjTemp.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        rb.isKinematic = false;
                        rb.useGravity = true;
                    }
                    ExecuteEvents.Execute<IActive>(gObjTemp, null, (x, y) => x.SetActive(true));
                }
                ExecuteEvents.Execute<IDeath>(other, null, (x, y) => x.OnDeath(0, true));
                ExecuteEvents.Execute<IDeath>(other, null, (x, y) => x.OnDisappear());
                yield break;
            }
        }
        Vector3 initScaleValue = initialScale2;
        ZombieLogic tempZL = other.GetComponent<ZombieLogic>();
        if (tempZL != null)
        {
            initScaleValue = tempZL.getInitScale();
        }
        // The Lerp factor is elapsed/returnToNormalScaleTime. With 2 s, it is 0.5 after one
        // second; because it starts from the current scale, the zombie gets close to full size
        // before the timer ends.
        while (returnScaleTimer > 0F && other != null)
        {
            other.transform.localScale = Vector3.Lerp(other.transform.localScale, initScaleValue, (returnToNormalScaleTime - returnScaleTimer) / returnToNormalScaleTime);
            returnScaleTimer -= Time.deltaTime;
            yield return null;
        }
        if (this.minimizeZombiesOnComplete)
        {
            // Optional minimizer debuff applied once the zombie is back to normal scale.
            BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.minimizer, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            if (effect != null)
            {
                effect.param = default(BattleEffect.BasicParam);
                effect.param.duration = minimizeDuration;
                effect.param.initDegree = minimizeDegree;
                ExecuteEvents.Execute<IEffectable>(other, null, (x, y) => x.Add(effect, false));
            }
        }
        yield break;
    }

    private void OnDestroy()
    {
        // Zombies still held when the hole is destroyed get their constraints released so they are
        // not left frozen.
        if (this.zombiesInHoleList.Count > 0)
        {
            for (int i = 0; i < zombiesInHoleList.Count; i++)
            {
                Rigidbody otherRigidbody = zombiesInHoleList[i].GetComponent<Rigidbody>();
                otherRigidbody.constraints = RigidbodyConstraints.None;
            }
        }
        blackholeExists = false;
    }

    /// <summary>
    /// Landing callback from BlowIntoAir. It ends the capture and hands the zombie back to normal
    /// movement.
    /// </summary>
    private void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
    {
        if (this.zombiesInHoleList.Count > 0)
        {
            if (this.zombiesInHoleList.Contains(go))
            {
                // Removing the zombie lets a later tick capture it again as new, and it no longer
                // divides the damage pool.
                this.zombiesInHoleList.Remove(go);
            }
        }

        // Stands the zombie upright while keeping its heading.
        go.transform.localEulerAngles = new Vector3(0, go.transform.localEulerAngles.y, 0);

        Rigidbody otherRigidbody = go.GetComponent<Rigidbody>();
        ZombieLogic zlTemp = go.GetComponent<ZombieLogic>();

        // Normal walking constraints: no vertical movement and no tipping over.
        otherRigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

        if (zlTemp != null)
        {
            zlTemp.RemoveMassModifier(massAttr_halfMass);
            zlTemp.RemoveMassModifier(massAttr_infiniteMass);
        }

        otherRigidbody.drag = 10f;
        otherRigidbody.angularDrag = 10f;

        otherRigidbody.useGravity = true;

        ExecuteEvents.Execute<IFaintable>(go, null, (x, y) => x.ExitFaint());
        ExecuteEvents.Execute<CharacterAnim>(go, null, (x, y) => x.OnAnimStandUp());

        CharacterPhysics cpTemp = go.GetComponent<CharacterPhysics>();
        if (cpTemp != null)
        {
            // Clearing the callback stops a later landing from running this release again.
            cpTemp.delegateOnFallOnGround = null;
            IHealth ihTemp = go.GetComponent<IHealth>();
            // Zombies killed while airborne are removed only after they land.
            if (ihTemp.IsDead)
            {
                ExecuteEvents.Execute<IDeath>(go, null, (x, y) => x.OnDisappear());
            }
        }
    }
}
