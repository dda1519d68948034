using UnityEngine;
using System.Collections;

/// <summary>
/// The teleport beacon's hole. setLifetime starts it again at its prefab scale: after smalltime
/// seconds it takes the scale smallSize, and after lifetime seconds it goes back to the pool.
/// </summary>
public class TeleportBeaconFxHandler : MonoBehaviour
{
    Vector3 initScale;

    void Awake()
    {
        initScale = transform.localScale;
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    public void setLifetime(float lifetime, float smalltime, float smallSize)
    {
        StopAllCoroutines();
        transform.localScale = initScale;
        StartCoroutine(Live(lifetime, smalltime, smallSize));
    }

    IEnumerator Live(float lifetime, float smalltime, float smallSize)
    {
        yield return new WaitForSeconds(smalltime);
        transform.localScale = Vector3.one * smallSize;
        yield return new WaitForSeconds(lifetime - smalltime);
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
