/*
 * Gives each zombie one escape from a lethal hit. A callback that runs before zombie damage spots
 * a hit at or above current HP, then leaves the zombie at 1 HP, invulnerable, fainted and cleared
 * of purgeable outside effects. zombieList records which zombies have used their escape, and the
 * death event removes them so a later life can use it again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeImmortal", menuName = "Zombieville/LevelChallenge/LevelChallengeImmortal")]
public class LevelChallengeImmortal : LevelChallengeMod {
    private List<GameObject> zombieList;

    public LevelChallengeImmortal()
        : base() {
        type = LevelChallenge.Type.immortal;
    }

    #region Property

    private int duration {
        get {
            // This value is passed to EnterInvulnerable: 2 at level 0 and 3 at level 1.
            return 2 + level;
        }
    }

    #endregion

    public override string GetCondition() {
        try {
            return string.Format(m_textData.description, duration);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();
        zombieList = new List<GameObject>(30);
        DamagableZombieLogic.beforeZombieDamagedCallbackList.Add(DamagableZombieLogic_BeforeZombieDamaged);
        DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
    }

    public override void StopTracking() {
        base.StopTracking();
        DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(DamagableZombieLogic_BeforeZombieDamaged);
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
    }

    #region Event

    private void DamagableZombieLogic_BeforeZombieDamaged(DamagableZombieLogic zombie, ref CalculatedDamageData damageData) {
        // The Contains check limits this to one save per zombie life. Suicide bombs are matched by
        // name, ignoring case.
        if (!zombieList.Contains(zombie.gameObject) && damageData.damage >= zombie.CurrentHP && !CustomMethods.ContainsString(zombie.name, "SuicideBomb", System.StringComparison.OrdinalIgnoreCase)) {
            zombieList.Add(zombie.gameObject);
            zombie.EnterInvulnerable(duration);
            zombie.CurrentHP = 1;
            ExecuteEvents.Execute<IFaintable>(zombie.gameObject, null, (x, y) => {
                // This is integer division: a duration of 2 or 3 both give a faint of 1, and a
                // duration of 4 gives 2.
                x.EnterFaint(duration / 2);
            });
            ExecuteEvents.Execute<IEffectable>(zombie.gameObject, null, (x, y) => {
                // Effects that can be purged and whose sender is missing or is not a Zombie are
                // removed. Effects sent by zombies stay.
                x.KillAll(be => (be.Sender == null || !(be.Sender is Zombie)) && be.canBePurged);
            });
        }
    }

    private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender) {
        if (CustomMethods.HasLayer(sender.gameObject, GlobalSettings.enemyLayer)) {
            zombieList.Remove(sender.gameObject);
        }
    }

    #endregion
}
