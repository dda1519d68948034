/*
 * Debug control for jumping forward to a given stage. The input field stores the typed number when
 * editing ends, and the button asks the battle controller to go to that stage if it lies ahead of
 * the current one.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugPassLevelLogic : MonoBehaviour {

    /// <summary>
    /// Holds the stage to jump to, or -1 if the last entry was not a number. It starts at 0 before
    /// any edit.
    /// </summary>
    int level;
    Button btn;
    InputField inputField;

    void Awake()
    {
        inputField = GetComponentInChildren<InputField>();
        btn = GetComponent<Button>();

        inputField.onEndEdit.AddListener((string _lvl)=> { SetLevel(_lvl); } );
        btn.onClick.AddListener(() => { GoToLevel(); });
    }
	
    void SetLevel(string _lvl)
    {
        if (!int.TryParse(_lvl, out level))
            level = -1;
    }
    void GoToLevel()
    {
        if (level != -1)
        {
            // The target must be after the current stage and below the total count. With current
            // stage 3 of 10, only 4 through 9 are accepted; anything else does nothing.
            if(level >SingleInstance<BattleController>.Instance.CurrentStageId &&
                level < SingleInstance<BattleController>.Instance.TotalStageNum)
                SingleInstance<BattleController>.Instance.GoToCertainStage(level);
        }
    }
}
