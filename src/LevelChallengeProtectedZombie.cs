/*
 * Puts a shield mask on every second ordinary enemy zombie as it activates, with more stacks at
 * higher levels. StartTracking loads the mask prefab from Resources and subscribes. Each
 * qualifying activation advances a counter, and every second one spawns the prefab from the battle
 * pool, attaches it to the zombie and adds stacks through its IShield.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeProtectedZombie", menuName = "Zombieville/LevelChallenge/LevelChallengeProtectedZombie")]
public class LevelChallengeProtectedZombie : LevelChallengeMod {
    private const string prefab_path = "Prefabs/Particles/Particle_IceMageProtectMask";
    private const int threshold = 2; // every n zombies will gain the buff
    private int index = 0;

    private GameObject prefab;

    public LevelChallengeProtectedZombie()
        : base() {
        type = LevelChallenge.Type.protectedZombie;
    }

    #region Property

    private int protectionStack {
        get {
            // This gives 1 at level 0 and 2 at level 1; the Max keeps at least one stack.
            return Mathf.Max(1 + level, 1);
        }
    }

    #endregion

    public override string GetCondition() {
        try {
            return string.Format(m_textData.description, protectionStack);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        prefab = Resources.Load<GameObject>(prefab_path);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking() {
        base.StopTracking();
        prefab = null;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    #region Event

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie) {
        // Suicide bombs, bosses and zombies outside the enemy layer return before the counter
        // moves.
        if (zombie.ZombieInstance.Name.Contains("SuicideBomb") || zombie.isBoss || !CustomMethods.HasLayer(zombie.gameObject, GlobalSettings.enemyLayer)) return;
        ++index;
        if (index >= threshold) {
            index = 0;
            try {
                var protection = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(prefab, zombie.transform.position, Quaternion.identity, SingleInstance<BattleController>.Instance.CurrentStage.transform);
                var protectionT = protection.transform;
                // The mask is reparented with worldPositionStays false, then its scale and
                // position are reset, so it sits at the zombie's origin at unit local scale.
                protectionT.SetParent(zombie.transform, false);
                protectionT.localScale = Vector3.one;
                protectionT.localPosition = Vector3.zero;
                IShield shield = protection.GetComponent<IShield>();
                shield.AddStack(protectionStack);
            } catch {
                // A missing prefab, pool or IShield ends up here and is logged as a normal
                // message, not as an error.
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                    UnityEngine.Debug.LogFormat("Failed to add mask to target zombie");
                }
            }
        }
    }

    #endregion
}
