/*
 * Makes a bomb explode when an object on a chosen layer touches it, unless that object is tagged
 * neutral, human or player. After exploding, the bomb goes back to the shared pool or is
 * destroyed.
 */
using UnityEngine;

public class DropBomb : GenericBomb
{
    public LayerMask triggerExplosionLayer;

    private void OnTriggerEnter(Collider col)
    {
        // Inactive bombs ignore every contact.
        if (!isActive)
            return;

        GameObject theObject = col.gameObject;
        if (CustomMethods.HasLayer(theObject, triggerExplosionLayer.value))
        {
            if (!theObject.CompareTag(GlobalSettings.tag_neutral) && !theObject.CompareTag(GlobalSettings.tag_human) &&
                !theObject.CompareTag(GlobalSettings.tag_player))
            {
                Explode(explosionData);

                // Enemy triggers explosion
                if (useObjectPool)
                {
                    SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }
    }
}
