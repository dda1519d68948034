/*
 * Applies an area blast to rigidbodies on the chosen layers, either when Explode is called or
 * after a countdown when autoExplode is set. Each affected body is freed from character physics,
 * made to faint and pushed by an explosion force.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Bomb : MonoBehaviour
{
    public float range = 5;
    public float damage = 100;
    public float force = 300;
    public float upModifier = 2;
    public LayerMask layer;
    public bool autoExplode;
    public float autoExplodeTime = 3;
    float autoExplodeTimer;
    Collider[] collidersInRange;

    private void Start()
    {
        collidersInRange = new Collider[20];
        if (autoExplode)
        {
            autoExplodeTimer = autoExplodeTime;
        }
    }

    /// <summary>
    /// Explode fires once the countdown drops below zero. The timer is then pinned at 0, so Explode
    /// runs only that one time.
    /// </summary>
    private void Update()
    {
        if (autoExplode)
        {
            if (autoExplodeTimer > 0)
            {
                autoExplodeTimer -= Time.deltaTime;
            }
            else if (autoExplodeTimer < 0)
            {
                autoExplodeTimer = 0;

                Explode();
            }
        }
    }

    public void Explode()
    {
        // Handles at most 20 colliders, the buffer size from Start, and skips colliders without an
        // attached Rigidbody. ForceMode.Acceleration ignores mass.
        int rangeCount = Physics.OverlapSphereNonAlloc(transform.position, range, collidersInRange, layer);

        for (int i = 0; i < rangeCount; i++)
        {
            Collider col = collidersInRange[i];
            Rigidbody rb = col.attachedRigidbody;
            if (rb != null)
            {
                ExecuteEvents.Execute<CharacterPhysics>(col.gameObject, null, (target, data) => target.FreeRigidboy());
                ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (target, data) => target.EnterFaint(9999));
                rb.AddExplosionForce(force, transform.position, range, upModifier, ForceMode.Acceleration);
            }
        }
    }
}
