/*
 * Counts the deaths of enemy-layer objects that are not tagged as zombies. On every threshold-th
 * death it spawns a slowing ooze ground object at the object's feet, using a prefab from
 * Resources. StartTracking loads the prefab and subscribes only if it loaded, and StopTracking
 * clears it and unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeDeathRattleOoze", menuName = "Zombieville/LevelChallenge/LevelChallengeDeathrattleOoze")]
public class LevelChallengeDeathRattleOoze : LevelChallengeMod {
    private const string prefab_path = "Prefabs/Items/item_ooze_slow";
    GameObject prefab;
    private int index = 0;

    public LevelChallengeDeathRattleOoze()
        : base() {
        type = LevelChallenge.Type.deathrattleooze;
    }

    #region Property

    private int threshold {
        get {
            // The threshold is 5 minus 2 per level, never below 2: level 0 gives 5, level 1 gives
            // 3, and level 2 and above give 2.
            return Mathf.Max(5 - level * 2, 2);
        }
    }

    private int ooze_duration {
        get {
            // This is the value passed to GroundSurfaceObject.SetTime: 20 at level 0 and 25 at
            // level 1.
            return 20 + 5 * level;
        }
    }

    #endregion

    public override void StartTracking() {
        base.StartTracking();
        index = 0;

        prefab = Resources.Load<GameObject>(prefab_path);

        // Without a prefab there is nothing to spawn, so the death handler is never attached.
        if (prefab == null) return;

        DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
    }

    public override void StopTracking() {
        base.StopTracking();
        prefab = null;
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
    }


    private void DeathRattle(GameObject target) {
        if (target == null || !CustomMethods.HasLayer(target, GlobalSettings.enemyLayer) || target.CompareTag(GlobalSettings.tag_zombie)) return;
        ++index;
        if (index >= threshold) {
            index = 0;
            var position = target.transform.position;
            // The height is set to y = 0 so the ooze lies on the ground plane under the dead
            // object.
            position.y = 0;
            try {
                var damazewave = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(prefab, position);
                damazewave.GetComponent<GroundSurfaceObject>().SetTime(ooze_duration);
            } catch {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                    UnityEngine.Debug.LogErrorFormat("Failed to spawn a ooze instance.");
                }
            }
        }
    }

    #region Event

    private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender) {
        DeathRattle(sender.gameObject);
    }

    #endregion
}
