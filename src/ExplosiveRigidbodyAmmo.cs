/*
 * Explosive projectile that, when it dies, damages and affects everything on the damagable layers
 * within a sphere, then may scatter extra objects around the blast and returns itself to the
 * battle pool. OnEnable sets a fallback damage value from the owner's attack or from the base
 * damage, and OnDeath uses it for bombs and for targets that are not character references.
 * Contacts with blockable layers, through a collision or a sub-trigger, set off the explosion, and
 * a ball contact makes the ammo drop its item first. Ground contact only sets onGround and snaps
 * the height.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ExplosiveRigidbodyAmmo : RigidbodyAmmo, IElemental 
{
    public ExplosionParameter explosionData;
    public ElementType element;
    /// <summary>
    /// Reused hit buffer for the overlap query, sized to 30 in Awake; colliders beyond that count
    /// in one blast are not reported.
    /// </summary>
    private Collider[] colliderInRange;
    /// <summary>
    /// Fallback damage packet with no relation and this object as source; its damage value is
    /// refreshed on every enable.
    /// </summary>
    private CalculatedDamageData defaultDamageData;

    [Header("Additional Effects")]
    public bool createObjectsOnExplosion = false;
    public LayerMask objectCreationBlockers;
    public GameObject objectPrefab;
    /// <summary>
    /// Half the side of the square around the blast centre where created objects are placed, and
    /// also the length of the blocker raycast.
    /// </summary>
    public float radius;
    public int amount;
    /// <summary>
    /// Passed to DelayedDeath on spawned objects that carry an IceWall component.
    /// </summary>
    public float miscellaneousData;
    public AudioClip impactAudio;

    [Header("Clean Ooze")]
    public CleanOozeLevel cleanOozeLevel = CleanOozeLevel.normal;

    protected override void Awake()
    {
        base.Awake();
        colliderInRange = new Collider[30];
        defaultDamageData = new CalculatedDamageData(0, Relation.none, false, gameObject);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (owner != null)
            defaultDamageData.damage = (int)owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue;
        else
            defaultDamageData.damage = (int)damageParam.baseDamage;
    }
      
    public override void OnDeath(int deadWay = 0, bool random = true)
    { 
        // isActive stops a second explosion when several contacts call OnDeath, and disabling the
        // collider stops further contacts from arriving.
        if (isActive)
        { 
            isActive = false;
            m_Collider.enabled = false;

            SpawnHitFx(transform.position);

            // Blast radius is the configured radius times the battle-wide multiplier, e.g. 4 × 1.5
            // gives 6.
            int collidersNum = Physics.OverlapSphereNonAlloc(transform.position, explosionData.radius * SingleInstance<BattleController>.Instance.additionalExplosionRadiusMultiplier, colliderInRange, (int)damagableLayer);

            for (int i = 0; i < collidersNum; i++)
            {
                Collider col = colliderInRange[i];
                if (explosionData.disableTarget)//disableTarget特殊
                    ExecuteEvents.Execute<IFaintable>(col.gameObject, null,
                        (x, y) => x.FallDown(explosionData.disableTime));
                if (ExecuteEvents.CanHandleEvent<IEffectable>(col.gameObject) && additionalEffect != BattleEffectName.none)
                {
                    // A separate effect instance is taken from the pool for each affected
                    // collider, so targets do not share one effect.
                    BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam, owner);
                    if (effect != null)
                        ExecuteEvents.Execute<IEffectable>(col.gameObject, null,
                            (x, y) => x.Add(effect));
                }

                if (ExecuteEvents.CanHandleEvent<IGroundSurface>(col.gameObject))
                    ExecuteEvents.Execute<IGroundSurface>(col.gameObject, null, (x, y) => x.OnAffectedByExplosion(gameObject, cleanOozeLevel));
                
                // Damage routing: bombs always get the flat default damage, characters get a full
                // DamageCalculator result with multiplier 1 only when an owner exists, and
                // everything else gets the default damage.
                if (ExecuteEvents.CanHandleEvent<IBomb>(col.gameObject))
                {
                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null,
                        (x, y) => x.OnApplyDamage(defaultDamageData));
                }
                else if (ExecuteEvents.CanHandleEvent < IAttributeContainerReference<Character>>(col.gameObject) && owner != null)
                {
                    var target = col.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
                    CalculatedDamageData damageData = DamageCalculator.Calculate(owner, target, 1, gameObject, damageParam);
                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null,
                        (x, y) => x.OnApplyDamage(damageData));
                }
                else
                {
                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null,
                        (x, y) => x.OnApplyDamage(defaultDamageData));
                }
            }

            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, impactAudio);
            if (createObjectsOnExplosion && objectPrefab != null)
            {
                // Candidate points lie at ground height y = 0, offset by up to radius on x and z
                // from the blast centre.
                Vector3 location = new Vector3(transform.position.x + UnityEngine.Random.Range(-radius, radius), 0,
                    transform.position.z + UnityEngine.Random.Range(-radius, radius));

                int currentAttempts = 0;
                int maxAttempts = 5;
                // A new candidate point is picked for every object after the first.
                for (int i = 0; i < amount; i++)
                {
                    currentAttempts = 0;
                    if (i > 0)
                        location = new Vector3(transform.position.x + UnityEngine.Random.Range(-radius, radius), 0, transform.position.z + UnityEngine.Random.Range(-radius, radius));
                    // Re-rolls while a blocker lies between the blast centre and the point within
                    // radius, up to five extra tries; if the last point is still blocked that
                    // object is skipped, so fewer than amount objects may appear.
                    while (Physics.Raycast(transform.position, location - transform.position, radius,
                               objectCreationBlockers) &&
                           currentAttempts < maxAttempts)
                    {
                        currentAttempts++;
                        location = new Vector3(transform.position.x + UnityEngine.Random.Range(-radius, radius), 0, transform.position.z + UnityEngine.Random.Range(-radius, radius));
                    }

                    if (!Physics.Raycast(transform.position, location - transform.position, radius, objectCreationBlockers))
                    {
                        GameObject spawnedObject = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(objectPrefab, location);
                        if (spawnedObject.GetComponent<IceWall>() != null)
                        {
                            spawnedObject.GetComponent<IceWall>().DelayedDeath(miscellaneousData);
                        }
                    }
                }
            }

            // Pooling comes last, after every effect and spawn has used this object's position.
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }
    }

    public override void OnSubTriggerEnter(Collider other)
    {
        if (isBlockable && (1 << other.gameObject.layer).HasLayer(blockableLayer)) //if the ammo should get destroyed upon contact with a ball
        {
            if (other.gameObject.HasLayer(GlobalSettings.ballLayer))
                ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnDeath());
            OnDeath();
        }
    }

    protected override void OnCollisionEnter(Collision other)
    {
        if (isBlockable && (1 << other.gameObject.layer).HasLayer(blockableLayer)) //if the ammo should get destroyed upon contact with a ball
        {
            if (other.gameObject.HasLayer(GlobalSettings.ballLayer))
                ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnDeath());
            OnDeath();
        }

        // The ground check runs even when the contact above has just exploded the ammo; y becomes
        // half the local scale plus the extra height, e.g. scale 1 and offset 0.2 give 0.7.
        if (other.gameObject.HasLayer(GlobalSettings.groundLayer))
        {
            onGround = true;
            transform.position = new Vector3(transform.position.x, transform.localScale.y / 2 + additioanlHeightToGround,
                transform.position.z);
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
}
