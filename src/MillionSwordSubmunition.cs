/*
 * A pooled homing piece launched by a bounce. It follows its target through FlyLogic, turns to
 * face its direction of travel, returns itself to the pool if the target disappears, and applies
 * its owner's damage on arrival.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class MillionSwordSubmunition : FlyLogic
{
    protected Character owner;

    protected Vector3 prevPosition;
    public CalculatedDamageData damageData;
    public float damageMultiplier;
    public GameObject hitFX;
    
    public DamageCalculator.Param damageParam;

    public void SetOwner(Character newOwner)
    {
        owner = newOwner;
    }

    public override void SetTarget(Vector3 startPos, Transform target)
    {
        base.SetTarget(startPos, target);
        prevPosition = startPos;
    }

    public override void Update()
    {
        if (targetTransform == null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);

            // Clearing the trail after pooling means a reused object starts without its old trail.
            if (myTrailRenderer != null)
                myTrailRenderer.Clear();
        }
        else
        {
            prevPosition = transform.position;
            base.Update();

            Vector3 moveDir = transform.position - prevPosition;

            // Frames without movement are skipped, since LookRotation would otherwise receive a
            // zero vector.
            if (moveDir.sqrMagnitude > 0)
                transform.rotation = Quaternion.LookRotation(transform.position - prevPosition, Vector3.up);
        }
    }


    public override void OnReachTarget()
    {
        // A missing owner ends the flight with no effect, as a missing owner ends the sword's own
        // shot.
        if (targetTransform != null && owner != null)
        {
            if (hitFX != null)
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitFX, targetTransform.position);

            // This local hides the damageData field, so the field is not filled here.
            CalculatedDamageData damageData;
            // Targets exposing a Character get the full damage calculation with damageMultiplier.
            // Anything else takes the owner's current Attack value as plain physical damage, with
            // no multiplier.
            if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(targetTransform.gameObject) && owner != null)
            {
                Character target =
                    targetTransform.gameObject.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
                damageData = DamageCalculator.Calculate(owner, target, damageMultiplier, gameObject,
                    damageParam);
            }
            else
            {
                damageData = new CalculatedDamageData(owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue, Relation.none,
                    false, gameObject);
                damageData.physicalDamage = damageData.damage;
            }

            ExecuteEvents.Execute<IOnAppyDamage>(targetTransform.gameObject, null,
                (x, y) => x.OnApplyDamage(damageData));
        }
    }
}
