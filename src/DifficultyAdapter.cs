/*
 * Destroys its GameObject when a battle begins on a difficulty its flags do not allow; it listens
 * for battle start only while enabled.
 */
using UnityEngine;

public class DifficultyAdapter : MonoBehaviour {
    public bool suprortElite;
    public bool supportNormal = true;

    void OnEnable()
    {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
    }

    void Init()
    {
        switch (SingleInstance<BattleController>.Instance.CurrentDifficulty)
        {
            case LevelDifficulty.normal:
                if (!supportNormal)
                {
                    Destroy(this.gameObject);
                }
                break;
            // Elite and solo are both governed by suprortElite; any other difficulty leaves the
            // object in place.
            case LevelDifficulty.elite:
            case LevelDifficulty.solo:
                if (!suprortElite)
                {
                    Destroy(this.gameObject);
                }
                break;
        }
    }

    void BattleController_OnBattleBegan()
    {
        Init();
    }	
}
