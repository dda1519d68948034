/*
 * Grows an object from initSize to endSize over expandTime after a short delay, switching off
 * ground surfaces it covers and hitting whatever enters its trigger while it grows. Prepare arms
 * the delay, Update counts it down and calls Burst, and Burst starts the growth that Update then
 * drives frame by frame. OnTriggerEnter acts only while isBursting is set, and OnDisable resets
 * the scale and timers so the object can be used again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class Nova : MonoBehaviour {
    public LayerMask affectableLayer;
    public bool canDealDamage;
    public CalculatedDamageData damageData;

    public float expandDelayTime = 0.2f;
    public float expandTime = 3f;
    public float initSize = 1;
    public float endSize = 20f;
    /// <summary>
    /// Seconds between surface checks during growth; it is not exposed in the inspector.
    /// </summary>
    float checkSurfaceInterval = 0.5f;
    public float checkSurfaceRadius = 10f;
    

    float expandDelayTimer;
    float expandTimer;
    bool isBursting;
    Vector3 initScale;
    Vector3 endScale;
    int surfaceLayer;
    float checkSurfaceTimer;
    /// <summary>
    /// Reused result buffer for the overlap query, so each check sees at most 20 surfaces.
    /// </summary>
    Collider[] surfaceHeap;

    public BattleEffectName effectName = BattleEffectName.chill;
    public BattleEffect.BasicParam effectParam;

    public void Prepare() {
        expandDelayTimer = expandDelayTime;
    }

    public void Burst() {
        expandTimer = expandTime;
        isBursting = true;
    }

    void OnDisable() {
        transform.localScale = this.initScale;
        isBursting = false;
        expandTimer = 0;
        expandDelayTimer = 0;
        // The timer starts at zero on the first run, so the first bursting frame checks at once;
        // after a disable, the first check waits a full interval.
        checkSurfaceTimer = checkSurfaceInterval;
    }

    void Awake() {
        this.initScale = Vector3.one * this.initSize;
        this.endScale = Vector3.one * this.endSize;
        // Bit mask that holds only the named layer; for example, layer 9 gives 512.
        this.surfaceLayer = 1 << LayerMask.NameToLayer("GroundSurface");

        this.surfaceHeap = new Collider[20];
    }

    void Start() {
        Prepare();
    }

    void Update() {
        // Zero is the idle value: neither branch runs, so a burst needs a positive delay from
        // Prepare. The burst fires on the frame after the timer drops below zero.
        if (this.expandDelayTimer > 0) {
            this.expandDelayTimer -= Time.deltaTime;
        }
        else if (this.expandDelayTimer < 0) {
            this.expandDelayTimer = 0;
            Burst();
        }

        if (this.isBursting) {
            if (this.expandTimer > 0) {
                //ChecksSurface and clear it if met.
                if (this.checkSurfaceTimer > 0) {
                    this.checkSurfaceTimer -= Time.deltaTime;
                } else {
                    this.checkSurfaceTimer = checkSurfaceInterval;
                    CheckAndClearSurface();
                }

                // Progress t runs from 0 to 1 as expandTimer falls; with expandTime 3 and 1.5
                // seconds left, t is 0.5 and the size is 1 + 0.5 × 19 = 10.5. The scale is set
                // before the decrement.
                transform.localScale = Vector3.Lerp(initScale, endScale, 1 - this.expandTimer / this.expandTime);
                this.expandTimer -= Time.deltaTime;
            } else if (this.expandTimer < 0) {
                this.expandTimer = 0;
                this.isBursting = false;
            }
        }
    }

    private void CheckAndClearSurface() {
        // The radius follows the current x scale but is capped at checkSurfaceRadius; at size 10.5
        // it is 10.
        int checkCount = Physics.OverlapSphereNonAlloc(transform.position, Mathf.Min(transform.localScale.x, checkSurfaceRadius), this.surfaceHeap, surfaceLayer);
        for (int i = 0; i < checkCount; i++) {
            Collider c = this.surfaceHeap[i];
            ExecuteEvents.Execute<IGroundSurface>(c.gameObject, null, (x, y) => {
                x.SetActive(false);
            });
        }
    }

    void OnTriggerEnter(Collider other) {
        if (isBursting) {
            // Tests the other object's layer bit against the mask; for example, layer 8 gives 256.
            if (((1 << other.gameObject.layer) & affectableLayer.value) > 0) {
                if (canDealDamage) {
                    ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y)=>{
                        x.OnApplyDamage(damageData, true);
                    });
                }

                // The effect is taken from the pool only when the target can receive it, and a
                // null result from the pool skips it.
                if (ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject)) {
                    BattleEffect newEffect = Singleton<BattleEffectPool>.Instance.Get(effectName, effectParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
                    if (newEffect != null) {
                        ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y)=>{
                            x.Add(newEffect);
                        });
                    }
                }
            }
        }
    }
}
