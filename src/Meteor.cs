/*
 * Implements a fire projectile that explodes on demand and may bounce. Explode spawns the
 * explosion effect, shakes the camera every few blasts and gathers the targets in range. Each
 * target is routed to ooze cleaning, or to damage with optional knockback plus a burn effect, and
 * OnMeteorExploded is then raised. If bounces remain, Bounce moves the meteor along a curve and
 * calls Explode again on landing; otherwise the meteor stops its particles and returns itself to
 * the pool after a second. Damage drops with each bounce.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Meteor : MonoBehaviour, IBomb,IElemental,IHasOwner<Character> {

    public bool useObjectPool = true;
    public GameObject explosion_prefab;
    public LayerMask effectableLayer;
    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicsData;
    public DamageCalculator.Param damageParam;
    public BattleEffect.BasicParam burnEffectParam;
    public ParticleSystem fx_fireball;
    private ParticleSystem[] fxArray;

    [Header("Bounce")]
    public int maxBounceAmount;
    public float bounceDuration = 1f;
    public float bounceDistance = 2;
    public float bounceHeight = 10f;
    public float minBounceHeight = 5f;
    public float bounceDamp = 0.5f;
    private Vector3 bounceDirection;
    private int bounceCount = 0;

    private Character owner;
    private Collider[] effectedObjectHeap;
    private bool isActive = false;
    private CalculatedDamageData damageData;
    [Header("Clean Ooze")]
    public CleanOozeLevel cleanOozeLevel = CleanOozeLevel.normal;

    public float playAudioRate = 0.2f;
    [Header("SFX")]
    public AudioClip sfx_meteor;

    void Awake()
    {
        // Limits each explosion to 20 gathered colliders; further targets in range are not
        // affected.
        effectedObjectHeap = new Collider[20];
        fxArray = GetComponentsInChildren<ParticleSystem>();
    }

    private void OnEnable()
    {
        explosionPhysicsData.applyPhsics = false;
        bounceCount = 0;
    }

    private void OnDisable()
    {
        // Because the bounce limit is zeroed here, a reused meteor does not bounce unless
        // maxBounceAmount is set again after it is enabled.
        this.maxBounceAmount = 0;
        StopAllCoroutines();
        this.SetActive(false);
    }

    public void SetOwner(Character _owner)
    {
        this.owner = _owner;
    }

    public Character GetOwner()
    {
        return this.owner;
    }

    public void SetActive(bool active)
    {
        this.isActive = active;
        if (this.isActive)
        {
            // The meteor sound plays only on activation, not on deactivation.
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, this.sfx_meteor);
        }
    }
    public bool IsActivated
    {
        get
        {
            return this.isActive;
        }
    }

    private float BounceDamageMultiplier {
        get
        {
            // Count 1 gives 0.5, 2 gives 0.25 and 3 gives 1/6, since the divisor grows linearly
            // with the bounce count.
            if (bounceCount == 0)
            {
                return 1;
            }
            return 1f / (2 * Mathf.Max(1, bounceCount));
        }
    }

    private void ExecuteExplosionToAllEffectedObjects(int hitCount)
    {
        for (int i = 0; i < hitCount; i++)
        {
            Collider collider = effectedObjectHeap[i];
            if (collider != null)
            {
                GameObject target = collider.gameObject;
                //Ooze path, uses scramble path system
                if ((1 << collider.gameObject.layer & GlobalSettings.groundSurfaceLayer) > 0)
                {
                    ExecuteEvents.Execute<IGroundSurface>(target, null, (x, y) =>
                    {
                        x.OnAffectedByExplosion(this.gameObject, cleanOozeLevel);
                    });

                }
                //Do dmg
                else
                {

                    //Enemy path
                    if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
                    {
                        // Only enemies with ZombieLogic pass their zombie instance to the damage
                        // calculation and can receive knockback.
                        ZombieLogic zombieLogic = target.GetComponent<ZombieLogic>();
                        if (zombieLogic != null)
                        {
                            damageData = DamageCalculator.Calculate(owner, zombieLogic.ZombieInstance, BounceDamageMultiplier, this.gameObject, damageParam);
                            // Knockback is kept for hits that would be lethal, and is also dropped
                            // when the target has no IFaintable or cannot take physical effects.
                            bool applyPhysic = damageData.damage >= target.GetComponent<IHealth>().CurrentHP;
                            IFaintable faintable = target.GetComponent<IFaintable>();
                            if (faintable == null || !faintable.CanAffectPhysicalEffect)
                            {
                                applyPhysic = false;
                            }
                            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
                            {
                                x.OnApplyDamage(damageData);
                            });
                            ExecutePhysicImpactToEffectedObject(target, faintable, applyPhysic);
                        }
                        //Non-zombie enemy path
                        else
                        {
                            damageData = DamageCalculator.Calculate(owner, null, BounceDamageMultiplier, this.gameObject, damageParam);
                            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
                            {
                                x.OnApplyDamage(damageData);
                            });
                        }



                    }
                    else if(target.CompareTag(GlobalSettings.tag_prop) || target.CompareTag(GlobalSettings.tag_zombie))
                    {
                        // Objects off the enemy layer are damaged only when tagged as prop or
                        // zombie and when their DamagableLogic allows ball damage.
                        damageData = DamageCalculator.Calculate(owner,null, BounceDamageMultiplier, this.gameObject, damageParam);
                        DamagableLogic dg = target.GetComponent<DamagableLogic>();
                        if (dg != null && dg.canBeDamagedByBall)
                        {
                            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
                            {
                                x.OnApplyDamage(damageData);
                            });
                        }
                    }

                    //Effectable status
                    if (ExecuteEvents.CanHandleEvent<IEffectable>(target))
                    {
                        // Reached for every non-ground target that handles IEffectable, whichever
                        // damage branch ran before.
                        BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burnEffectParam, owner);
                        if (effect != null)
                        {
                            ExecuteEvents.Execute<IEffectable>(target, null, (x, y) =>
                            {
                                x.Add(effect);
                            });
                        }
                    }



                }
            }
        }
    }

    private void ExecutePhysicImpactToEffectedObject(GameObject target,IFaintable faintable,bool applyPhysic = false)
    {
        // disable enemy and apply explosion physic
        if (explosionData.disableTarget && explosionData.disableTime > 0)
        {
            if (faintable != null)
            {

                // A lethal hit launches the target and, only if BlowIntoAir reports success,
                // pushes its Rigidbody away from the meteor, using the blast radius times the
                // battle-wide and impact multipliers; a non-lethal hit makes the target fall down
                // instead.
                if (applyPhysic)
                {
                    bool result = faintable.BlowIntoAir(explosionData.disableTime, true);
                    if (result)
                    {
                        target.GetComponent<Rigidbody>().AddExplosionForce(explosionPhysicsData.explosionForce, this.transform.position, explosionData.radius * SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier * explosionPhysicsData.explosionImpactRadiusMulitplier, explosionPhysicsData.explosionUpModifier, ForceMode.Acceleration);
                    }
                }
                else
                {
                    faintable.FallDown(explosionData.disableTime, false, true, FallDownAnimWay.random);
                }


            }
        }
    }

    void OnFallOnGround(GameObject go, CharacterPhysics characterPhysics)
    {
        CharacterPhysics cp = go.GetComponent<CharacterPhysics>();
        if (cp != null)
        {
            // Restores the rigidbody constraints and unhooks this callback so that it runs once
            // per landing; a target that is already dead is then told to disappear.
            cp.ConstraintRigidbody();
            cp.delegateOnFallOnGround = null;

            // if this gameObject is dead than disappear
            IHealth health = go.GetComponent<IHealth>();
            if (health.IsDead)
            {
                ExecuteEvents.Execute<IDeath>(go, null, (x, y) =>
                {
                    x.OnDisappear();
                });
            }
        }
    }


    IEnumerator Bounce()
    {
        if (bounceCount == 0)                       //First bounce, get direction vector
        {
            bounceDirection = Vector3.right;        //Default direction

            // The direction is picked only on the first bounce and kept for later ones; it points
            // horizontally at a random living zombie, or along +X when none is returned.
            GameObject targetZombie = CustomMethods.GetRandomItemFromList(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies); //Random Selection
            if (targetZombie != null) {
                bounceDirection = targetZombie.transform.position - this.transform.position;
                bounceDirection.y = 0;
                bounceDirection.Normalize();
            }
        }
        // Counted before distance and damage are derived, so the first bounce explosion already
        // uses count 1.
        bounceCount++;

        float currentBounceDistance = this.bounceDistance;
        //Calculate bounce distance
        for (int i = 0; i < this.bounceCount; i++)
        {
            // Halves the distance once for each bounce so far; with bounceDistance 2, the first
            // bounce travels 1 and the second 0.5.
            currentBounceDistance /= 2f;
        }

        yield return null;

        // The height decays by bounceDamp per bounce but never drops below minBounceHeight; with
        // the defaults, 10 * 0.5 = 5 already equals the floor.
        float height = Mathf.Max(minBounceHeight,bounceHeight * Mathf.Pow(bounceDamp, bounceCount));

        MoveToAnimation moveToAnim = this.GetComponent<MoveToAnimation>();
        moveToAnim.Reset();
        Vector3 startPos = this.transform.position;
        Vector3 endPos = startPos + bounceDirection * currentBounceDistance;
        // The landing point is forced to y = 0, and landing calls Explode, which may start the
        // next bounce.
        endPos.y = 0;
        moveToAnim.MoveToAlongCurve(endPos, height, Vector3.up, this.bounceDuration, EaseType.easeInOutExpo, null,
            (go) =>
            {
                this.Explode();
            }
        );
    }

    public void Explode(ExplosionParameter data, float delay = 0f)
    {
        if (explosion_prefab != null)
        {
            if (useObjectPool)
            {
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosion_prefab, this.transform.position, explosion_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
            }
            else
            {
                UnityEngine.Object.Instantiate(explosion_prefab, this.transform.position, explosion_prefab.transform.rotation);
            }

            // cameraShakeCount starts at 5, so the first explosion shakes the camera and resets
            // the counter; after that every sixth explosion with a prefab shakes it, and the
            // static counter is shared by all meteors.
            if (cameraShakeCount % 5 == 0 && cameraShakeCount > 0)
            {
                cameraShakeCount = 0;
                SingleInstance<PinballUtility>.Instance.CameraShake(0.5f, 1f, 30, 0  ,false);
            }
            else
            {
                cameraShakeCount++;
            }
            
        }

        if (effectedObjectHeap != null)
        {
            // The search radius is scaled by the same battle-wide multiplier used for the
            // knockback force.
            int hitCount = Physics.OverlapSphereNonAlloc(this.transform.position, data.radius * SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier, effectedObjectHeap, effectableLayer.value);
            this.ExecuteExplosionToAllEffectedObjects(hitCount);

        }
        if (OnMeteorExploded != null)
        {
            OnMeteorExploded(this);
        }

        // For example, maxBounceAmount 2 gives three blasts, at damage multipliers 1, 0.5 and
        // 0.25, before the meteor winds down.
        if (this.maxBounceAmount > 0 && this.bounceCount < this.maxBounceAmount)
        {
            this.StartCoroutine(Bounce());
        }
        else
        {
            foreach (ParticleSystem ps in fxArray)
            {
                if (ps != null)
                {
                    ps.Stop();
                    // The fireball particles are also cleared so they vanish at once, while the
                    // other particles fade out.
                    if (ps == this.fx_fireball) {
                        ps.Clear();
                    }
                }
            }


            this.StartCoroutine(DelayDestroySelf());
        }
        
    }

    IEnumerator DelayDestroySelf()
    {
        yield return new WaitForSeconds(1f);
        try
        {
            // If returning the object to the pool throws, the object is destroyed instead.
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(this.gameObject);
        }
        catch
        {
            Destroy(this.gameObject);
        }
    }


    public static event Action<Meteor> OnMeteorExploded;
    public static int cameraShakeCount = 5;

    #region IBomb Implementation
    public void Explode(float delay = 0)
    {
        // Uses the meteor's own explosionData, which supplies the blast radius.
        this.Explode(explosionData, delay);
    }

    #endregion

    #region IElemental implementation
    public ElementType GetElement()
    {
        return ElementType.Fire;
    }

    public void SetElement(ElementType element)
    {

    }
    #endregion
}
