/*
 * When a damagable object disappears, rolls a chance that grows with level. On success, for an
 * ordinary zombie while other zombies are still alive, it spawns a suicide bomb just above the
 * zombie, activates it, aims it at the ship and throws it forward. The bomb copies the dead
 * zombie's tier and element when the zombie has them.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New LevelChallengeSpawnBombOnZombieDeath", menuName = "Zombieville/LevelChallenge/LevelChallengeSpawnBombOnZombieDeath")]
public class LevelChallengeSpawnBombOnZombieDeath : LevelChallengeMod {

    public LevelChallengeSpawnBombOnZombieDeath() {
        type = LevelChallenge.Type.spawnBombOnZombieDeath;
    }

    #region Property

    private float chance {
        get {
            // The chance is 0.2 at level 0, 0.5 at level 1 and 0.8 at level 2. From level 3 it
            // exceeds 1, so every roll succeeds.
            return 0.2f + level * 0.3f;
        }
    }

    #endregion

    public override string GetCondition() {
        try {
            return string.Format(m_textData.description, chance * 100);
        } catch {
            return base.GetCondition();
        }
    }

    public override void StartTracking() {
        base.StartTracking();

        DamagableLogic.OnDamagableObjectDisappear += DamagableLogic_OnDamagableObjectDisappear;
    }

    public override void StopTracking() {
        base.StopTracking();

        DamagableLogic.OnDamagableObjectDisappear -= DamagableLogic_OnDamagableObjectDisappear;
    }

    #region Event

    private void DamagableLogic_OnDamagableObjectDisappear(DamagableLogic damagable) {
        bool trigger = UnityEngine.Random.Range(0f, 1f) < chance;
        if (!trigger) return;
        if (damagable is DamagableZombieLogic) {
            // A bomb is added only while more than one zombie is alive on the stage.
            if (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count > 1) {
                DamagableZombieLogic logic = (DamagableZombieLogic)damagable;
                var zombie = logic.GetClassInstance();
                // Excluding SuicideBomb stops a bomb's own disappearance from spawning another
                // bomb.
                if (zombie != null && zombie is Zombie && zombie.Name != "SuicideBomb") {
                    int tier = 1;
                    ElementType element = ElementType.Fire;
                    var evolvable = logic.GetComponent<IEvolvable>();
                    var elemental = logic.GetComponent<IElemental>();
                    if (elemental != null) element = elemental.GetElement();
                    // Tier 1 and the fire element are used when the zombie lacks IEvolvable or
                    // IElemental.
                    if (evolvable != null) tier = evolvable.Tier;

                    // The bomb spawns one unit up, under the same parent, rotated to face from the
                    // zombie toward ShipStim.
                    var bomb = Singleton<ZombiePool>.Instance.Spawn("SuicideBomb", damagable.transform.position + Vector3.up, Quaternion.LookRotation(SingleInstance<BattleController>.Instance.ShipStim.transform.position - damagable.transform.position, Vector3.up), damagable.transform.parent, 1f, tier, element);
                    if (bomb != null) {
                        ExecuteEvents.Execute<IActive>(bomb.gameObject, null, (x, y) => {
                            x.SetActive(true);
                        });
                        ExecuteEvents.Execute<IAttackable>(bomb.gameObject, null, (x, y) => {
                            x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
                        });
                        // Acceleration mode ignores the bomb's mass, so every bomb gets the same
                        // push forward and up.
                        bomb.GetComponent<Rigidbody>().AddForce((Vector3.forward + Vector3.up) * 100, ForceMode.Acceleration);
                    }
                }
            }
        }
    }

    #endregion
}
