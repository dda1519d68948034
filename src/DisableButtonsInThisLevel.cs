/*
 * Hides the reload and skill battle buttons on one specific stage. The buttons are looked up once
 * on wake. When a stage starts, the buttons chosen by the two flags are deactivated, but only if
 * the starting stage number equals LevelID.
 */
using UnityEngine;

public class DisableButtonsInThisLevel : MonoBehaviour, ILevelID {
    public bool disableReloadButton;
    public bool disableSkillButton;

    BattleButtonReload reloadButton;
    BattleButtonSkill skillButton;

    void Awake (){
        // FindObjectOfType returns only active objects, so a button that is inactive at wake is
        // never found, and hiding it is skipped.
        reloadButton = UnityEngine.GameObject.FindObjectOfType<BattleButtonReload>();
        skillButton = UnityEngine.GameObject.FindObjectOfType<BattleButtonSkill>();
    }
    
    void OnEnable(){
        BattleController.OnStageStart += Handle_GameController_OnLevelStart;
    }

    void OnDisable(){
        BattleController.OnStageStart -= Handle_GameController_OnLevelStart;
    }

    void Handle_GameController_OnLevelStart ( int curLevel ){
        // LevelID defaults to 0 until something assigns it through ILevelID.
        if ( LevelID != curLevel) return;
        HideButton();
    }
    
    public void HideButton()
    {
        if (disableReloadButton && reloadButton != null)
            reloadButton.gameObject.SetActive(false);
        if (disableSkillButton && skillButton != null)
            skillButton.gameObject.SetActive(false);
    }

    #region ILevelID implementation
    /// <summary>
    /// Set from outside through the ILevelID interface; this class never assigns it.
    /// </summary>
    public int LevelID { get; set; }
    #endregion
}
