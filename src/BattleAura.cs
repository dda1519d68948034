using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An aura around its holder: initialDelay seconds after it starts, and then every interval, it
/// gives battleEffect to everything in targetLayer within radius, until Stop.
/// </summary>
public class BattleAura : MonoBehaviour
{
    public float initialDelay = 1f;
    public float interval = 5f;
    public float radius = 5f;
    public LayerMask targetLayer = GlobalSettings.enemyLayer;
    public BattleEffectName battleEffect;
    public BattleEffect.BasicParam effectParam;

    /// <summary>
    /// Started in Start, so an initialDelay set right after Instantiate is used.
    /// </summary>
    private void Start()
    {
        StartCoroutine(AuraCoroutine());
    }

    public void Stop()
    {
        StopAllCoroutines();
    }

    private IEnumerator AuraCoroutine()
    {
        yield return new WaitForSeconds(initialDelay);
        while (battleEffect != BattleEffectName.none)
        {
            Collider[] colliders = Physics.OverlapSphere(transform.position, radius, targetLayer);
            for (int i = 0; i < colliders.Length; i++)
            {
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(battleEffect, effectParam, null);
                if (effect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(colliders[i].gameObject, null, (x, y) => x.Add(effect));
                }
            }
            yield return new WaitForSeconds(interval);
        }
    }
}
