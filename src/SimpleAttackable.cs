/*
 * Holds a character's current attack target and attack range for other components. Setting a
 * target steers the attached IMovable toward it unless a path mover is already following a path,
 * and clearing the target stops the mover. The range is read lazily from the AttackRange attribute
 * of the character set through SetClassInstance.
 */
using UnityEngine;

public class SimpleAttackable : MonoBehaviour, IAttackable, IAttributeContainerReference<Character> {
    public LayerMask attackableLayer;

    private Character character;
    private CustomAttribute attribute_AttackRange;
    private GameObject attackTarget;
    private IMovable movable;
    private IPathMovable pathMovable;

    public GameObject AttackTarget 
    {
        get { return attackTarget; }
    }
    
    public LayerMask AttackableLayer 
    {
        get { return attackableLayer; }
    }

    public bool IsAttacking 
    { 
        get; 
        set;
    }
    public bool IsAttackable
    {
        get ; set;
    }
    private float AttackRange 
    {
        get {
            // The attribute is looked up once and cached. Until a character is set, or if the
            // character has no such attribute, the range is 10.
            if ( attribute_AttackRange == null && character != null ) {
                attribute_AttackRange = character.GetAttribute( CharacterAttributeName.AttackRange );
            }
            return attribute_AttackRange == null ? 10 : attribute_AttackRange.CurrentValue;
        }
    }
    
    public bool IsTargetWithinAttackRange 
    {
        get {
            // Comparing squared horizontal distances ignores height and avoids a square root. With
            // range 10, a target 6 across and 8 deep is exactly in range. attackTarget must be
            // non-null here.
            return CustomMethods.GetSquaredHorizontalDistance( transform.position, attackTarget.transform.position ) <= AttackRange * AttackRange;
        }
    }

    public void SetClassInstance(Character data) 
    {
        character = data;
        // The character is also given a reference back to this object.
        character.MyGameObject = gameObject;
    }

    public virtual Character GetClassInstance()
    {
        return character;
    }

    private void Awake () 
    {
        movable = GetComponent<IMovable>();
        pathMovable = GetComponent<IPathMovable>();
        IsAttackable = true;
    }

    private void Disable() 
    {
        IsAttackable = true;
    }

    public bool SetAttackTarget(GameObject target) {
        attackTarget = target;
        if ( target != null) {
            // A character already following a path keeps it, so the target is stored but not
            // chased.
            if ( pathMovable == null || pathMovable.CurrentPath == null )
            {
                if ( movable != null ) {
                    movable.SetDestination( target.transform );
                }
            }        
        } 
        if( target == null ) {
            if ( movable != null ) {
                movable.ClearDestination();
            }
        }
        // The method always reports success.
        return true;
    }

    public void StopAttack() 
    {
       
    }
}
