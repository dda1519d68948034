/*
 * Drives a spinning beam weapon attached to a ball. Initialize sizes the two line renderers and
 * the box trigger to the given radius and caches damage for the owner. Update either spins it fast
 * for a timed burst or eases its yaw toward the ball's yaw. OnTriggerEnter gives objects on the
 * damagable layer a shock effect, optional zombie-buff clearing, a retrieve cooldown reduction
 * every few hits and the cached damage. Initialize must run first, since it sets the ball
 * reference, collider and owner that the other methods depend on.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LightningSaber : MonoBehaviour,IHasOwner<Character>
{
    public float fastSpin_speed = 1080f;
    public float fastSpin_time = 1f;
    public BattleEffect.BasicParam shockEffectParam;
    public LayerMask damagableLayer;
    public GameObject fx_hit;
    public DamageCalculator.Param damageParam;
    /// <summary>
    /// Precomputed in SetOwner and reused for every hit, so later changes to damageParam have no
    /// effect until SetOwner runs again.
    /// </summary>
    private CalculatedDamageData damagedData = CalculatedDamageData.One;

    [Header("Clear zombie buff")]
    //clear zombie buff effect 
    public bool canClearZombieBuffs = false;

    [Header("Fast Spin")]
    public bool canFastSpin = false;
    private float fastSpin_timer = 0f;
    private bool fastSpin_activated = false;
    public bool IsFastSpinning { get { return fastSpin_activated; } }

    [Header("Fast Reload")]
    public bool canFastReload = false;
    private int fastReload_count = 0;   //collide with x amount of enemies to reduce ball retrieve time
    public float fastReload_threshold = 4f;

    [Header("Line Renderer")]
    //sabre
    private LineRenderer[] lines;

    private BoxCollider m_Collider;

    private Character owner;

    private Collider[] heap;

    private Transform mainBall;

    // Use this for initialization
    public void Initialize(float radius, Character owner, Transform _mainball, float _damageMultiplier)
    {
        m_Collider = GetComponent<BoxCollider>();
        heap = new Collider[25];
        lines = this.GetComponentsInChildren<LineRenderer>();
        // Set before SetOwner below so the multiplier is included in the damage that SetOwner
        // precomputes.
        damageParam.attackMultiplier = _damageMultiplier;

        for (int i = 0; i < lines.Length; i++)
        {
            if (i == 0) { lines[i].SetPosition(1, Vector3.forward * radius); }
            if (i == 1) { lines[i].SetPosition(1, Vector3.back * radius); }
        }
        this.SetOwner(owner);
        mainBall = _mainball;
        m_Collider.size = new Vector3(.5f, .5f, 2 * radius);
        fastReload_count = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (mainBall != null)
        {
            // The fast spin turns the saber at fastSpin_speed degrees per second (1080 by default,
            // three turns a second) until fastSpin_timer runs out; the flag is cleared on the
            // frame after the timer reaches zero.
            if (fastSpin_activated)
            {
                if (fastSpin_timer > 0)
                {
                    fastSpin_timer -= Time.deltaTime;
                    transform.Rotate(Vector3.up * fastSpin_speed * Time.deltaTime);
                }
                else
                {
                    fastSpin_activated = false;
                }
            }
            else
            {
                // Otherwise it eases toward the ball's yaw only, ignoring pitch and roll; the
                // factor 15 * deltaTime closes about a quarter of the remaining angle each frame
                // at 60 fps.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0, mainBall.transform.rotation.eulerAngles.y, 0), 15f * Time.deltaTime);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, damagableLayer.value))
        {
            if (ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject))
            {
                if (canClearZombieBuffs)
                {
                    // Removes from the target every effect whose sender is a zombie, before the
                    // shock is added.
                    ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) =>
                    {
                        x.KillAll((be) => (be.Sender != null && be.Sender.IsZombie) );
                    });
                }

                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, shockEffectParam, owner);
                if (effect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) =>
                    {
                        x.Add(effect);
                    });
                }
                if (canFastReload)
                {
                    fastReload_count++;
                    // Counted per trigger entry, so an enemy that enters again counts again; with
                    // the default threshold of 4, every fourth qualifying hit passes -1 to the
                    // ball retrieve cooldown and restarts the count.
                    if (fastReload_count >= fastReload_threshold)
                    {
                        fastReload_count = 0;
                        SingleInstance<BattleController>.Instance.AddRetrieveBallCooldown(-1);
                    }
                }
            }
            // The hit effect and damage below apply to any object on the damagable layer, even one
            // that cannot take IEffectable effects; the effect appears at the target's x and z but
            // at the saber's height.
            if (fx_hit != null)
            {
                Vector3 pos = other.transform.position;
                pos.y = this.transform.position.y;
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, pos);
            }
            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) =>
            {
                x.OnApplyDamage(damagedData);
            });
        }
    }

    public void StartFastSpin()
    {
        if (this.canFastSpin)
        {
            // Calling again while already spinning restarts the timer, which extends the spin
            // instead of adding speed.
            fastSpin_timer = fastSpin_time;
            if (!fastSpin_activated)
            {
                fastSpin_activated = true;
            }
        }
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
        // The target passed is null, so the cached damage is the same whichever object is hit.
        damagedData = DamageCalculator.Calculate(owner, null, 1.0f, this.gameObject, damageParam);
    }

    public Character GetOwner()
    {
        return owner;
    }
}
