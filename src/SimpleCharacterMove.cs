/*
 * Moves a character along a CustomPath point by point, using the base class's destination,
 * rotation and path-index state. Setting a path starts a coroutine that picks the current point
 * and plays the walk animation. Each frame it rotates toward the destination and translates at
 * movementSpeed until within reach. It then advances to the next point, or at the end of a
 * non-patrolling path clears the path and destination. A path assigned in the inspector starts
 * this from Awake.
 */
using UnityEngine;
using System.Collections;

public class SimpleCharacterMove : AbstractCharacterMove {
    public CustomPath path;   
    public float movementSpeed = 1f;
    public float rotationSpeed = 180;
    public float walkAnimSpeed = 1f;
    protected bool isMoving = false;

    public bool IsMoving { 
        get {
            return isMoving;
        }
    }

    protected override void Awake() {
        base.Awake();
        if ( path != null ) {
            SetPath( path );
        }
        currentMoveSpeed = movementSpeed;
        currentRotationSpeed = rotationSpeed;
    }

    public override void Move(Vector3 direction, float movespeedMultiplier = 1f) 
    {
        // The translation is in world space, so direction is a world vector, and it uses
        // movementSpeed rather than currentMoveSpeed.
        transform.Translate( direction * movespeedMultiplier * movementSpeed * Time.deltaTime, Space.World );
    }

    public override void SetPath(CustomPath path) {
        base.SetPath( path );
        if ( path != null) {
            StartCoroutine( MoveAlongPathCoroutine() );
        }
    }

    protected IEnumerator MoveAlongPathCoroutine() 
    {
        // This guard keeps a second coroutine from starting when SetPath is called while one is
        // already running.
        if ( isMoving ) {
            yield break;
        }
        isMoving = true;            
        Transform point = currentPath.GetCurrentPoint( CurrentPathPointIndex );
        // When no point is returned for the stored index, movement restarts at index 0.
        if( point == null ) {
            CurrentPathPointIndex = 0;
            point = currentPath.GetCurrentPoint( CurrentPathPointIndex );
        }        
        SetDestination( point.position );

        Animator anim = GetComponentInChildren<Animator>();
        if (anim != null) {
            anim.Play("Walk");
            anim.SetFloat("Speed", walkAnimSpeed);
        }

        while ( isMoving && currentPath != null && hasDestination ) 
        {
            float sqrDistance = Vector3.SqrMagnitude( transform.position - CurrentDestination );
            // A squared distance under 0.1 means the character is within about 0.32 units of the
            // destination.
            if( sqrDistance < 0.1f ) {
                if (CurrentPath.IsLastPoint( CurrentPathPointIndex ) && !PatrolAlongPath ) {
                    SetPath( null );
                    ClearDestination();
                    // The index is rewound so a later path starts from its first point.
                    CurrentPathPointIndex = 0;                    
                } else { // There are points remained
                    int t = CurrentPathPointIndex;
                    // A local is passed by ref because a property cannot be.
                    Transform nextPoint = CurrentPath.GetNextPoint( ref t, PatrolAlongPath );
                    CurrentPathPointIndex = t; 
                    if ( nextPoint != null ) {
					    SetDestination( nextPoint.position );
                    } else  {
                        SetPath( null );
                    }              
                }
            }

            // Rotation and movement still run on the frame a point is reached, heading to the new
            // destination.
            RotateTo( destination );
            Move( (destination - transform.position).normalized );
            yield return null;
        }
    
        isMoving = false;
    } 
}
