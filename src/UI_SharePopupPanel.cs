/*
 * Shows or hides a share popup by switching its background and foreground objects together,
 * calling an empty `initPanel` on show.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;

public class UI_SharePopupPanel : MonoBehaviour {

    public GameObject background, foreground;

    public void initPanel()
    {

    }
    
    #region showPanel/ hidePanel
    public void showPanel()
    {
        background.SetActive(true);
        foreground.SetActive(true);
        this.initPanel();
    }

    public void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
    }
    #endregion
}
