using UnityEngine;

public class PropellerLogic : MonoBehaviour {
    private Vector3 facingDir; // the direction the prop is facing
    private float cdTimer;
    private bool isOnCoolDown;
    private float totalCdTime = 1;
    public float propelForce = 1;
    public bool doResetVel = true;
    public Vector3 propelDir = Vector3.forward; // the direction the prop propels towards

    /// <summary>
    /// Initializes the cooldown timer
    /// </summary>
    void Start() {
        cdTimer = totalCdTime;
    }


    /// <summary>
    /// Updates the directions and cooldown
    /// </summary>
    void Update() {
        // Recomputed every frame so the push follows the propeller's current rotation;
        // OnTriggerEnter reads this value rather than transforming again.
        facingDir = transform.TransformDirection(propelDir);

        if(isOnCoolDown) {
            cdTimer -= Time.deltaTime;
            if(cdTimer <= 0) {
                isOnCoolDown = false;
            }
        }
        
    }


    /// <summary>
    /// Propels the ball
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        // Only balls trigger a push, and only once per cooldown, so a ball lingering in or
        // re-entering the trigger is not pushed repeatedly.
        if(!isOnCoolDown && other.gameObject.HasLayer(GlobalSettings.ballLayer)) {
            //Propels the ball
            if(doResetVel)
                other.GetComponent<Rigidbody>().velocity = Vector3.zero;
            // AddForce with the default mode, so the resulting speed change also depends on the
            // ball's mass.
            other.GetComponent<Rigidbody>().AddForce(facingDir * propelForce);

            isOnCoolDown = true;
            cdTimer = totalCdTime;
        }
    }


    /// <summary>
    /// Draws the propeller's propelling direction
    /// </summary>
    private void OnDrawGizmosSelected() {
        // Overwrites facingDir with a vector five times longer; in play mode Update restores the
        // unit-scaled value on the next frame.
        facingDir = transform.TransformDirection(propelDir * 5);
        DrawArrowLogic.ForGizmo(transform.position, facingDir, 0.25f, 20);
    }
}
