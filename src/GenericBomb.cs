/*
 * Runs a bomb that explodes either at once or after a blinking countdown, and hurts and pushes the
 * colliders inside its radius. Explode with a positive delay starts a coroutine that flashes the
 * renderer and speeds up the animator, then calls Explode(0). The immediate path deactivates the
 * bomb, shakes the camera, raises OnGenericBombExplode and spawns the effect. It then fills the
 * shared heap array with nearby colliders, applies damage, hit recovery, physics and battle
 * effects to each one, and returns the object to the pool or destroys it. Incoming damage or ball
 * contact can set it off while it is active, and OnDisable resets its state for reuse.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class GenericBomb : MonoBehaviour, IBomb, IElemental, IActive, IHasOwner<Character>, IOnAppyDamage
{
    /// <summary>
    /// Multiplies the effect prefab's own local scale when the explosion effect is spawned, so 1
    /// keeps the prefab's size.
    /// </summary>
    public float explosionScaleMultplier = 1;
    /// <summary>
    /// When true, both the explosion effect and the bomb itself go through the battle controller's
    /// pool instead of Instantiate and Destroy.
    /// </summary>
    public bool useObjectPool = true;
    public bool canClearGroundFace = true;

    public GameObject explosionFxPrefab;
    public Vector3 explosionPositionOffset;
    public ElementType element;

    /// <summary>
    /// Lets OnApplyDamage start a 0.2 s delayed explosion, but only while the bomb is active.
    /// </summary>
    public bool canBeTriggerToExplosion;
    /// <summary>
    /// Lets ball contact explode the bomb at once, but only once triggeredByBallDelay seconds have
    /// passed since the last SetActive(true).
    /// </summary>
    public bool canBeTriggerByBall;
    public bool explodeOnEnabled;
    public bool drawGizmos;
    /// <summary>
    /// Passed to the overlap sphere, so only colliders on these layers can become targets.
    /// </summary>
    public LayerMask effectableLayer;

    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicData;


    [Header("Append Element")]
    public BattleEffectName elementalEffect;
    public BattleEffect.BasicParam elementalEffectParam;

    [Header("Clear Battle Effect")]
    public bool doClearBattleEffect;
    public BattleEffectName[] clearBattleEffects;

    /// <summary>
    /// Invoked once at the start of the immediate explosion, before targets are gathered, and
    /// cleared in OnDisable so subscribers do not carry over to a pooled reuse.
    /// </summary>
    public System.Action<GenericBomb> OnGenericBombExplode;

    [Header("Clean Ooze")]
    public CleanOozeLevel cleanOozeLevel = CleanOozeLevel.normal;

    [Header("Camera Shake")]
    public bool hasCameraShake = true;
    public float cameraShakeDuration = 0.3f;
    public float cameraShakeScale = 0.5f;

    public DamageCalculator.Param damageParam;

    /// <summary>
    /// Built in Awake, then overwritten for each target during the explosion; the damage event
    /// lambda reads this field, not a local.
    /// </summary>
    protected CalculatedDamageData damageData;

    protected Character owner;

    protected Animator anim;
    /// <summary>
    /// Starting blink colour. Each flash flips green and blue between 0.8 and 0.2 (|1 - 0.8| = 0.2,
    /// |1 - 0.2| = 0.8), while red stays 0.8.
    /// </summary>
    protected float rValue = 0.8f;
    protected float gValue = 0.8f;
    protected float bValue = 0.8f;
    protected Color blinkColor;

    protected bool isActive;

    /// <summary>
    /// Scaled by the global battle multiplier; for example, a radius of 3 with a multiplier of 1.5
    /// gives 4.5. It is used both for the target search and for the explosion force radius.
    /// </summary>
    protected float ExplosionRadius
    {
        get
        {
            return explosionData.radius * SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier;
        }
    }

    // Temp Array
    protected Collider[] heap;
    /// <summary>
    /// heap holds at most 50 colliders from OverlapSphereNonAlloc, and validExplodedTargetNum
    /// counts how many entries the last search filled. Colliders beyond 50 are not returned.
    /// </summary>
    protected int validExplodedTargetNum;

    /// <summary>
    /// Updated by SetActive(true), so OnTriggerEnter ignores balls for triggeredByBallDelay seconds
    /// after each activation.
    /// </summary>
    private float lastActiveTime = -99;
    private float triggeredByBallDelay = 0.5f;

    protected Coroutine mainCoroutine;

    protected Renderer m_Renderer;
    /// <summary>
    /// A separate Material built in Awake from the renderer's shared material; every SetActive call
    /// assigns it to the renderer.
    /// </summary>
    protected Material sharedMaterialCopy;

    protected WaitForSeconds waitForExplosion;

    private Color gizmosColor = new Color(1f, 1f, 1f, 0.5f);

    protected Rigidbody m_Rigidbody;

    /// <summary>
    /// Captured in Awake and restored on every OnEnable, so a pooled bomb comes back at its
    /// original scale.
    /// </summary>
    private Vector3 initScale;
    protected virtual void Awake()
    {
        m_Renderer = GetComponentInChildren<Renderer>();
        m_Rigidbody = GetComponent<Rigidbody>();
        anim = GetComponentInChildren<Animator>();

        if (m_Renderer != null)
        {
            sharedMaterialCopy = new Material(m_Renderer.sharedMaterial);
        }

        // Allocated once and reused by every explosion, so target searches do not allocate.
        heap = new Collider[50];

        damageData = new CalculatedDamageData(1, Relation.none, false, gameObject);

        waitForExplosion = new WaitForSeconds(0.1f);

        initScale = transform.localScale;
    }

    protected virtual void OnEnable()
    {
        transform.localScale = initScale;
    }

    /// <summary>
    /// Stops a pending countdown so a pooled bomb cannot explode later. It also undoes the blink
    /// speed-up, clears velocity, re-enables the collider, drops subscribers and marks the bomb
    /// inactive.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (mainCoroutine != null)
        {
            StopCoroutine(mainCoroutine);
        }

        if (anim != null)
        {
            anim.speed = 1;
        }

        if (m_Rigidbody != null)
        {
            m_Rigidbody.velocity = Vector3.zero;
        }

        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            col.enabled = true;
        }

        OnGenericBombExplode = null;

        SetActive(false);
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }

    /// <summary>
    /// Called with true, it also records the activation time for the ball delay and restarts the
    /// Idle animation. Called with false, it only clears the flag and reassigns the material.
    /// </summary>
    public void SetActive(bool active)
    {
        isActive = active;

        if (m_Renderer != null)
        {
            m_Renderer.material = sharedMaterialCopy;
        }

        if (active)
        {
            lastActiveTime = Time.time;

            if (anim != null)
            {
                anim.Play("Idle");
            }
        }
    }

    public bool IsActivated
    {
        get
        {
            return isActive;
        }
    }

    /// <summary>
    /// Reuses the current explosionData.
    /// </summary>
    public virtual void Explode(float delay = 0)
    {
        Explode(explosionData, delay);
    }

    /// <summary>
    /// The given data replaces explosionData for this and any later explosion. A positive delay
    /// stops any running countdown and starts a new one, so repeated calls restart the timing
    /// instead of stacking. A zero or negative delay explodes now.
    /// </summary>
    public virtual void Explode(ExplosionParameter data, float delay = 0)
    {
        explosionData = data;

        if (delay > 0)
        {
            blinkColor = new Color(rValue, gValue, bValue, 1);
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }

            mainCoroutine = StartCoroutine(DelayedExplodeCorouine(delay));
        }
        else
        {
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }

            // Clearing the active flag first stops OnApplyDamage and OnTriggerEnter from starting
            // another explosion of this bomb.
            SetActive(false);

            if (hasCameraShake)
            {
                SingleInstance<PinballUtility>.Instance.CameraShake(cameraShakeDuration, cameraShakeScale, 30);
            }

            if(OnGenericBombExplode != null) {
                OnGenericBombExplode(this);
            }

            if (explosionFxPrefab != null)
            {
                GameObject fx = null;

                Vector3 spawnPosition = transform.position + explosionPositionOffset;

                if (useObjectPool)
                {
                    fx = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionFxPrefab, spawnPosition, explosionFxPrefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
                }
                else
                {
                    fx = Instantiate(explosionFxPrefab, spawnPosition, explosionFxPrefab.transform.rotation);
                }

                if (fx != null)
                {
                    fx.transform.localScale = explosionFxPrefab.transform.localScale * explosionScaleMultplier;
                }
            }

            // Stored in a field because the overridable ExecuteExplosionToAllTargets reads the
            // count from there.
            validExplodedTargetNum = CheckAviableTargetsInArea();

            ExecuteExplosionToAllTargets();

            // Disposal comes last, after every target has been processed.
            if (useObjectPool)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
    /// <summary>
    /// The incoming damage data is ignored. The hit only starts a 0.2 s countdown, which lets
    /// another explosion chain into this bomb. isActive stays true during a countdown, so each
    /// further hit restarts it.
    /// </summary>
    public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        if (isActive)
        {
            if (canBeTriggerToExplosion)
            {
                Explode(explosionData, 0.2f);
            }
        }
    }

    public ElementType GetElement()
    {
        return element;
    }

    public void SetElement(ElementType _element)
    {
        element = _element;
    }
    /// <summary>
    /// With a delay of 1 s or more, it waits delay - 1 and then runs 10 flashes of 0.1 s; for
    /// example, 3 gives 2 s plus about 1 s. A shorter delay waits the full delay and then flashes
    /// ceil(delay / 0.1) times; for example, 0.5 gives 5 flashes, about 1 s in all.
    /// </summary>
    private IEnumerator DelayedExplodeCorouine(float delay)
    {
        int flashAmount = 10;
        float initDelayTime = delay;

        if (delay >= 1f)
        {
            yield return new WaitForSeconds(delay - 1f);
        }
        else
        {
            yield return new WaitForSeconds(delay);

            flashAmount = Mathf.CeilToInt(delay / 0.1f);
        }

        if (anim != null)
        {
            anim.SetTrigger("trigExplosion");
        }

        for (int i = 0; i < flashAmount; i++)
        {
            GetComponentInChildren<Renderer>().materials[0].color = blinkColor;

            blinkColor.g = Mathf.Abs(1f - blinkColor.g);
            blinkColor.b = Mathf.Abs(1f - blinkColor.b);

            if (anim != null)
            {
                // Ramps the animator speed linearly from 1 toward 3 across the flashes; with 10
                // flashes the last step runs at 2.8.
                anim.speed = Mathf.Lerp(1f, 3f, (float)i / flashAmount);
            }

            yield return waitForExplosion;
        }

        Explode(0);
    }

    /// <summary>
    /// Returns the number of colliders written into heap, or 0 if Awake has not yet allocated it.
    /// </summary>
    public virtual int CheckAviableTargetsInArea()
    {
        if (heap == null)
        {
            return 0;
        }

        int result = Physics.OverlapSphereNonAlloc(transform.position, ExplosionRadius, heap, effectableLayer);

        return result;
    }

    /// <summary>
    /// For each collider it skips the bomb itself. Ground surfaces only receive the cleaning call.
    /// Neutral, human and player tags are skipped. Every other target gets damage, hit recovery,
    /// physical impact and then any battle effects.
    /// </summary>
    public virtual void ExecuteExplosionToAllTargets()
    {
        for (int i = 0; i < validExplodedTargetNum; i++)
        {
            Collider col = heap[i];

            if (col == null)
            {
                continue;
            }

            GameObject target = col.gameObject;

            if (target == this.gameObject)
            {
                continue;
            }

            // The choice uses the flag in explosionData, and a ground surface receives nothing
            // beyond the cleaning call.
            if (explosionData.canClearGroundSurface && CustomMethods.HasLayer(target, GlobalSettings.groundSurfaceLayer))
            {
                ExecuteEvents.Execute<IGroundSurface>(target, null, (x, y) =>
                {
                    x.OnAffectedByExplosion(gameObject, cleanOozeLevel);
                });

                continue;
            }
            else if (target.CompareTag(GlobalSettings.tag_neutral)
            || target.CompareTag(GlobalSettings.tag_human)
            || target.CompareTag(GlobalSettings.tag_player))
            {
                continue;
            }

            Character enemyCharacter = null;
            // If the target has no character reference, the damage is calculated with a null
            // enemy.
            IAttributeContainerReference<Character> haveChar = target.GetComponent<IAttributeContainerReference<Character>>();

            if (haveChar != null)
            {
                enemyCharacter = haveChar.GetClassInstance();
            }

            damageData = DamageCalculator.Calculate(owner, enemyCharacter, 1, gameObject, damageParam);

            // Another bomb hit here goes through its own OnApplyDamage, which can start a chained
            // countdown.
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
            {
                x.OnApplyDamage(damageData);
            });

            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) =>
            {
                x.EnterHitRecovery(1f, HitDegree.mid, HitAnimWay.normal);
            });

            ExecutePhysicImpactToEffectedObject(target);

            // Skips the effect step when there is nothing to add and nothing to clear.
            if (elementalEffect == BattleEffectName.none && !doClearBattleEffect)
            {
                continue;
            }

            if (ExecuteEvents.CanHandleEvent<IEffectable>(target))
            {
                IEffectable effectable = target.GetComponent<IEffectable>();

                if (elementalEffect != BattleEffectName.none)
                {
                    // The pool may return null, in which case nothing is added.
                    BattleEffect be = Singleton<BattleEffectPool>.Instance.Get(elementalEffect, elementalEffectParam, owner);

                    if (be != null)
                    {
                        effectable.Add(be, false);
                    }
                }

                if (doClearBattleEffect && clearBattleEffects != null)
                {
                    // Each listed effect that the target currently has is ended by calling Die.
                    for (int k = 0; k < clearBattleEffects.Length; k++)
                    {
                        BattleEffectName beName = clearBattleEffects[k];
                        BattleEffect exitBattleEffect = effectable.GetEffect(beName);
                        if (exitBattleEffect != null)
                        {
                            exitBattleEffect.Die();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// With applyPhsics set, only active targets whose IFaintable allows physical effects are blown
    /// into the air and given explosion force. Without it, targets with a Rigidbody get a
    /// horizontal push and every IFaintable falls down. Both branches require disableTarget and a
    /// positive disableTime.
    /// </summary>
    private void ExecutePhysicImpactToEffectedObject(GameObject target)
    {
        if (explosionPhysicData.applyPhsics)
        {
            if (explosionData.disableTarget && explosionData.disableTime > 0)
            {
                if (!ExecuteEvents.CanHandleEvent<IActive>(target))
                {
                    return;
                }

                if (!target.GetComponent<IActive>().IsActivated)
                {
                    return;
                }

                IFaintable ft = target.GetComponent<IFaintable>();

                if (ft != null && ft.CanAffectPhysicalEffect)
                {
                    ft.BlowIntoAir(explosionData.disableTime, true, OnFallOnGround);

                    Vector3 ftVelocity = target.GetComponent<Rigidbody>().velocity;

                    // Force is added only if the target is not already moving upward.
                    if (ftVelocity.y <= 0f)
                    {
                        target.GetComponent<Rigidbody>().AddExplosionForce(explosionPhysicData.explosionForce, transform.position, ExplosionRadius * explosionPhysicData.explosionImpactRadiusMulitplier, explosionPhysicData.explosionUpModifier, ForceMode.Acceleration);
                    }
                }
            }
        }
        else
        {
            if (explosionData.disableTarget && explosionData.disableTime > 0)
            {
                Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();

                if (targetRigidbody != null)
                {
                    Vector3 forceDirection = target.transform.position - transform.position;
                    // Offsets shorter than 1 are raised to unit length, while longer ones stay as
                    // they are, so farther targets are pushed harder. For example, an offset of
                    // (3,0,4) gives a magnitude of 5 × explosionPushForce × 1000. A zero offset
                    // stays zero.
                    if (forceDirection.sqrMagnitude < 1)
                    {
                        forceDirection = forceDirection.normalized;
                    }

                    forceDirection.y = 0;
                    if (targetRigidbody.velocity.y <= 0f)
                    {
                        targetRigidbody.AddForce(forceDirection * explosionPhysicData.explosionPushForce * 1000, ForceMode.Force);
                    }
                }

                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) =>
                {
                    x.FallDown(explosionData.disableTime, false, true);
                });
            }
        }
    }

    /// <summary>
    /// Clears the landing callback so it fires only once, then triggers disappearance if the landed
    /// object is dead. It reads the CharacterPhysics from go rather than using the parameter.
    /// </summary>
    private void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
    {
        CharacterPhysics physics = go.GetComponent<CharacterPhysics>();

        if (physics != null)
        {
            physics.delegateOnFallOnGround = null;

            IHealth gH = go.GetComponent<IHealth>();

            if (gH.IsDead)
            {
                ExecuteEvents.Execute<IDeath>(go, null, (x, y) =>
                {
                    x.OnDisappear();
                });
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // All four conditions must hold: ball triggering enabled, the post-activation delay
        // elapsed, a collider on the ball layer, and the bomb active.
        if (canBeTriggerByBall && Time.time - lastActiveTime > triggeredByBallDelay && CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer) && isActive)
        {
            Explode(0);
        }
    }
}
