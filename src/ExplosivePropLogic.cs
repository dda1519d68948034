/*
 * Turns a prop into a timed area blast whose work starts when its death is reported. Start
 * prepares a 50-slot hit buffer, plays the idle effect and reads research bonuses for damage and
 * burn duration. OnDeath frees the blast effect, counts research progress, optionally shakes the
 * camera and starts the explode coroutine on the BattleController. That coroutine gives every
 * collider in the sphere, one per frame, any push, knockdown, status effect, ground reaction and
 * damage. Damage is computed on each hit from the current hero's stats, so it can change during
 * one blast.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class ExplosivePropLogic : MonoBehaviour, IElemental, IDeath {

    public ParticleSystem fx_ready;
    public ParticleSystem fx_effect;

    public LayerMask damagableLayer;
    public researchType myResearchType = researchType.none;

    public bool debugShowGizmos = true;

    [Header("Damage")]
    public float baseDamage = 320f;
    public float elementScaling = 0.8f;
    public float physicalScaling = 0.2f;
    public float forceStrength = 5000f;
    public float upwardsExplosionForceMultiplier = 2f;

    [Header("Effects")]
    public BattleEffectName additionalEffect;
    public ElementType elementType;
    public BattleEffect.BasicParam effectParam;
    public float radius;

    [Header("Special Effects")]
    public bool appliesForce;

    public bool appliesExplosionForce;
    private Collider[] colliderInRange;
    public bool knocksZombieDown;
    public float knockdownDuration;

    [Header("Screen Shake")]
    public bool appliesShake;

    public float shakeDuration;
    private GameObject source;

    // bonus value from researches
    private float bonusDamageMultiplier;
    /// <summary>
    /// Extra seconds added to the status effect's duration; when research gives a positive value,
    /// Start also forces the effect to burn.
    /// </summary>
    private float bonusDuration;

    private void Start() {
        if (source == null) {
            source = gameObject;
        }

        // OverlapSphereNonAlloc never grows this buffer, so a blast hits at most 50 colliders and
        // drops the rest.
        colliderInRange = new Collider[50];
        if (fx_ready != null) {
            if (!fx_ready.isPlaying) {
                fx_ready.Play();
            }
        }

        if (myResearchType == researchType.prop_crate_explosive) {
            // Research stores a percentage, so a stored 25 becomes 0.25 and later scales damage by
            // 1.25.
            bonusDamageMultiplier = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_crate_explosive, upgradeType.crate_explosive_damage) / 100f;
            bonusDuration = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_crate_explosive, upgradeType.crate_explosive_fire);

            if (bonusDuration > 0) {
                additionalEffect = BattleEffectName.burn;
            }
        }

        // check default value
        if (baseDamage <= 0f) {
            // Runs after any SetDamage made before Start, so SetDamage(0) at that point still ends
            // up as 320.
            baseDamage = 320f;
        }
    }

    /// <summary>
    /// Gives a flat damage value by zeroing both hero scalings; the research multiplier still
    /// applies.
    /// </summary>
    public void SetDamage(float value) {
        baseDamage = value;
        physicalScaling = 0f;
        elementScaling = 0f;
    }

    public void SetOwner(GameObject newOwner) {
        source = newOwner;
    }

    /// <summary>
    /// With baseDamage 320, physicalScaling 0.2, hero damage 100, elementScaling 0.8, element
    /// damage 50 and bonus 0.25: (320 + 20 + 40) × 1.25 = 475. With no current hero, only
    /// baseDamage × (1 + bonus) is used.
    /// </summary>
    private float CalculateDamage() {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero != null) {
            return (baseDamage + (physicalScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_Damage.CurrentValue + elementScaling * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue)) * (1f + bonusDamageMultiplier);
        } else {
            return baseDamage * (1f + bonusDamageMultiplier);
        }
    }

    /// <summary>
    /// Sends maximum damage to this object's own damage handlers rather than running the blast
    /// directly.
    /// </summary>
    public void detonate() {
        ExecuteEvents.Execute<IOnAppyDamage>(gameObject, null, (x, y) => {
            x.OnApplyDamage(CalculatedDamageData.Max, false);
        });
    }

    public void OnDeath(int deadWay = 0, bool random = true) {
        if (fx_effect != null) {
            // Unparenting lets the blast effect keep playing in place when this prop goes away.
            fx_effect.gameObject.SetActive(true); // assume the game object is here for prefab
            fx_effect.gameObject.transform.SetParent(null);
        }

        if (myResearchType != researchType.none) {
            // Adds one unit of progress to the save entry matching this prop's research type.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == myResearchType).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(myResearchType));
        }

        // The coroutine runs on the BattleController, so it does not stop when this prop is
        // disabled. Its overlap query runs at once inside StartCoroutine, and later colliders
        // follow one per frame.
        SingleInstance<BattleController>.Instance.StartCoroutine(explode(this, source, transform.position));

        if (appliesShake) {
            SingleInstance<PinballUtility>.Instance.CameraShake(shakeDuration, 0.5f, 30f);
        }
    }

    public void OnDisappear() {
    }

    private IEnumerator explode(ExplosivePropLogic epl, GameObject _source, Vector3 position) {
        int hitCount = Physics.OverlapSphereNonAlloc(transform.position, radius, colliderInRange, damagableLayer);

        for (int i = 0; i < hitCount; ++i) {
            var col = colliderInRange[i];
            Rigidbody tempRigidBody = null;

            if (col != null) {
                tempRigidBody = col.GetComponent<Rigidbody>();

                // A plain push runs only when the explosion force is off. Its direction points
                // from the blast centre to the collider, so the push goes outward.
                if (epl.appliesForce && !epl.appliesExplosionForce) {
                    Vector3 dir = (col.transform.position - position);
                    dir.Normalize();
                    // Colliders carrying ZombiePropLogic are never pushed by either force path.
                    if (tempRigidBody != null && col.GetComponent<ZombiePropLogic>() == null) {
                        applyForce(tempRigidBody, dir);
                    }
                }

                if (epl.appliesExplosionForce && tempRigidBody != null && col.GetComponent<ZombiePropLogic>() == null) {
                    applyExplosionForce(tempRigidBody, epl, position);
                }

                // With explosion force on, targets are blown into the air in applyExplosionForce
                // instead of being knocked down here.
                if (epl.knocksZombieDown && !epl.appliesExplosionForce) {
                    ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x, y) => {
                        x.FallDown(epl.knockdownDuration, true, true, FallDownAnimWay.random);
                    });
                }

                if (ExecuteEvents.CanHandleEvent<IEffectable>(col.gameObject)) {
                    // Apply Effects
                    if (epl.additionalEffect != 0) {
                        BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(epl.additionalEffect);
                        if (effect != null) {
                            effect.param = new BattleEffect.BasicParam(epl.effectParam.duration + bonusDuration, epl.effectParam.initDegree, epl.effectParam.isInfected);
                            ExecuteEvents.Execute<IEffectable>(col.gameObject, null, (x, y) => {
                                x.Add(effect);
                            });
                        }
                    }
                }

                if (ExecuteEvents.CanHandleEvent<IGroundSurface>(col.gameObject)) {
                    ExecuteEvents.Execute<IGroundSurface>(col.gameObject, null, (x, y) => {
                        // Ground surfaces react with this prop's current element, which SetElement
                        // can change.
                        x.OnAffectedByExplosion(GetElement(), CleanOozeLevel.normal);
                    });
                }

                // Apply Damage
                if (col.gameObject.CompareTag(GlobalSettings.tag_zombie)) {
                    Character defender = null;
                    IAttributeContainerReference<Character> characterReference = col.GetComponent<IAttributeContainerReference<Character>>();
                    if (characterReference != null) {
                        defender = characterReference.GetClassInstance();
                    }

                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x, y) => {
                        x.OnApplyDamage(DamageCalculator.PropCalculate(elementType, CalculateDamage(), defender, _source), true);
                    });
                }
                else if (col.gameObject.CompareTag(GlobalSettings.tag_prop) || col.gameObject.CompareTag(GlobalSettings.tag_enemy)) {
                    ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x, y) => {
                        x.OnApplyDamage(new CalculatedDamageData(CalculateDamage(), Relation.none, false, _source), true);
                    });
                }
            }
            // Yields after every collider, even null ones, spreading the blast over hitCount
            // frames.
            yield return null;
        }
    }

    public void applyForce(Rigidbody rb, Vector3 force) {
        // The direction is normalized, so the impulse equals forceStrength along it.
        rb.AddForce(force * forceStrength, ForceMode.Impulse);
    }

    public void applyExplosionForce(Rigidbody rb, ExplosivePropLogic epl, Vector3 position) {
        ExecuteEvents.Execute<IFaintable>(rb.gameObject, null, (x, y) => {
            x.BlowIntoAir(epl.knockdownDuration);
        });
        // Uses this prop's radius as the falloff range, and the upward multiplier adds lift to the
        // push.
        rb.AddExplosionForce(epl.forceStrength, position, epl.radius, epl.upwardsExplosionForceMultiplier, ForceMode.Impulse);
    }

    public ElementType GetElement() {
        return elementType;
    }

    public void SetElement(ElementType element) {
        elementType = element;
    }

    private void OnDrawGizmos() {
        // Draws only in edit mode, as a faint filled sphere plus a wire sphere of the blast
        // radius.
        if (debugShowGizmos && !Application.isPlaying) {
            Gizmos.color = new Color(1, 0, 0, 0.25f);
            Gizmos.DrawSphere(transform.position, radius);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
