/*
 * Implements a timed bomb that grows stronger each time a ball hits it. enableBomb starts a
 * countdown coroutine that drives a progress bar, a blinking warning animation and an optional
 * halfway secondary explosion. When the countdown ends, the coroutine calls Explode with a radius
 * and damage derived from the hit count. OnBallHit feeds addHit, which grows the model and range
 * marker and can chill nearby targets and extend the fuse; it can also knock targets into the air
 * and pass the hit on to linked bombs. Disabling the object stops the countdown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MegaBombArtisan : GenericBomb, IBallHit {
    [Header("Bomb stuff")]
    public float bombTimer = 10;
    /// <summary>
    /// Kept as a float so the hit formulas below use float division.
    /// </summary>
    private float hits;
    public int explosionMaxScale = 3; //e.g 3x explosion scale (normal + 2x)
    public float sizeIncreasePerHit;
    public int maxHits = 15;
    public float baseDamage;
    public float damagePerHit;
    public float baseRange;
    public float rangePerHit;
    public Transform bombModelTransform;
    public Transform explosionRangeTransform;
    public LayerMask damagableLayer;

    private Vector3 bombModelInitScale;

    [Header("Extra stuff")]
    public bool chillOnHit;
    public BattleEffectName additionalEffect = BattleEffectName.chill;
    protected float timerMultiplier = 1f;
    public BattleEffect.BasicParam effectParam;
    public List<MegaBombArtisan> linkList;
    public bool linkHits;
    public ParticleSystem fx_chill;
    private Collider[] slowTargetHeap = new Collider[50];

    [Header("Timer VFX")]
    public GameObject timer_prefab;
    public Vector3 timer_posOffset;
    private UIBar timer_instance;

    [Header("Bomb Animation")]
    public float preExplosion_interval_max = 2f;
    public float preExplosion_interval_min = 0.2f;
    private PrepExplosionAnimation prepExplosionAnimation;
    public float knockdownDuration = 2f;
    public float knockupInterval = 0.5f;

    [Header("Knockup")]
    public bool knockupZombies = false;
    public float knockupRangeMultiplier;
    public float knockupStrength;
    public ParticleSystem ps_knockup;
    protected float lastKnockupTime = 0f;
    protected Vector3 knockupInitScale;

    [Header("HalfTime Explosion")]
    public bool createHalftimeExplosion;
    public GameObject explosionPrefab;
    protected bool didCreateHalftimeExplosion = false;

    protected float timer = 0;

    public float CalculatedExplosionDamage
    {
        get
        {
            // Grows faster than linearly through a damped quadratic term; for example, baseDamage
            // 100, damagePerHit 10 and 5 hits give 100 + 50 + 25 * 0.5 = 162.5.
            return baseDamage + damagePerHit * hits + (hits * hits * HitMultiplier);
        }
    }

    public float CalculatedExplosionRange
    {
        get
        {
            return baseRange + rangePerHit * hits;
        }
    }

    public float HitMultiplier
    {
        get
        {
            // Falls from 1 toward 0 as hits rise: 0 hits give 1, 5 hits give 0.5 and 15 hits give
            // 0.25.
            return 1 - hits / (hits + 5);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        prepExplosionAnimation = GetComponentInChildren<PrepExplosionAnimation>(); 
        bombModelInitScale = bombModelTransform.localScale;
        knockupInitScale = ps_knockup.transform.localScale;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Resets per-use state when a pooled bomb is reactivated; the timer multiplier is reset
        // only in enableBomb.
        hits = 0;
        didCreateHalftimeExplosion = false;
        bombModelTransform.localScale = bombModelInitScale;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();
    }

    public void enableBomb()
    {
        hits = 0;
        didCreateHalftimeExplosion = false;
        timerMultiplier = 1;
        // The range marker starts at baseRange, and addHit adds rangePerHit per hit, which keeps
        // it equal to CalculatedExplosionRange.
        explosionRangeTransform.localScale = Vector3.one * baseRange;
        StartCoroutine(explosionTimer());
    }

    IEnumerator explosionTimer()
    {
        BattleController controller = SingleInstance<BattleController>.Instance;
        // The bar is spawned from the pool under the world UI only once and is reused on later
        // activations, where it is only repositioned and reset to zero.
        if (timer_instance == null)
        {
            GameObject newTimer = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(timer_prefab, this.transform.position + timer_posOffset, timer_prefab.transform.rotation, SingleInstance<WorldUILogic>.Instance.transform);
            if (newTimer != null) { timer_instance = newTimer.GetComponent<UIBar>(); }
        }
        if (timer_instance != null) {
            timer_instance.transform.position = this.transform.position + timer_posOffset;
            timer_instance.gameObject.SetActive(true);
            timer_instance.CurrentValue = 0;
            timer_instance.UpdateInstantly();
        }

        timer = bombTimer;

        if (prepExplosionAnimation != null) {
            StartCoroutine(prepExplosionAnimation.PlayAnimation(-1));
        }

        while (timer > 0)
        {
            // While no controller exists or the battle is not in the inStage state, the countdown
            // pauses and nothing else in the loop runs.
            if (controller == null || controller.CurrentBattleState != BattleController.State.inStage)
            {
                yield return null;
            }
            else
            {
                // timerMultiplier speeds up the countdown; addHit raises it by 0.05 per chill hit,
                // so after 4 chill hits one second of real time removes 1.2 seconds.
                timer -= Time.deltaTime * timerMultiplier;
                float progress = Mathf.Clamp01(1 - timer / bombTimer);
                if (timer_instance != null) {
                    timer_instance.SetValue(progress);
                }
                
                // Fires once per activation, on the first frame the remaining time drops below
                // half of bombTimer.
                if (createHalftimeExplosion && !didCreateHalftimeExplosion && timer < bombTimer / 2f) {
                    didCreateHalftimeExplosion = true;
                    CreateSecondaryExplosion();
                }

                if (prepExplosionAnimation != null)
                {
                    float remaining = 1 - progress;
                    // In the last 30 percent of the fuse the blink jumps straight to the minimum
                    // interval; before that it is interpolated, so remaining 0.5 gives Lerp(0.2,
                    // 2, 0.5) = 1.1 seconds with the defaults.
                    if (remaining < 0.3f) { remaining = 0; }
                    float blinkInterval = Mathf.Lerp(preExplosion_interval_min, preExplosion_interval_max, remaining);
                    prepExplosionAnimation.SetInterval(blinkInterval);

                }
                yield return null;
                
            }
        }
        Explode();
    }

    public override void Explode(float delay = 0)
    {
        // Radius and damage are written into the inherited parameters just before the base
        // explosion, so they reflect the hit count at that moment.
        explosionData.radius = CalculatedExplosionRange;
        damageParam.damageRange = new Vector2(CalculatedExplosionDamage, CalculatedExplosionDamage);
        // The visual scale is capped at explosionMaxScale; for example, baseRange 2 and
        // rangePerHit 0.5 give 4 / 2 = 2 after 4 hits, while 10 hits give 3.5, which is capped to
        // 3.
        explosionScaleMultplier = Mathf.Min((float)CalculatedExplosionRange/baseRange, (float)explosionMaxScale);

        if (timer_instance != null && timer_instance.gameObject != null) {
            timer_instance.gameObject.SetActive(false);
        }
        base.Explode(delay);
    }

    public void addHit()
    {
        // Hits beyond maxHits are ignored entirely, including the chill and the fuse extension
        // below.
        if (hits >= maxHits)
        {
            return;
        }
        hits++;
        // Model growth shrinks with each hit because HitMultiplier is read after the increment;
        // the first hit adds sizeIncreasePerHit * 5/6.
        bombModelTransform.localScale += Vector3.one * sizeIncreasePerHit * HitMultiplier;
        explosionRangeTransform.localScale = explosionRangeTransform.localScale + Vector3.one * rangePerHit;

        if (chillOnHit)
        {
            fx_chill.Play();
            // Uses the range including this hit; at most 50 colliders are gathered because of the
            // heap size.
            int hitCount = Physics.OverlapSphereNonAlloc(this.transform.position, CalculatedExplosionRange, slowTargetHeap, effectableLayer.value);
            for (int i = 0; i < hitCount; i++)
            {
                Collider other = slowTargetHeap[i];
                if (other != null && additionalEffect != BattleEffectName.none)
                {
                    GameObject target = other.gameObject;
                    if (ExecuteEvents.CanHandleEvent<IEffectable>(target))
                    {
                        BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, owner);

                        if (effect != null)
                        {
                            effect.param = effectParam;
                            ExecuteEvents.Execute<IEffectable>(target, null, (x, y) =>
                            {
                                x.Add(effect);
                            });
                        }
                    }
                }
            }
            // Each chill hit gives one second back to the fuse while less than 10 seconds remain,
            // and also speeds up the countdown.
            if (timer < 10)
            {
                timer += 1;
                timerMultiplier += 0.05f;
            }
        }
    }

    public void ActivateKnockupZombies()
    {
        // Rate-limited: a knockup sooner than knockupInterval seconds after the previous one does
        // nothing.
        if (Time.time - lastKnockupTime >= knockupInterval)
        {
            // The radius scales with the current explosion range, and the particle effect is
            // scaled from its starting size by the same multiplier.
            Collider[] targets = Physics.OverlapSphere(this.transform.position, this.CalculatedExplosionRange * knockupRangeMultiplier, damagableLayer.value);
            ps_knockup.transform.localScale = knockupInitScale * knockupRangeMultiplier;
            ps_knockup.Play();
            lastKnockupTime = Time.time;
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i] != null)
                {
                    Rigidbody rb = targets[i].attachedRigidbody;
                    if (rb != null)
                    {
                        // The target enters the blown-into-air state for knockdownDuration before
                        // the upward impulse is added.
                        ExecuteEvents.Execute<IFaintable>(rb.gameObject, null, (x, y) =>
                        {
                            x.BlowIntoAir(knockdownDuration, true);
                        });
                        rb.AddForce(Vector3.up * knockupStrength, ForceMode.Impulse);
                    }
                }
            }
        }
    }

    public void CreateSecondaryExplosion()
    {
        GameObject poolObj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionPrefab, this.transform.position, Quaternion.identity);
        GenericBomb newBomb = poolObj.GetComponent<GenericBomb>();

        newBomb.effectableLayer = this.effectableLayer;
        // Copies this bomb's effect, physics and damage settings onto the pooled bomb, then
        // overrides radius and damage with the hit-scaled values, so the secondary blast matches
        // what Explode would use at this moment.
        newBomb.explosionData = this.explosionData;
        newBomb.explosionData.radius = this.CalculatedExplosionRange;
        newBomb.explosionPhysicData = this.explosionPhysicData;
        newBomb.elementalEffect = this.elementalEffect;
        newBomb.elementalEffectParam = this.elementalEffectParam;
        newBomb.SetOwner(this.owner);
        newBomb.damageParam = this.damageParam;
        newBomb.damageParam.baseDamage = this.CalculatedExplosionDamage;
        newBomb.damageParam.damageRange = new Vector2(this.CalculatedExplosionDamage, this.CalculatedExplosionDamage);
        newBomb.Explode();
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        addHit();
        if (knockupZombies) {
            ActivateKnockupZombies();
        }

        // Linked bombs receive only addHit, so they grow and chill but neither knock up targets
        // nor pass the hit on further.
        if (linkHits) {
            for (int i = 0; i < linkList.Count; i++) {
                if (linkList[i] != this) {
                    linkList[i].addHit();
                }
            }
        }
    }

}
