/*
 * Draws and maintains a damaging chain between two anchor objects. Each frame Update does four
 * things: it centres and aims this object between the anchors, derives one particle speed from
 * half the chain length and writes it into both trails, rebuilds and scrolls the line renderer,
 * and stretches the box collider to the chain length. If either anchor is missing or inactive, the
 * object deactivates itself, so Initialize must supply both anchors before the first frame.
 * OnTriggerEnter applies shock, regular damage and optional HP-proportional damage to objects on
 * the damagable layers. A separate coroutine flickers the line until StopAttenuationEffect clears
 * its flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class PinballBallChain : MonoBehaviour, IHasOwner<Character>
{
    /// <summary>
    /// Snapshot of a particle system's speed and emission settings. The modules and curves are
    /// structs, so edits take effect only when they are assigned back through their module.
    /// </summary>
    public struct Emission
    {
        public ParticleSystem.MinMaxCurve mainStartSpeed;
        public ParticleSystem.MainModule mainModule;
        public ParticleSystem.EmissionModule emissionModule;
        public ParticleSystem.MinMaxCurve emissionRate;
        public Emission(ParticleSystem particle)
        {
            mainStartSpeed = particle.main.startSpeed;
            mainModule = particle.main;
            emissionModule = particle.emission;
            emissionRate = emissionModule.rateOverTime;
        }
    }



    public ParticleSystem particle_chain_trail_1;
    public ParticleSystem particle_chain_trail_2;
    public float castDamageInterval = 2f;
    public float emissionRateToSpeed = 0.6f;
    /// <summary>
    /// Fraction of the target's current HP dealt as extra damage when dealHpBasedDamage is set;
    /// OnTriggerEnter applies boss scaling and the hpDamage_maxValue cap after it.
    /// </summary>
    public float hpDamage_mul = 0.04f;
    public int hpDamage_maxValue = 1000;
    public float hpDamage_mul_bossMul = 0.1f;
    /// <summary>
    /// Scales both the regular and the HP-based damage when moreDamageToShockImmune is set and the
    /// target does not carry shock right after the hit.
    /// </summary>
    public float damageMulToShockImmuneTarget = 5f;
    public BattleEffect.BasicParam shockEffectParam;
    public LayerMask damagableLayer;
    public DamageCalculator.Param damageParam;

    [Header("Hp Based Damage")]
    public bool dealHpBasedDamage;
    /// <summary>
    /// Reused for every HP-based hit; only damage and source are rewritten each time.
    /// </summary>
    CalculatedDamageData hpDamage_damageData;
    [Header("Against Shock Immune Target")]
    public bool moreDamageToShockImmune;

    [Header("Line Renderer")]
    public float lineOffsetSpeed = 10f;
    LineRenderer line;
    Vector3[] line_points;
    int line_points_num = 20;
    Vector2 lineTiling = Vector2.one;
    /// <summary>
    /// Grows by lineOffsetSpeed per second and is never reset, which scrolls the texture along the
    /// chain.
    /// </summary>
    Vector2 lineOffset;

    [Header("Atten")]
    public float atten_time_start = 0.04f;
    public float atten_time_end = 0.02f;
    public float atten_time_random_multiplier = 0.2f;
    public float atten_interval_start = 0.04f;
    public float atten_interval_end = 0.02f;
    /// <summary>
    /// The coroutine loops while this is true, and OnEnable uses it to start flicker that was
    /// requested while the component was disabled.
    /// </summary>
    bool atten_Triggered;
    Coroutine attenCoroutine;

    BoxCollider m_Collider;
    Vector3 m_Collider_Size;

    /// <summary>
    /// Seconds over which the flicker timing moves from its start values to its end values; each
    /// accepted PlayAttenuationEffect call overwrites it.
    /// </summary>
    float atten_Duration = 3f;
    Character owner;

    GameObject anchor_1;
    GameObject anchor_2;
    Vector3 posDiff;
    CalculatedDamageData damagedData;

    Emission emission1;
    Emission emission2;

    void Awake()
    {
        // The cached module structs keep writing to their particle systems, so
        // AdjustEmissionRateDueToSpeed can update the trails through these copies every frame.
        emission1 = new Emission(particle_chain_trail_1);
        emission2 = new Emission(particle_chain_trail_2);

        m_Collider = this.GetComponent<BoxCollider>();
        m_Collider_Size = m_Collider.size;

        line = this.GetComponent<LineRenderer>();
        line_points = new Vector3[line_points_num];
    }

    void OnEnable()
    {
        if (atten_Triggered && attenCoroutine == null)
            attenCoroutine = StartCoroutine(PlayAttenuationEffectCoroutine());
    }

    void OnDisable()
    {
        StopAttenuationEffect();
    }

    void Update()
    {
        // In the else branch the chain hides itself as soon as either anchor is gone, and that
        // also triggers OnDisable.
        if (anchor_1 != null && anchor_1.gameObject.activeSelf && anchor_2 != null && anchor_2.gameObject.activeSelf)
        {
            // The midpoint and LookRotation point the object's forward axis from anchor_1 to
            // anchor_2, which is why the collider's z size is set to the chain length below.
            this.transform.position = (anchor_1.transform.position + anchor_2.transform.position) / 2;
            posDiff = (anchor_2.transform.position - anchor_1.transform.position);
            var len = posDiff.magnitude;
            this.transform.rotation = Quaternion.LookRotation(posDiff);

            // Half the length and trail 1's lifetime give the speed for both trails. For example,
            // anchors 8 apart with a lifetime of 0.5 give 4 / 0.5 = 8, so each trail's maximum
            // emission rate becomes 0.6 × 8 = 4.8.
            var speed = CalculateParticleSpeed(len / 2, particle_chain_trail_1);
            AdjustEmissionRateDueToSpeed(emission1, speed);
            AdjustEmissionRateDueToSpeed(emission2, speed);

            for (int i = 0; i < line_points.Length; i++)
            {
                // Point i sits i/20 of the way along the span, so points 0 to 18 reach 90% of it.
                line_points[i] = anchor_1.transform.position + i * (anchor_2.transform.position - anchor_1.transform.position) / line_points_num;
            }
            // The last point is pinned exactly to anchor_2 so the line always reaches the second
            // anchor.
            line_points[line_points.Length - 1] = anchor_2.transform.position;
            line.SetPositions(line_points);
            lineOffset.x += lineOffsetSpeed * Time.deltaTime;

            // Chains longer than 10 units repeat the texture twice instead of once.
            if (len > 10)
                lineTiling.Set(2, 1);
            else
                lineTiling.Set(1, 1);
            line.material.mainTextureScale = lineTiling;
            line.material.mainTextureOffset = lineOffset;

            if (m_Collider != null)
            {
                m_Collider_Size.z = len;
                m_Collider.size = m_Collider_Size;
            }
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ignored while a flicker is already triggered, so the first duration holds until
    /// StopAttenuationEffect clears the flag.
    /// </summary>
    public void PlayAttenuationEffect(float duration = 3f)
    {
        if (!atten_Triggered)
        {
            atten_Triggered = true;
            atten_Duration = duration;
            if (enabled)
                attenCoroutine = StartCoroutine(PlayAttenuationEffectCoroutine());
        }
    }
    public void StopAttenuationEffect()
    {
        atten_Triggered = false;
        line.enabled = true;
    }
    /// <summary>
    /// Each cycle waits a visible gap, hides the line for a short randomised time, then shows it
    /// again.
    /// </summary>
    IEnumerator PlayAttenuationEffectCoroutine()
    {
        float attenTime = atten_time_start;
        float interval = atten_interval_end;
        float startTime = Time.time;
        float progress = 0;
        while (atten_Triggered)
        {
            // Progress rises from 0 to 1 over atten_Duration seconds and then stays at 1, so the
            // flicker keeps its end timing until it is stopped.
            progress = (Time.time - startTime) / atten_Duration;
            progress = Mathf.Clamp01(progress);
            // With the defaults, the visible gap grows from 0.02 to 0.04 seconds while the hidden
            // time shrinks from 0.04 to 0.02, scaled by a random factor between 0.8 and 1.2. At
            // progress 0.5 the gap is 0.03 and the hidden time is 0.024 to 0.036.
            interval = Mathf.Lerp(atten_interval_end, atten_interval_start, progress);
            attenTime = Mathf.Lerp(atten_time_start, atten_time_end, progress) * UnityEngine.Random.Range(1 - atten_time_random_multiplier, 1 + atten_time_random_multiplier);
            yield return new WaitForSeconds(interval);
            line.enabled = false;
            yield return new WaitForSeconds(attenTime);
            line.enabled = true;
        }
        line.enabled = true;
    }

    void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, damagableLayer.value))
        {
            IEffectable target = other.GetComponent<IEffectable>();
            bool hasShockEffect = false;
            if (target != null)
            {
                // A pooled shock effect is requested for every damagable hit that has an
                // IEffectable and is delivered through ExecuteEvents.
                var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, shockEffectParam, owner);
                if (effect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => { x.Add(effect, false); });
                }
                // Checked after the add, so hasShockEffect stays false both for targets still
                // lacking shock and for targets with no IEffectable.
                if (target.ContainsEffect(BattleEffectName.shock))
                {
                    hasShockEffect = true;
                }
            }

            Character target_character = null;
            // target_character stays null when the collider has no reference component, and it is
            // passed to the calculator that way.
            var refFromTarget = other.GetComponent<IAttributeContainerReference<Character>>();
            if (refFromTarget != null)
            {
                target_character = refFromTarget.GetClassInstance();
            }
            float multiplier_1 = 1;
            if (moreDamageToShockImmune && !hasShockEffect)
            {
                multiplier_1 = damageMulToShockImmuneTarget;
            }
            damagedData = DamageCalculator.Calculate(owner, target_character, multiplier_1, gameObject, damageParam);
            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => { x.OnApplyDamage(damagedData, true); });

            if (dealHpBasedDamage)
            {
                var healthable = other.GetComponent<IHealth>();
                var hp = healthable.CurrentHP;
                // For example, 5000 HP × 1 × 0.04 gives 200, and a boss then takes 200 × 0.1 = 20.
                // With a multiplier of 5 and 10000 HP the result is 2000, which the cap below cuts
                // to 1000.
                var hpBasedDamage = Mathf.RoundToInt(hp * multiplier_1 * hpDamage_mul);
                if (refFromTarget is ZombieLogic)
                {
                    if (((ZombieLogic)refFromTarget).isBoss)
                    {
                        hpBasedDamage = Mathf.RoundToInt(hpBasedDamage * hpDamage_mul_bossMul);
                    }
                }
                hpDamage_damageData.damage = Mathf.Min(hpBasedDamage, hpDamage_maxValue);
                hpDamage_damageData.source = gameObject;
                ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => { x.OnApplyDamage(hpDamage_damageData, true); });
            }
        }
    }
    /// <summary>
    /// Must run before the first Update, because null anchors make the chain deactivate itself on
    /// its first frame.
    /// </summary>
    public void Initialize(GameObject _ball_1, GameObject _ball_2, Character owner)
    {
        anchor_1 = _ball_1;
        anchor_2 = _ball_2;
        SetOwner(owner);
    }

    private float CalculateParticleSpeed(float distance, ParticleSystem particle)
    {
        var result = distance / particle.main.startLifetime.constant;
        return result;
    }

    private void AdjustEmissionRateDueToSpeed(Emission emission, float speed)
    {
        emission.mainStartSpeed.constant = speed;
        emission.mainModule.startSpeed = emission.mainStartSpeed;
        emission.emissionRate.constantMax = emissionRateToSpeed * speed;
        emission.emissionModule.rateOverTime = emission.emissionRate;
    }

    #region IHasOwner
    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }
    #endregion
}
