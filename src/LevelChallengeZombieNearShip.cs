/*
 * Spawns waves of zombies in a small rectangle at a fixed offset from the ship. A coroutine on the
 * battle controller waits a fixed interval. It then waits until the stage is in play, has at least
 * 3 living zombies and has reached a new phase. Finally it spawns a random-size wave of one
 * randomly chosen zombie type, a few of them at tier 3.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeZombieNearShip : LevelChallengeMod
{
    int master_tier_chance
    {
        get
        {
            // Level 0 gives 8 and level 1 gives 15.
            return 8 + 7 * level;
        }
    }

    int amount_min
    {
        get
        {
            return 2 + 2 * level;
        }
    }

    int amount_max
    {
        get
        {
            // Waves hold 2 to 4 zombies at level 0 and 4 to 7 at level 1, since the maximum is
            // passed to Random.Range plus 1.
            return 4 + 3 * level;
        }
    }

    int interval = 50;
    // A relationship that defines where the zombies will spawn at.
    // ship position => distanceToShip => spawn point

    // between ship position and spawn point, how far away is this spawn point from ship?
    int spawnZone_distanceToShip = 8;

    // length and width determind the size of this rectangle where zombies will randomly spawn in.
    int spawnZone_length = 1;
    int spawnZone_width = 3;

    public LevelChallengeZombieNearShip ()
    {
        type = Type.zombieNearShip;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, amount_min, amount_max);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine(SingleInstance<BattleController>.Instance));
    }

    IEnumerator MainCoroutine (BattleController battleController)
    {
        // Phase of the last wave. A new wave needs CurrentPhase to exceed it, so at most one wave
        // spawns per phase.
        int lastPhase = 0;

        var waitForNextSpawn = new WaitForSeconds(interval);
        var waitForSpawnNextZombie = new WaitForSeconds(0.1f);

        string[] zombieNames = { "Farmer", "Male", "Boy" };

        while (battleController != null && battleController.CurrentBattleResult == BattleController.Result.none)
        {
            yield return waitForNextSpawn;

            while 
                (
                    battleController.CurrentBattleState != BattleController.State.inStage ||
                    battleController.CurrentStage.alivedZombies.Count < 3 ||
                    battleController.CurrentStage.CurrentPhase <= lastPhase
                )
            {
                yield return null;
            }

            lastPhase = battleController.CurrentStage.CurrentPhase;

            int amount = Random.Range(amount_min, amount_max + 1);
            // All zombies in one wave share the same name.
            var zombieName = CustomMethods.GetRandomItemFromArray(zombieNames);

            int master_tier_amount = 0;
            while (amount > 0)
            {
                amount--;
                int tier = 2;
                // Random.Range(0, 101) yields 0 to 100, so a chance of 8 picks tier 3 with
                // probability 9 in 101. No more than 2 zombies per wave get it.
                if (Random.Range(0, 101) <= master_tier_chance && master_tier_amount < 2)
                {
                    master_tier_amount++;
                    tier = 3;
                }
                // Select a position to spawn
                Vector3 spawnPosition = battleController.Ship.transform.position;
                // Integer offsets move x by -3 to 3 and z by -1 to 1. With the ship at z = 10,
                // zombies land at z 1 to 3 on a 7-by-3 grid of spots, while y stays at the ship's
                // height.
                spawnPosition.z = spawnPosition.z - spawnZone_distanceToShip;
                spawnPosition.x = spawnPosition.x + Random.Range(-spawnZone_width, spawnZone_width + 1);
                spawnPosition.z = spawnPosition.z + Random.Range(-spawnZone_length, spawnZone_length + 1);

                var zombie = Singleton<ZombiePool>.Instance.Spawn
                (
                    zombieName,
                    spawnPosition, // where
                    Quaternion.identity,
                    battleController.CurrentStage.transform,
                    1f,
                    tier
                );

                var zombieLogic = zombie.GetComponent<ZombieLogic>();
                zombieLogic.DiveUndergroundImmediatelly();
                zombieLogic.CrawlOntoGround();
                // Starts the zombie underground and has it crawl up, then calls SetActive(true) on
                // each IActive component before the stage registers it.
                ExecuteEvents.Execute<IActive>(zombie, null, (x, y) => x.SetActive(true));

                battleController.CurrentStage.AddZombie(zombie);

                // 0.1 seconds pass between zombies of one wave.
                yield return waitForSpawnNextZombie;
            }
        }
    }
}
