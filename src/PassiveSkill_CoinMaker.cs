/*
 * Once a battle has begun, listens for pinball hits. When the ball hits a zombie, it may drop
 * coins at the hit point, as long as the battle's gold allowance is still positive. From level 5
 * it may also drop a single gem while this component exists, with a chance that grows by 0.01
 * after each failed roll. OnDisable unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PassiveSkill_CoinMaker : PassiveSkill
{
    /// <summary>
    /// Gold per drop is 3 at level 1, 4 at levels 2-3, and 5 at levels 4 to 10; any other level
    /// gives 0.
    /// </summary>
    private int dropAmount { get { switch (level) { case 1: return 3; case 2: return 4; case 3: return 4; case 4: return 5; case 5: return 5; case 6: return 5; case 7: return 5; case 8: return 5; case 9: return 5; case 10: return 5; default: return 0; } } }
    /// <summary>
    /// At level 1 the chance is 0.15, and from level 5 on it stays at 0.35.
    /// </summary>
    private float probability { get { return 0.1f + 0.05f * Mathf.Min(5, level); } } // 5% per skill level, capped at 35%

    public GameObject coinPrefab;

    public bool activeSuperdustRateBoost { get { return level >= 6; } }
    public float superdustDropMultiplier { get { switch (level) { case 6: return 1.5f; case 7: return 2f; case 8: return 2.5f; case 9: return 3f; case 10: return 6f; default: return 1f; } } }

    public GameObject gemPrefab;
    private float gemp = -0.2f;
    bool hasDropGem;
    bool activeDropGem { get { return level >= 5; } }

        void OnEnable () {
        StartCoroutine(DelayStart());
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if (target.GetComponent<ZombieLogic>() != null) {
            if (Random.Range(0f, 1f) < probability && BattleController.Instance.MaxDroppableAmount_gold > 0) {
                GameObject item = BattleController.Instance.gameObjectPool.Spawn(coinPrefab, hitPosition);
                item.GetComponent<CollectiveItem>().OnDrop(dropAmount);
                // The allowance drops by the full amount, so it can go below zero, after which the
                // check above blocks further coin drops.
                BattleController.Instance.MaxDroppableAmount_gold -= dropAmount;
            }

            if (!hasDropGem && activeDropGem && BattleController.Instance.MaxDroppableAmount_gem > 0) {
                if (Random.Range(0f, 1f) < gemp )
                {
                    GameObject item = BattleController.Instance.gameObjectPool.Spawn(gemPrefab, hitPosition);
                    item.GetComponent<CollectiveItem>().OnDrop();
                    BattleController.Instance.MaxDroppableAmount_gem -= 1;
                    hasDropGem = true;
                }
                else { gemp += 0.01f; }
            }
        }

    }

    private void OnDisable()
    {
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }

    IEnumerator DelayStart() {
        yield return new WaitUntil(() => BattleController.Instance.IsBattleBegan);
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
    }
}
