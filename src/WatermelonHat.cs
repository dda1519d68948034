using UnityEngine;

/// <summary>
/// A hat that carries a bomb on a zombie's head. When the carrier dies the hat lets the bomb go,
/// and the hat goes back to the pool.
/// </summary>
public class WatermelonHat : MonoBehaviour
{
    GameObject bomb;
    DamagableLogic carrierDamagable;

    public void InstallBomb(GameObject carrier, GameObject _bomb, DamagableLogic _carrierDamagable, Transform hatAnchor)
    {
        bomb = _bomb;
        carrierDamagable = _carrierDamagable;
        transform.SetParent(hatAnchor, false);
        transform.localPosition = Vector3.zero;
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
        DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
    }

    void OnDisable()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
    }

    void DamagableLogic_OnDamagableObjectDie(DamagableLogic damagable)
    {
        if (damagable != carrierDamagable)
        {
            return;
        }
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
        if (bomb != null && bomb.transform.parent != null)
        {
            bomb.transform.SetParent(null, true);
        }
        bomb = null;
        carrierDamagable = null;
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
