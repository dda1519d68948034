/*
 * Holds the movement state a character shares through its movement interfaces: destination, path,
 * path index, speeds and a grid coordinate. SetDestination raises hasDestination, and
 * ClearDestination or deactivation lowers it again. Move and SetRandomPositionAsDestination are
 * empty hooks for subclasses. RotateTo turns the object on the horizontal plane by a bounded step
 * each frame. IsTargetValidToFollow decides whether a nearby enemy lies roughly along the current
 * heading.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class AbstractCharacterMove : MonoBehaviour, IMovable, IPathMovable, IActive, IGetCoordinate
{
    public bool isMovable = true;
    public bool checkColliderWhenConsiderDistance = true;
    public LayerMask unwalkableLayer;


    /// <summary>
    /// Awake replaces this with an approximate radius from ObjectPhysicScale, so 0.5 only holds
    /// before Awake runs.
    /// </summary>
    protected float colliderRadius = 0.5f;
    protected float currentMoveSpeed = 1.5f;
    protected float currentRotationSpeed = 100;
    protected Vector3 closetPositionNearTarget = Vector3.zero;
    protected bool hasDestination;
    protected Vector3 destination;

    protected IntVector2 coordinate;
    protected CustomPath currentPath;
    protected bool isActivated;
    protected IAttributeContainerReference<Character> characterRef;

    protected virtual void OnEnable()
    {
        isMovable = true;
    }
    protected virtual void OnDisable()
    {
        // Resetting the index and path on disable means a re-enabled object starts any new path
        // from its first point.
        CurrentPathPointIndex = 0;
        currentPath = null;
    }
    protected virtual void Awake()
    {
        colliderRadius = ObjectPhysicScale.GetApproximateRadius(gameObject);
        characterRef = GetComponent<IAttributeContainerReference<Character>>();
    }

    public virtual void SetActive(bool active)
    {
        isActivated = active;
        if (!active)
        {
            ClearDestination();
        }
    }
    public bool IsActivated
    {
        get
        {
            return isActivated;
        }
    }
    public IntVector2 GetCoordinate()
    {
        return coordinate;
    }
    public virtual bool IsMovable
    {
        get
        {
            return isMovable;
        }

        set
        {
            isMovable = value;
        }
    }

    public virtual float CurrentMovementSpeed
    {
        get
        {
            return currentMoveSpeed;
        }
    }

    public virtual Vector3 CurrentDestination
    {
        get
        {
            return destination;
        }
        set
        {
            destination = value;
        }
    }

    public virtual CustomPath CurrentPath
    {

        get
        {
            return currentPath;
        }

    }

    public int CurrentPathPointIndex { get; set; }
    public LayerMask UnwalkableLayer { get { return unwalkableLayer; } }
    public bool HasDestination
    {
        get
        {
            return hasDestination;
        }
    }

    public bool PatrolAlongPath { get; set; }

    /// <summary>
    /// Only stores the path; neither the index nor hasDestination changes.
    /// </summary>
    public virtual void SetPath(CustomPath path)
    {
        currentPath = path;
    }
    public virtual void SetDestination(Vector3 _destination)
    {
        hasDestination = true;
        destination = _destination;
    }
    public virtual void SetDestination(Transform _transform)
    {
        // A null transform clears hasDestination but leaves the previous destination value in
        // place.
        hasDestination = _transform != null;
        if (hasDestination)
        {
            destination = GetClosetPositionNearTarget(_transform);
        }
    }
    /// <summary>
    /// The base version returns the target's own position, or this object's position when given
    /// null. Overrides can pick a point short of the target.
    /// </summary>
    protected virtual Vector3 GetClosetPositionNearTarget(Transform _transform)
    {
        if (_transform != null)
        {
            return _transform.position;
        }
        return transform.position;
    }

    /// <summary>
    /// Both distances ignore height, so a destination directly above or below counts as reached.
    /// </summary>
    protected float DistanceToDestination
    {
        get
        {
            return CustomMethods.GetHorizontalDistance(transform.position, destination);
        }
    }
    protected float SquaredDistanceToDestination
    {
        get
        {
            return CustomMethods.GetSquaredHorizontalDistance(transform.position, destination);
        }
    }
    public virtual void ClearDestination()
    {
        // The path and hasDestination are dropped; destination stays as it was.
        currentPath = null;
        hasDestination = false;
    }

    public virtual void Move(Vector3 direction, float movespeedMultiplier = 1)
    {

    }

    public virtual void SetRandomPositionAsDestination()
    {

    }

    /// <summary>
    /// Returns true only when three checks pass: the target's layer is in the enemy mask, it is
    /// within maxDistanceToFollow horizontally, and the angle between the direction to it and the
    /// direction to movable's destination is under the limit. For example, a target 2 units
    /// straight ahead with the destination also ahead gives 0 degrees and passes. A target directly
    /// behind gives 180 degrees and fails.
    /// </summary>
    public static bool IsTargetValidToFollow(GameObject _target, Transform transform, IMovable movable, float maxDistanceToFollow = 3.0f, float maxAngleBetweenTargetAndDestination = 80)
    {
        bool result = false;
        // The layer index is shifted into a single mask bit so it can be tested against the layer
        // mask.
        if (!CustomMethods.HasLayer(1 << _target.layer, GlobalSettings.enemyLayer))
        {
            return result;
        }
        var horizontalDistance = CustomMethods.GetHorizontalDistance(transform.position, _target.transform.position);
        if (horizontalDistance <= maxDistanceToFollow)
        {
            //check the bearing angle between the dirction to move and the straight line between us and the target
            Vector3 positionTarget = _target.transform.position - transform.position;
            Vector3 positionDestination = movable.CurrentDestination - transform.position;
            // This angle is measured in 3D, so height differences between target and destination
            // also widen it.
            var angleBetween = Vector3.Angle(positionTarget, positionDestination);
            if (angleBetween < maxAngleBetweenTargetAndDestination)
            {
                result = true;
            }
        }
        return result;
    }
    public bool RotateTo(Vector3 target, float rotateSpeedMultiplier = 1)
    {
        Vector3 pos = target;
        // The speed is in degrees per second and RotateTowards takes radians. At 100 degrees per
        // second and 0.02 s per frame, the step is about 2 degrees.
        var totalRotateSpeed = currentRotationSpeed * rotateSpeedMultiplier * Mathf.Deg2Rad * Time.deltaTime;
        Vector3 targetDir = pos - transform.position;
        // Zeroing y on the direction and on the result keeps the turn about the vertical axis
        // only.
        targetDir.y = 0;
        var newForward = Vector3.RotateTowards(transform.forward, targetDir, totalRotateSpeed, 0.0f);
        newForward.y = 0;

        transform.rotation = Quaternion.LookRotation(newForward, Vector3.up);
        // Reports done within 5 degrees, so a caller can call this each frame until it returns
        // true.
        return Vector3.Angle(transform.forward, targetDir) < 5.0f;
    }
    public static Vector3 RandomRotateDestination
    {
        get
        {
            // Random offset with x in plus or minus 6, y of 0 and z between -30 and -15.
            return new Vector3(Random.Range(-6f, 6f), 0, Random.Range(-30f, -15f));
        }
    }
}
