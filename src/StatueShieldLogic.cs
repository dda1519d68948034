/*
 * Charges a statue shield with ball hits and, once enough hits land, releases a timed area pulse
 * around the statue. OnBallHit counts hits and swings the shield toward its high point through
 * rotateShield. At the threshold it starts rotateShieldBack, which waits for the swing to finish,
 * fires beginDamage through OnTriggered and eases the shield back down. beginDamage, or OnDeath
 * when the pulse is set to fire only on the statue's death, fills counter and schedules tick at
 * ticksPerSecond. Each tick scans the radius and applies knockback, knockdown, battle effects and
 * a final freeze until counter runs out. counter also gates hits and times the suckObject holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class StatueShieldLogic: MonoBehaviour, IBallHit, IElemental
{
    /// <summary>
    /// Ball hits needed per activation; with 1 the first hit triggers straight away, so no charging
    /// swing runs.
    /// </summary>
    [Range(1, 5)]
    public int hitsNeededToTrigger;
    /// <summary>
    /// Hits counted toward the next activation; reset to zero at the threshold and on every frame
    /// of the return swing.
    /// </summary>
    private int currentHits;

    /// <summary>
    /// fx_ready plays while the next hit would trigger the statue; beginDamage stops it.
    /// </summary>
    public ParticleSystem fx_ready;
    public ParticleSystem fx_effect;

    // Animation
    [Header("Animation")]
    public Transform shieldAnimationLowPoint;
    public Transform shieldAnimationHighPoint;
    public Transform shieldTransform;
    /// <summary>
    /// True while rotateShield runs; rotateShieldBack waits on it before firing.
    /// </summary>
    private bool isRotating = false;
    /// <summary>
    /// While set, OnBallHit counts no hits, so the whole return swing is closed to charging.
    /// </summary>
    private bool isRotatingBack = false;
    /// <summary>
    /// Shared with OnBallHit, which extends both when a hit lands mid-swing.
    /// </summary>
    private float curTimer;
    private float timeDest;
    /// <summary>
    /// Start and target of the swing in progress; OnBallHit retargets destinationRotation when more
    /// hits land.
    /// </summary>
    private Quaternion tempStartRotation;
    private Quaternion destinationRotation;
    public bool debugShowGizmos = true;
    public float rotationSpeed = .5f;

    // Effects
    [Header("Effects")]
    public float ticksPerSecond = 1;
    /// <summary>
    /// Base pulse length in seconds; it also sets how long the return swing takes, and the research
    /// bonus is added only to the pulse.
    /// </summary>
    public float duration = 5;
    public BattleEffectName additionalEffect;
    public ElementType elementType;
    /// <summary>
    /// Parameters copied into each additional effect that tick applies.
    /// </summary>
    public BattleEffect.BasicParam effectParam;
    public CalculatedDamageData defaultDamageData;
    public LayerMask damagableLayer;
    public float radius;
    [HideInInspector]
    public float counter;
    private PropChangeColorLogic propChangeColor;

    /// <summary>
    /// Overlap scan buffer; only the first 50 colliders found in a scan are handled.
    /// </summary>
    private Collider[] colliderInRange;

    // Create knockback
    [Header("Special Effects")]
    public bool appliesForce;
    public float forceStrength = 5000;
    /// <summary>
    /// When set, the pulse fires from OnDeath instead of ball activation, and beginDamage does
    /// nothing.
    /// </summary>
    public bool FXActivatesOnDeathOnly;

    // Zombie knockdown & infinite mass
    public bool knocksZombieDown;
    /// <summary>
    /// Seconds a held target keeps the huge mass modifier before switching to half mass, capped by
    /// the pulse time left.
    /// </summary>
    public float infiniteMassTime = 1f;
    public float knockdownDuration;

    // Screen shake
    [Header("Screen Shake")]
    public bool appliesShake;
    public float shakeDuration;

    // SFX
    [Header("SFX")]
    public AudioSource m_Audio;
    public AudioSource s_Audio;
    public AudioClip sfx_charge;
    public AudioClip sfx_triggered;

    // Research
    [Header("Research")]
    public bool benefitsFromResearch = true;
    public bool activationCountsTowardsResearch = true;
    /// <summary>
    /// Research values loaded in Awake; both stay zero when benefitsFromResearch is off, which
    /// disables the final freeze and the duration bonus.
    /// </summary>
    private float freezeDuration;
    private float durationBonus;


    private void Awake() {
        if (benefitsFromResearch) {
            freezeDuration = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_statue_shield, upgradeType.statue_shield_freeze);
            durationBonus = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_statue_shield, upgradeType.statue_shield_duration);
        }

        // beginDamage switches this to the normal look, and rotateShieldBack to the activated look
        // once the shield is down.
        propChangeColor = GetComponentInChildren<PropChangeColorLogic>();
    }

    // Use this for initialization
    void Start()
    {
        // Sized once; tick reuses it on every scan so the overlap query allocates nothing.
        colliderInRange = new Collider[50];
        // With 0 hits this is the low point; the last charging hit (hitsNeededToTrigger - 1)
        // reaches the high point. With a value of 1 the divisor is kept at 1 here; the rotation
        // targets below are only reached when more than one hit is needed.
        shieldTransform.rotation = Quaternion.Lerp(shieldAnimationLowPoint.rotation, shieldAnimationHighPoint.rotation, (float)currentHits / Mathf.Max(1, hitsNeededToTrigger - 1));
    }

    void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable so a disabled statue stops receiving the static
        // death event.
        if (FXActivatesOnDeathOnly)
            DamagableLogic.OnDamagableObjectDie += OnDeath;
    }

    void OnDisable()
    {
        if (FXActivatesOnDeathOnly)
            DamagableLogic.OnDamagableObjectDie -= OnDeath;
    }

    private void OnDeath(DamagableLogic sender)
    {
        // The event is static and fires for every dying DamagableLogic, so only this statue's own
        // death starts the pulse.
        if (sender == gameObject.GetComponent<DamagableLogic>())
        {
            if (fx_effect != null) {
                fx_effect.gameObject.SetActive(true);
                fx_effect.gameObject.transform.SetParent(null); // make it stay
            }
            
            // Same tick count as beginDamage: duration 5, bonus 2 and ticksPerSecond 1 give
            // counter 7.
            counter = (duration + durationBonus) * ticksPerSecond;
            if (ticksPerSecond <= 0)
                ticksPerSecond = 1;
            // First tick runs at once, then one every 1/ticksPerSecond seconds until tick cancels
            // itself.
            InvokeRepeating("tick", 0, (1 / (float)ticksPerSecond));
            if (appliesShake)
                Camera.main.GetComponent<CameraShakeLanvirel>().invokeShake(shakeDuration);
        }

    }

    public void beginDamage()
    {
        if (!FXActivatesOnDeathOnly)
        {
            if (fx_effect != null)
            {
                // Clear before Play restarts the effect from scratch if particles from an earlier
                // pulse remain.
                fx_effect.Clear();
                fx_effect.Play();
            }

            if (fx_ready != null) {
                fx_ready.Stop();
            }

            // As on the death path, the research duration bonus is added here, so a
            // ball-triggered pulse lasts (duration + durationBonus) * ticksPerSecond ticks.
            counter = (duration + durationBonus) * ticksPerSecond;
            if (ticksPerSecond <= 0)
                ticksPerSecond = 1;
            if (appliesShake)
                Camera.main.GetComponent<CameraShakeLanvirel>().invokeShake(shakeDuration);

            propChangeColor.ShowNormalState();

            // Adds one to the statue shield's research progress in the current save, using the
            // pool's condition table for that research type.
            if (activationCountsTowardsResearch) {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_statue_shield).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_statue_shield));
            }

            InvokeRepeating("tick", 0, (1 / (float)ticksPerSecond));
        }
    }

    private void tick()
    {
        // Scans the damage radius on damagableLayer; the returned count bounds the loop, so stale
        // entries from earlier scans are never read.
        int numberOfObjectInRange = Physics.OverlapSphereNonAlloc(transform.position, radius, colliderInRange, damagableLayer);
        for (int i = 0; i < numberOfObjectInRange; i++)
        {
            Collider col = colliderInRange[i];
            // These colliders are left untouched by every effect below.
            if (col.GetComponent<ZombieTroy>() != null || col.GetComponent<TombLogic>() != null)
                continue;

            if (appliesForce)
            {
                // Points from the statue to the target, so the impulse pushes it outward; a target
                // exactly at the centre gets a zero direction and no push.
                Vector3 direction = col.transform.position - transform.position;
                direction.Normalize();

                Rigidbody rbody = col.GetComponent<Rigidbody>();

                // Started on every tick for every target; once a target reports InFaint, further
                // starts return at once in suckObject.
                StartCoroutine(suckObject(col.gameObject));

                if (rbody != null)
                {
                    rbody.AddForce(direction * forceStrength, ForceMode.Impulse);
                }
            }

            if (knocksZombieDown) {
                // Sent through the event system, so objects without an IFaintable handler are
                // skipped.
                ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x, y) => x.FallDown(knockdownDuration, true, true, FallDownAnimWay.random));
            }

            if (ExecuteEvents.CanHandleEvent<IEffectable>(col.gameObject))
            {
                // Runs when an additional effect is configured, or on the tick where counter is
                // exactly 1 if research grants a freeze. With a whole tick count that is the last
                // tick: counter 7 is applied on ticks 7 down to 1. A fractional counter such as
                // 7.5 never equals 1, so no freeze is applied.
                if (additionalEffect != BattleEffectName.none || (counter == 1 && freezeDuration > 0))
                {
                    BattleEffect effect;
                    BattleEffect.BasicParam param = effectParam;

                    // On the freeze tick the freeze replaces the additional effect rather than
                    // adding to it.
                    if (freezeDuration > 0 && counter == 1)
                    {
                        effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, null);
                        // This writes into a copy of effectParam, so later ticks keep its own
                        // duration and degree.
                        param.duration = freezeDuration;
                        param.initDegree = 100;
                    }
                    else
                    {
                        effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, null);
                    }

                    // A null from the pool is skipped and nothing is applied for this target.
                    if (effect != null)
                    {
                        effect.param = param;
                        ExecuteEvents.Execute<IEffectable>(col.gameObject, null, (x, y) => x.Add(effect, false));
                    }
                }
            }

            if (col.GetComponent<ZombieTroy>() != null)
                ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x, y) => x.OnApplyDamage(defaultDamageData, true));
        }

        // Decrement after the scan: with counter 7, the seventh tick takes it to 0 and cancels the
        // repeat.
        counter--;

        if (counter <= 0)
            CancelInvoke("tick");


    }

    /// <summary>
    /// Shared by all statues; suckObject adds and later removes these same instances.
    /// </summary>
    static AttributeModifier attrMass_Infinite = new AttributeModifier(9999999f, AttributeModifierAlgorithmType.Addition);
    static AttributeModifier attrMass_Half = new AttributeModifier(.5f, AttributeModifierAlgorithmType.LinearMultiplication);
    /// <summary>
    /// Holds one target for the rest of the pulse. It turns the target away from the statue, pins
    /// it with the huge mass, faints it and strips its equipment. After infiniteMassTime, or the
    /// pulse time left if shorter, it drops to half mass and keeps the target facing away each
    /// frame until counter reaches zero. It then undoes the faint, equipment, animation and mass
    /// changes.
    /// </summary>
    IEnumerator suckObject(GameObject other) {
        // Targets already fainted or carrying ZombieTroy are left alone.
        if (other.GetComponent<IFaintable>().InFaint ||
            other.GetComponent<ZombieTroy>() != null) {
            yield break;
        }

        ZombieLogic otherZombieLogic = other.GetComponent<ZombieLogic>();

        // Set look rotation
        other.transform.rotation = Quaternion.LookRotation(other.transform.position - transform.position);

        // Set infinite mass, such that zombies cannot move.
        otherZombieLogic.AddMassModifier(attrMass_Infinite);

        // Faint
        ExecuteEvents.Execute<IFaintable>(other, null, (x, y) => x.EnterFaint(counter / ticksPerSecond));

        // Unequip all
        ExecuteEvents.Execute<IEquipmentOwner>(other, null, (x, y) => x.UnequipAll());

        // Set animator value
        if (ExecuteEvents.CanHandleEvent<CharacterAnim>(other)) {
            if (other.GetComponentInChildren<Animator>() != null) {
                other.GetComponentInChildren<Animator>().SetBool("trigIdle", false);
                other.GetComponentInChildren<Animator>().SetBool("trigUnfaint", false);
            }
            other.GetComponent<ZombieAnimLogic>().OnAnimExplosion(); // disable sensor island particle FX
        }

        // Pulse time left is counter / ticksPerSecond: on the first tick of a 7-tick pulse at 1
        // per second, the target faints for 7 s and keeps the huge mass for the shorter of
        // infiniteMassTime and 7 s.
        if (infiniteMassTime < counter / ticksPerSecond)
            yield return new WaitForSeconds(infiniteMassTime);
        else
            yield return new WaitForSeconds(counter / ticksPerSecond);

        // Swaps the huge mass for a half-mass multiplier for the rest of the pulse.
        otherZombieLogic.RemoveMassModifier(attrMass_Infinite);
        otherZombieLogic.AddMassModifier(attrMass_Half);

        // counter is read live, so this loop ends on the first frame after tick has run it down to
        // zero.
        while (counter > 0) {
            other.transform.rotation = Quaternion.LookRotation(other.transform.position - transform.position);
            yield return null;
        }

        // Return from Faint
        ExecuteEvents.Execute<IFaintable>(other, null, (x, y) => x.ExitFaint());

        // Re-equipped equipment
        ExecuteEvents.Execute<IEquipmentOwner>(other, null, (x, y) => x.EquipAll());

        // Returns the target to its normal idle animation once released.
        ExecuteEvents.Execute<CharacterAnim>(other, null, (x, y) => x.OnAnimIdle(IdleAnimWay.normal));

        // Reset modifier back to normal.
        otherZombieLogic.RemoveMassModifier(attrMass_Half);
    }

    /// <summary>
    /// Entry point used by rotateShieldBack once the shield has finished charging.
    /// </summary>
    public void OnTriggered()
    {
        beginDamage();
    }

    /// <summary>
    /// Swings the shield from its current rotation to the hit-based target over timeDest seconds.
    /// The fraction curTimer / timeDest can pass 1 on the last frame, so the final assignment sets
    /// the exact target.
    /// </summary>
    IEnumerator rotateShield()
    {
        isRotating = true;
        curTimer = 0;
        timeDest = rotationSpeed;
        tempStartRotation = shieldTransform.rotation;
        // Fraction currentHits / (hitsNeededToTrigger - 1): with 3 hits needed, one hit aims
        // halfway and two hits reach the high point.
        destinationRotation = Quaternion.Lerp(shieldAnimationLowPoint.rotation, shieldAnimationHighPoint.rotation, (float)currentHits / (hitsNeededToTrigger - 1));

        while (curTimer < timeDest) {
            curTimer += Time.deltaTime;
            shieldTransform.rotation = Quaternion.Slerp(tempStartRotation, destinationRotation, curTimer / timeDest);
            yield return null;
        }
        isRotating = false;
        shieldTransform.rotation = destinationRotation;
    }

    /// <summary>
    /// Waits for any charging swing to end, so the pulse starts only once the shield sits at its
    /// high point. It then eases the shield from the high point back to the low point over
    /// rduration seconds.
    /// </summary>
    IEnumerator rotateShieldBack(float rduration)
    {
        isRotatingBack = true;

        while (isRotating) {
            yield return null;
        }

        AudioManager.PlayAudio(s_Audio, sfx_triggered, true);

        OnTriggered();

        float maxDuration = rduration;

        while (rduration > 0)
        {
            rduration -= Time.deltaTime;
            shieldTransform.rotation = Quaternion.Lerp(shieldAnimationLowPoint.rotation, shieldAnimationHighPoint.rotation, rduration / maxDuration);
            // Kept at zero every frame of the return; isRotatingBack already stops OnBallHit from
            // counting during this time.
            currentHits = 0;
            yield return null;
        }

        isRotatingBack = false;

        AudioManager.Stop(s_Audio);

        // With a research duration bonus the pulse can outlast this return swing, and hits stay
        // ignored until counter reaches zero.
        propChangeColor.ShowActivateState();
    }

    /// <summary>
    /// Counts a hit unless a pulse is running or the shield is returning. The final hit starts
    /// rotateShieldBack without a swing of its own; other hits start or extend the charging swing.
    /// </summary>
    public void OnBallHit(Collider ball, Vector3 position)
    {
        if (counter > 0)
            return;

        if (!isRotatingBack)
        {
            currentHits++;
            if (currentHits >= hitsNeededToTrigger)
            {
                currentHits = 0;
                StartCoroutine(rotateShieldBack(duration));
            }
            else
            {
                AudioManager.PlayAudio(m_Audio, sfx_charge, false);

                if (isRotating) // If rotating, add more to the target
                {
                    if (currentHits < hitsNeededToTrigger)
                    {
                        // Mid-swing, both the timer and the target time grow by rotationSpeed, so
                        // the swing keeps its start and runs on toward the new target. With
                        // rotationSpeed 0.5 and 0.3 s elapsed, the timer becomes 0.8 of 1.0, and
                        // the last 0.2 s carries the shield to the new rotation.
                        curTimer += rotationSpeed;
                        timeDest += rotationSpeed;
                    }
                    destinationRotation = Quaternion.Lerp(shieldAnimationLowPoint.rotation, shieldAnimationHighPoint.rotation, (float)currentHits / (hitsNeededToTrigger - 1));
                }
                else
                {
                    // A fresh swing begins from wherever the shield currently sits.
                    curTimer = rotationSpeed;
                    tempStartRotation = shieldTransform.rotation;
                    destinationRotation = Quaternion.Lerp(shieldAnimationLowPoint.rotation, shieldAnimationHighPoint.rotation, (float)currentHits / (hitsNeededToTrigger - 1));
                    StartCoroutine(rotateShield());
                }
            }
        }

        // Shows the ready effect when one more hit would trigger: with 3 needed, it plays after
        // the second hit and stops once the triggering hit resets the count to zero.
        if (currentHits + 1 >= hitsNeededToTrigger)
        {
            fx_ready.Play();
        }
        else
        {
            fx_ready.Stop();
        }
    }

    #region IELEMENTAL

    public ElementType GetElement()
    {
        return elementType;
    }

    public void SetElement(ElementType element)
    {
        elementType = element;
    }

    #endregion


    void OnDrawGizmos()
    {
        // Editor-only preview of the pulse radius, drawn only while not playing.
        if (debugShowGizmos && !Application.isPlaying)
        {
            // Draw a red translucent sphere
            Gizmos.color = new Color(1, 0, 0, .25F);
            Gizmos.DrawSphere(transform.position, radius);

            // Draw a red wire sphere outline
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
