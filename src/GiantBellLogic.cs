/*
 * A giant bell prop that falls straight down. Until its first ground contact, it damages and can
 * knock down whatever enters its trigger. Objects entering within the inner radius are remembered,
 * and they take onBallHitDamage each time a ball hits the bell. On landing it freezes, shakes the
 * camera, plays its effects and sounds, and restarts the lifetime countdown. lifetimeCoroutine
 * then waits out maxLifetime, jitters in place for shakeTime, rises for flyAwayTime and destroys
 * itself. The lifetime field is shared by the coroutine and the landing handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GiantBellLogic : NormalBounceLogic {
    private float lifetime;
    public float maxLifetime;

    public bool knockdownZombies = true;

    public SphereCollider AOETrigger;

    public SphereCollider insideTrigger;

    [Header("Landing")]
    public ParticleSystem LandingFX;

    public AudioClip landingSFX;
    public AudioClip landingSFX2;
    public bool dealLandingDamage = true;
    private bool didLand;

    [Header("Death")]
    public float shakeTime;

    public float shakeIntensity;
    public float flyAwayTime;
    public float flyAwaySpeed;

    [Header("Damage")]
    public float maxHPDamage;

    public float bossMultiplier = 0.1f;

    public CalculatedDamageData onBallHitDamage; // ball only
    public float knockdownDuration;

    private Rigidbody m_Rigidbody;

    private List<GameObject> zombiesInside = new List<GameObject>();

    private void Awake() {
        base.Awake();
        m_Rigidbody = GetComponent<Rigidbody>();
    }

    private void OnEnable() {
        didLand = false;
        zombiesInside.Clear(); // clear list
        // Locking rotation and the X/Z position makes the bell drop vertically until it lands.
        m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
        m_Rigidbody.useGravity = true;

        // Get upgrade values
        maxHPDamage = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_bell, upgradeType.bell_giantbell) / 100f;

        StartCoroutine(lifetimeCoroutine());
    }

    private void OnTriggerEnter(Collider other) {
        // All trigger effects stop after the first ground contact clears this flag, so only
        // objects met during the fall are hit or recorded.
        if (dealLandingDamage) {
            float dist = (other.transform.position - transform.position).magnitude;
            if (knockdownZombies) {
                ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => {
                    x.FallDown(knockdownDuration, true, true, FallDownAnimWay.random);
                });
            }

            if (dealLandingDamage) {
                IHealth health = other.GetComponent<IHealth>();
                float calculatedDamage = 0f;
                if (health != null) {
                    // With maxHPDamage 0.2 and MaxHP 500 this gives 100, or 10 for a boss at the
                    // 0.1 multiplier. The value is truncated to an int when sent.
                    calculatedDamage = maxHPDamage * health.MaxHP;
                    ZombieLogic zom = other.GetComponent<ZombieLogic>();
                    if (zom != null && zom.isBoss) {
                        calculatedDamage *= bossMultiplier;
                    }
                }
                ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => {
                    x.OnApplyDamage(new CalculatedDamageData((int)calculatedDamage, Relation.none, false), true);
                });
            }

            // Compares world distance with the collider's raw radius, which does not include
            // transform scale.
            if (dist <= insideTrigger.radius)
                zombiesInside.Add(other.gameObject);
        }
    }

    private void OnCollisionEnter(Collision col) {
        if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.groundLayer)) {
            dealLandingDamage = false; // stop dealing damage upon bounce

            if (!didLand) {
                m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
                didLand = true;
                // Landing resets the countdown that lifetimeCoroutine is already running, so the
                // bell stays maxLifetime seconds after landing rather than after spawning.
                lifetime = maxLifetime;
                SingleInstance<PinballUtility>.Instance.CameraShake(1f, 2f, 30f);

                LandingFX.transform.position = new Vector3(transform.position.x, 0.01f, transform.position.z);
                LandingFX.Play();

                // Audio

                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, landingSFX);
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, landingSFX2);
            }
        }
    }

    private IEnumerator lifetimeCoroutine() {
        lifetime = maxLifetime;

        while (lifetime > 0) {
            lifetime -= Time.deltaTime;
            yield return null;
        }

        lifetime = shakeTime;
        // Releasing the constraints and turning off gravity lets the shake move the bell by
        // transform and the rise move it by MovePosition.
        m_Rigidbody.constraints = RigidbodyConstraints.None;
        m_Rigidbody.useGravity = false;

        Vector3 landingPosition = transform.position;

        while (lifetime > 0) {
            Vector2 randomUnitCircle = UnityEngine.Random.insideUnitCircle;
            // Jitters only on the horizontal plane, by up to shakeIntensity around the landing
            // spot, then snaps back.
            transform.position = landingPosition + new Vector3(randomUnitCircle.x, 0, randomUnitCircle.y) * shakeIntensity;
            lifetime -= Time.deltaTime;
            yield return null;
        }

        transform.position = landingPosition;

        lifetime = flyAwayTime;

        while (lifetime > 0) {
            m_Rigidbody.MovePosition(transform.position + Vector3.up * flyAwaySpeed * Time.deltaTime);
            lifetime -= Time.deltaTime;
            yield return null;
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Runs the base bounce first, then damages each recorded object. The null check skips any that
    /// were destroyed since they were recorded.
    /// </summary>
    public virtual void OnBallHit(Collider ball, Vector3 position) {
        base.OnBallHit(ball, position);

        for (int i = 0; i < zombiesInside.Count; i++) {
            if (zombiesInside[i] != null) {
                ExecuteEvents.Execute<IOnAppyDamage>(zombiesInside[i], null, (x, y) => {
                    x.OnApplyDamage(onBallHitDamage, true);
                });
            }
        }
    }
}
