/*
 * While enabled, it subscribes to battle start and battle end. In each handler it walks the
 * current player's hero sequence and checks for the hero with ID 10002. OnDisable removes both
 * subscriptions from the static events.
 */
using UnityEngine;

public class PolarBearHeroStoryLevelScript : MonoBehaviour {
    public float polarBearSkillCooldownMultiplier = 0.5f;

    void OnEnable() {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        BattleController.OnBattleOver += BattleController_OnBattleOver;
    }

    void OnDisable() {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        BattleController.OnBattleOver -= BattleController_OnBattleOver;
    }

    void BattleController_OnBattleBegan() {
        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros) {
            if (hero.ID == 10002) {}
        }
    }

    void BattleController_OnBattleOver(int win, bool toResult) {
        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros) {
            if (hero.ID == 10002) {}
        }
    }
}
