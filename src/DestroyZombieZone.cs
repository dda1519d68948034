/*
 * A trigger volume that deletes any enemy-layer object entering it, first removing it from the
 * current stage's zombie list when a battle controller and stage exist.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class DestroyZombieZone : MonoBehaviour
{
    void OnTriggerEnter(Collider col)
    {
        if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.enemyLayer))
        {
            if(SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.CurrentStage != null)
            {
                SingleInstance<BattleController>.Instance.CurrentStage.RemoveZombie(col.gameObject);
            }
            Destroy(col.gameObject);
        }
    }
}
