/*
 * Sweeps pickups and obstacles in front of the ship during stage transitions. A stage-change event
 * starts a delayed activation that enables the collider. Collision or trigger contact then picks
 * up pickable objects on the layer and hits damageable ones with an overwhelming amount. The
 * sweeper switches off when the next stage is entered or when the ship comes within 2 units of the
 * current stage along z.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShipFrontCollecter : MonoBehaviour
{
    public LayerMask layer;
    public float activateDelay = 1.0f;
    public GameObject explosionFxPrefab;

    CalculatedDamageData damageToObstacle;
    Collider m_Collider;
    bool isActivated;

    void OnEnable()
    {
        // Handlers are added on enable and removed on disable, so a disabled sweeper gets no stage
        // events.
        BattleController.OnGoToNextStage += GameController_OnGoToNextLevel;
        BattleController.OnEnterNextStage += GameController_OnEnterNextLevel;
    }

    void OnDisable()
    {
        BattleController.OnGoToNextStage -= GameController_OnGoToNextLevel;
        BattleController.OnEnterNextStage -= GameController_OnEnterNextLevel;
    }

    void Start()
    {
        // The damage value is large enough to destroy any normal obstacle in a single hit.
        damageToObstacle = new CalculatedDamageData(9999999, Relation.none, false, gameObject);
        m_Collider = GetComponent<Collider>();
        // Starts disabled so the collider touches nothing until a stage transition begins.
        Deactivate();
    }

    void Update()
    {
        if (isActivated)
        {
            Vector3 stageLocalPos = SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
            // Only the z distance to the current stage is compared, so arrival is judged along the
            // ship's forward travel.
            if (Mathf.Abs(stageLocalPos.z - transform.position.z) < 2)
            {
                Deactivate();
            }
        }
    }

    void HitObject(GameObject obj)
    {
        // Objects outside the layer mask are ignored completely.
        if (CustomMethods.HasLayer(obj, layer.value))
        {
            if (ExecuteEvents.CanHandleEvent<IPickable>(obj))
            {
                ExecuteEvents.Execute<IPickable>(obj, null, (x, y) => x.OnPickup());
            }
            if (ExecuteEvents.CanHandleEvent<IOnAppyDamage>(obj))
            {
                ExecuteEvents.Execute<IOnAppyDamage>(
                    obj,
                    null,
                    (x, y) =>
                    {
                        x.OnApplyDamage(damageToObstacle, true);
                    });

                // The explosion effect spawns only for damageable objects, not for objects that
                // are only pickups.
                if (explosionFxPrefab != null)
                {
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionFxPrefab, obj.transform.position, explosionFxPrefab.transform.rotation, null);
                }
            }
        }
    }

    void OnCollisionEnter(Collision other)
    {
        HitObject(other.gameObject);
    }

    void OnTriggerEnter(Collider other)
    {
        HitObject(other.gameObject);
    }

    System.Collections.IEnumerator DelayedActivate()
    {
        yield return new WaitForSeconds(activateDelay);

        Activate();
    }

    public void Activate()
    {
        m_Collider.enabled = true;
        isActivated = true;
    }

    public void Deactivate()
    {
        m_Collider.enabled = false;
        isActivated = false;
    }

    void GameController_OnEnterNextLevel(int curLevel)
    {
        Deactivate();
    }

    void GameController_OnGoToNextLevel(int curLevel)
    {
        StartCoroutine(DelayedActivate());
    }
}
