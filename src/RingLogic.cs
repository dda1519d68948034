/*
 * Drives a ring prop that starts its stimulator once enough ball hits land, slowly damages itself
 * after activation, and can deal area damage scaled from its owner's element attack. SetOwner
 * computes that damage and hooks OnStimulating into the StimulatorLogic delegate. OnBallHit counts
 * hits, and death dims the element indicator again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RingLogic : MonoBehaviour, IBallHit, IDeath, IHasOwner<Character>
{
    public int hitThreshold = 2;
    public float selfDamageInterval = 5;
    public float selfDamageRatioOfMaxHp = 0.02f;
    public Renderer elementIndicator;
    public GameObject bell;

    [HeaderAttribute("AOE Damage")]
    public bool doAoeDamage = false;
    public float stimulateDamageMultiplier = 0.4f;
    public GameObject fxOnDamage;

    CalculatedDamageData stimulateDamage;
    CalculatedDamageData selfDamageData;

    int emissiveLightStrength = 4;
    Character owner;

    int hitCount = 0;

    void OnEnable()
    {
        // The coroutine restarts on each enable and ends at once when no DamagablePropLogic is
        // present.
        StartCoroutine(SelfDamageCoroutine());
    }

    void Awake()
    {
        // Starts from the One preset so that only the damage amount is changed later.
        selfDamageData = CalculatedDamageData.One;
    }

    public void ReplaceBell(GameObject replacedObject, Vector3 offset, bool disableBellMesh = true)
    {
        if (bell != null)
        {
            // The replacement is parented to the bell and placed at the offset, and nothing
            // happens when no bell is assigned.
            replacedObject.transform.SetParent(bell.transform);
            replacedObject.transform.localPosition = offset;
            if (disableBellMesh)
                bell.GetComponent<MeshRenderer>().enabled = false;
        }
    }

    private System.Collections.IEnumerator SelfDamageCoroutine()
    {
        var propLogic = GetComponent<DamagablePropLogic>();
        if (propLogic != null)
        {
            // Self damage starts only once the prop is activated, because MaxHP is read after that
            // point.
            yield return new WaitUntil(() => propLogic.IsActivated);
            // The cast drops the fraction, so 500 max HP at 0.02 gives 10 damage on each tick.
            selfDamageData.damage = (int)(propLogic.MaxHP * selfDamageRatioOfMaxHp);
            var waitForDamageInterval = new WaitForSeconds(selfDamageInterval);
            while (true)
            {
                // The wait object is created once and reused on every tick.
                yield return waitForDamageInterval;
                ExecuteEvents.Execute<IOnAppyDamage>(
                    gameObject,
                    null,
                    (x, y) => x.OnApplyDamage(selfDamageData, false));
            }
        }
    }

    void OnStimulating(GameObject target)
    {
        if (doAoeDamage)
        {
            if (fxOnDamage != null)
            {
                // The effect is raised above the target's pivot by two thirds of its scale height.
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fxOnDamage, new Vector3(target.transform.position.x, target.transform.position.y + target.transform.localScale.y / 1.5f, target.transform.position.z));
            }
            ExecuteEvents.Execute<IOnAppyDamage>(
                target,
                null,
                (x, y) => x.OnApplyDamage(stimulateDamage, true)
                );
        }
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        // The stimulator fires on the hit that reaches the threshold, with the default of 2 on the
        // second hit, and later hits are ignored.
        if (hitCount < hitThreshold)
        {
            hitCount++;
            if (hitCount == hitThreshold)
            {
                ExecuteEvents.Execute<IStimulator>(gameObject, null, (x, y) => x.Activate());
                if (elementIndicator != null)
                {
                    elementIndicator.material.SetFloat("_EmissiveStrength", emissiveLightStrength);
                    elementIndicator.material.SetFloat("_EmissiveStrengthNoon", emissiveLightStrength);
                }
            }
        }
    }

    public virtual void OnDeath(int deadWay = 0, bool random = true)
    {
        if (elementIndicator != null)
        {
            // Sets the indicator back to a low glow on death.
            elementIndicator.material.SetFloat("_EmissiveStrength", 0.1f);
            elementIndicator.material.SetFloat("_EmissiveStrengthNoon", 0.1f);
        }
    }

    public virtual void OnDisappear()
    {
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
        if (owner != null)
        {
            // Damage is element attack times the multiplier, floored at 20, e.g. 30 * 0.4 = 12
            // becomes 20.
            stimulateDamage.damage = Mathf.RoundToInt(owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue * stimulateDamageMultiplier);
            stimulateDamage.damage = Mathf.Max(20, stimulateDamage.damage);
            var stimulator = GetComponent<StimulatorLogic>();
            if (stimulator != null)
            {
                // The handler is removed before being added, so repeated calls keep it registered
                // once.
                stimulator.delegteOnStimulating -= OnStimulating;
                stimulator.delegteOnStimulating += OnStimulating;
            }
        }
        else
        {
            // Without an owner, stimulation deals zero damage.
            stimulateDamage.damage = 0;
        }
    }

    public Character GetOwner()
    {
        return owner;
    }

}
