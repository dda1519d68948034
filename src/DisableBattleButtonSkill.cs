/*
 * Hides the battle skill button each time a battle begins while this component is enabled.
 */
using UnityEngine;

public class DisableBattleButtonSkill : MonoBehaviour
{
    void OnEnable()
    {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
    }
    void OnDisable()
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
    }

    void BattleController_OnBattleBegan()
    {
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.gameObject.SetActive(false);
    }
}
