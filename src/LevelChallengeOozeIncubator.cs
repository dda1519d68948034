/*
 * Spawns ooze ground surfaces on the current stage in timed waves and makes enemies crawl out of
 * them. StartTracking picks the poison or slow ooze prefab, starts a wave loop on the battle
 * controller and listens for activated ground surfaces. Each activated poison or slow ooze surface
 * then runs its own loop, spawning a random enemy at its position after random delays until it
 * deactivates. Both loops wait while the stage is not in play or zombie behaviour is paused, and
 * until enough zombies are alive.
 */
using System.Collections; 
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class LevelChallengeOozeIncubator : LevelChallengeMod
{
    /// <summary>
    /// Level 0 gives 60 seconds between ooze waves and level 1 gives 45.
    /// </summary>
    int ooze_appear_interval => 60 - 15 * level;

    int ooze_amount_min => 2 + 2 * level;

    /// <summary>
    /// Level 0 spawns 2 to 4 oozes per wave and level 1 spawns 4 to 6. Callers add 1 to the maximum
    /// because integer Random.Range excludes it.
    /// </summary>
    int ooze_amount_max => 4 + 2 * level;

    GameObject ooze_prefab;
    int ooze_lifeTime = 12;

    int delay_min => 4 - level;
    /// <summary>
    /// Level 0 waits 4 to 7 seconds between enemies from one ooze, and level 1 waits 3 to 6.
    /// </summary>
    int delay_max => 7 - level;
    
    public LevelChallengeOozeIncubator ()
    {
        type = Type.oozeIncubator;
    }

    string[] enemyNames = { "Male", "Farmer", "Boy", "Ranger", "Warrior01" };

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, delay_min, delay_max, ooze_appear_interval);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        GroundSurfaceObject.OnGroundSurfaceActivated += OnGroundSurfaceActivated;

        // Random.Range(0, 2) returns 0 or 1, giving each prefab an even chance.
        string prefabName = Random.Range(0, 2) >= 1 ? "Prefabs/Items/item_ooze_poison" : "Prefabs/Items/item_ooze_slow";
        ooze_prefab = Resources.Load<GameObject>(prefabName);

        // Start coroutine.
        if (ooze_prefab != null) SingleInstance<BattleController>.Instance.StartCoroutine(SpawnOozeCoroutine());
    }

    public override void StopTracking()
    {
        base.StopTracking();

        GroundSurfaceObject.OnGroundSurfaceActivated -= OnGroundSurfaceActivated;
    }

    void OnGroundSurfaceActivated (GroundSurfaceObject surface)
    {
        // Reacts to any activated poison or slow ooze surface, not only the ones spawned here.
        if (surface is GroundSurfaceOozePoison || surface is GroundSurfaceOozeSlow)
        {
            surface.StartCoroutine(SpawnEnemyOnOoze(surface));
        }
    }

    IEnumerator SpawnOozeCoroutine ()
    {
        BattleController battleController = SingleInstance<BattleController>.Instance;

        // Created once, so the interval read when the loop starts is used for every wave.
        var waitForNextSpawn = new WaitForSeconds(ooze_appear_interval);

        while (battleController != null && battleController.CurrentBattleResult == BattleController.Result.none)
        {
            yield return waitForNextSpawn;

            while (battleController.CurrentBattleState != BattleController.State.inStage || battleController.PauseZombieBehavior)
            {
                yield return null;
            }

            LevelLogic stage = battleController.CurrentStage;
            if (stage == null) yield break;
            while (stage.alivedZombies.Count < 2) yield return null;

            int amount = Random.Range(ooze_amount_min, ooze_amount_max + 1);
            for (int i = 0; i < amount; i++)
            {
                StageCoordinatePoint randomPoint = CustomMethods.GetRandomItemFromList
                (
                    stage.MyStageArea.pointList, 
                    p => p.HasMode(StageModeMask.enemyCanAttack)
                );
                if (randomPoint != null)
                {
                    Vector3 position = randomPoint.position;
                    position.y = 0;
                    // Placed at ground level because y is zeroed, parented to the stage, and given
                    // a 12-second lifetime through IGroundSurface.
                    GameObject ooze = battleController.gameObjectPool.Spawn(ooze_prefab, position, Quaternion.identity, stage.transform);
                    ooze.GetComponent<IGroundSurface>().SetTime(ooze_lifeTime);
                }
                yield return null;
            }
        }
    }

    IEnumerator SpawnEnemyOnOoze (GroundSurfaceObject surface)
    {
        BattleController battleController = SingleInstance<BattleController>.Instance;

        while (surface != null && surface.IsActivated)
        {
            yield return new WaitForSeconds(Random.Range(delay_min, delay_max + 1));

            while (battleController.CurrentBattleState != BattleController.State.inStage || battleController.PauseZombieBehavior)
            {
                yield return null;
            }
            LevelLogic stage = battleController.CurrentStage;
            if (stage == null) yield break;
            while (stage.alivedZombies.Count < 3 || stage.alivedZombies.Count >= 20) yield return null;
            // The waits sit outside the try because C# forbids yield return inside a try block
            // that has a catch clause.
            try
            {
                StageArea stageArea = stage.MyStageArea;

                StageCoordinatePoint stagePoint = stageArea.GetCoordinatePointFromWorldPosition(surface.transform.position);
                // This break leaves the outer while loop. It ends this ooze's loop for good when
                // its position maps to no point, or to one where enemies cannot attack.
                if (stagePoint == null || !stagePoint.HasMode(StageModeMask.enemyCanAttack)) break;

                string enemyName = CustomMethods.GetRandomItemFromArray(enemyNames);
                Vector3 position = stagePoint.position;
                position.y = 0;

                GameObject enemy = Singleton<ZombiePool>.Instance.Spawn
                (
                    enemyName,
                    position,
                    Quaternion.identity,
                    stage.transform,
                    1f,
                    2,
                    ElementRelation.GetRandomElement()
                );

                ZombieLogic zombieLogic = enemy.GetComponent<ZombieLogic>();
                // Sends the enemy underground at once and then has it crawl onto the ground.
                // ExecuteEvents then calls SetActive(true) on each IActive component of its
                // GameObject.
                zombieLogic.DiveUndergroundImmediatelly();
                zombieLogic.CrawlOntoGround();
                ExecuteEvents.Execute<IActive>(enemy, null, (x, y) => x.SetActive(true));

                stage.AddZombie(enemy);
            }
            catch
            {
                // A failed spawn is only logged, and only when medium gameplay logging is enabled;
                // the loop then carries on with the next delay.
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                    Debug.LogErrorFormat("Failed to spawn an enemy from ooze.");
            }
        }
    }
}
