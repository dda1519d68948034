/*
 * Periodically probes a small sphere just ahead of the unit for solid colliders on the mover's
 * unwalkable layer, and records the first one found in obstacleAhead. Update counts a timer down
 * and calls DetectObstacleAhead each time it expires. OnEnable either fires the first probe on the
 * next frame or waits one full interval, and OnDisable clears the result. Awake must run first,
 * because it fetches the IMovable whose layer mask the probe uses and sets the probe offset from
 * the object's approximate radius. A probe also reports true when the unit is inside the stage's
 * main zone but a point two units ahead is not.
 */
using UnityEngine;

public class ObstacleDetector : MonoBehaviour {
	public float detectObstacleInterval = 0.5f;
	public float detectObstacleRadius = 0.3f;
	public float detectObstacleRange = 0.1f; // หมายถึงระยะห่างจากจุด detect ไปยังขอบ collider

	public bool checkOnStart = false;
    public GameObject obstacleAhead;

    private IAttackable attackable;
    private IMovable movable;
    private float detectObstacleTimer = 0f;
    private Collider[] detectObstacleHeap;
    private float colliderRadius = 0.5f; // default
    private Vector3 estimatedNextPosition;

    private Vector3 DetectObstaclePosition {
        get {
            // The probe centre sits 0.2 up and one collider radius plus detectObstacleRange ahead;
            // with radius 0.5 and range 0.1 it is 0.6 in front of the pivot.
            return transform.position + transform.up * 0.2f + transform.forward * (colliderRadius + detectObstacleRange);
        }
    }

	private void Awake() 
    {
        attackable = gameObject.GetComponent<IAttackable>();
        movable = GetComponent<IMovable>();

        // A ±10% jitter per instance spreads the probes of units enabled together over different
        // frames.
        detectObstacleInterval *= Random.Range(0.9f, 1.1f);
        // Only the first five overlaps are returned, so further colliders in the sphere are
        // ignored.
        detectObstacleHeap = new Collider[5];

        colliderRadius = ObjectPhysicScale.GetApproximateRadius(gameObject);
    }
	
	private void OnEnable() 
    {
		detectObstacleTimer = checkOnStart ? 0f : detectObstacleInterval;
    }

    private void OnDisable()
    {
        obstacleAhead = null;
    }
	
	private void Update () 
    {
		if ( detectObstacleTimer > 0f ) {
			detectObstacleTimer -= Time.deltaTime;
		} else {
			detectObstacleTimer = detectObstacleInterval;
			DetectObstacleAhead();
		}
	}
	
	public bool DetectObstacleAhead() 
    {
        // Standard overlap sphere detection
        int colliderCount = Physics.OverlapSphereNonAlloc( 
            DetectObstaclePosition,
            detectObstacleRadius,
            detectObstacleHeap,
            movable.UnwalkableLayer
        );

        // obstacleAhead is cleared on every probe and set only when a solid obstacle is found.
        obstacleAhead = null;
        if ( colliderCount > 0 ) 
        {
            for ( int i=0; i<colliderCount; i++ ) 
            {
                // Trigger colliders never count as obstacles.
                if (detectObstacleHeap[i].isTrigger) continue;

                GameObject go = detectObstacleHeap[i].gameObject;

                // ('If you see your target ahead, no need to avoid it.')
                if ( go != gameObject ) {
                    // Only the first solid collider other than the unit itself decides the result.
                    // If it is the current attack target, the probe returns false without setting
                    // obstacleAhead.
                    if ( attackable != null && go == attackable.AttackTarget ) {
                        return false;
                    } else {
                        obstacleAhead = detectObstacleHeap[i].gameObject;
                        return true;
                    }                    
                }
            }
        }
        else {
            obstacleAhead = null;
        }

        // Estimated position two units ahead along the unit's forward direction.
        estimatedNextPosition = transform.position + transform.forward * 2f;


        // ('If this position is outside the main zone')
        if( Rect2D.ContainsPosition( SingleInstance<BattleController>.Instance.CurrentStage.MainZone, transform.position ) &&
            !Rect2D.ContainsPosition( SingleInstance<BattleController>.Instance.CurrentStage.MainZone, estimatedNextPosition ) )
        {
            // This check fires only while the unit is inside the main zone, so a unit already
            // outside is not held back by it.
            return true;
        }

        // ('if there is no obstacle(s) ahead')
        return false;
    }

    protected CollisionInfo DetectCollisionOneRay( Vector3 startPoint, Vector3 direction, float length, LayerMask layer ) {        
        RaycastHit hit;
        bool hasCollided = Physics.Raycast( startPoint, direction, out hit, length, layer );

        return new CollisionInfo( hasCollided, hit );
    }
}
