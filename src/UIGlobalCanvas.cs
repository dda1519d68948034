/*
 * Holds references to global UI pieces and manages stacked pop-up logs created from uiLogPrefab
 * under commonLogsPanel. ShowLog adds each created log to uiLogList and turns on a shared
 * background. RemoveFromUILogList turns the background off once the list is empty. Each log
 * carries a source object, and HideMyLog and ExistMyLog find logs by reference identity with it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;

public class UIGlobalCanvas : Singleton<UIGlobalCanvas>{

    public ScreenFaderLogic screenFader;
    public UI_LoadingPanel waitingPanel;
    public UI_LoadingPanel iapLoadingPanel;

    public LoadingPage loadingPage;

    public UIMentor uiMentor;
    public UIInterlude uiInterlude;

    public Image mask;

    public UIAuthPanel uiAuthPanel;

    public Image globalImage;
    public UI_TooltipController tooltipController;

    [Header("UI Logs Pop-up")]
    public GameObject uiLogPrefab;
    public GameObject uiLogBackground;
    public UILog sessionLog;
    public Transform commonLogsPanel;
    private List<UILog> uiLogList = new List<UILog>();

    protected UIGlobalCanvas(){}
    /// <summary>
    /// Count of all uilogs. Including sessionLog
    /// </summary>
    /// <returns></returns>
    public int GetCurrentWindownCount(){
        // sessionLog is not in uiLogList, so it adds one only while it is showing.
        int count = uiLogList.Count;
        if(sessionLog.isShowing)
            ++count;
        return count;
    }
    
    public bool RemoveFromUILogList(UILog u){
        var result = uiLogList.Remove(u);
        if(uiLogList.Count == 0){
            uiLogBackground.SetActive(false);
        }
        return result;
    }

    public bool HideMyLog(object source){
        // Only the first log whose Source is this exact object is hidden. Other logs from the same
        // source stay open.
        foreach(UILog u in uiLogList){
            if(ReferenceEquals(u.Source, source)){
                u.HideLog();
                return true;
            }
        }
        return false;
    }
    
    public bool ExistMyLog(object source){
        foreach(UILog u in uiLogList){
            if(ReferenceEquals(u.Source, source)){
                return true;
            }
        }
        return false;
    }

    public UILog ShowLog<T>(string logs, T source, bool append = false, bool pauseGame = true, bool editorOnly = true,
            bool hideCloseButton = false, bool canDisplayInBattle = false, Action onConfirmButtonClicked = null, string confirmText = "confirm",
            Action onCloseButtonClicked = null) where T : class    
    {     
        // Returns null without creating a log during battle unless canDisplayInBattle is set, or
        // whenever editorOnly is true, which is the default. Callers must handle null.
        if((GlobalGameController.GetGameStatus == GlobalGameStatus.battle) && !canDisplayInBattle){
           return null; 
        }
        if(editorOnly){
            return null;
        }
        var instance = GameObject.Instantiate(uiLogPrefab, commonLogsPanel);
        var log = instance.GetComponent<UILog>();
        
        // Marked as one of several stacked logs, as opposed to the single sessionLog.
        log.isMultipleInstance = true;
        log.ShowLog(logs, append, pauseGame, editorOnly, hideCloseButton, onConfirmButtonClicked, confirmText, onCloseButtonClicked, source);

        //background of uilogs
        uiLogBackground.SetActive(true);
        uiLogList.Add(log);

        return log; //for stacking closing functions in when closebutton is hidden
    }
}
