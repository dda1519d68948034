/*
 * Drives a settings popup whose controls read from and write to the current player's save data and
 * the global game controller. Each `showPanel` first shows the base panel, then `initPanel` brings
 * every control in line with stored state: sound toggles, language, graphics and shadow dropdowns,
 * the account-link button, the battle-info label and the build number. Sound presses flip the
 * saved mute flags and swap which of the paired mute and unmute objects is visible. Toggling
 * background music also raises the static `onBGMToggled` event so listeners elsewhere can react.
 * Dropdown indexes map straight onto enum values, so option order must match enum order.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UI_SettingsPopupPanel : UI_Panel
{

    public UnityEngine.GameObject preloadOnButton;

    public UnityEngine.GameObject preloadOffButton;

    [Header("Sound Buttons")]
    public GameObject muteSFXButton;
    public GameObject muteBGMButton, unmuteSFXButton, unmuteBGMButton;
    

    public Dropdown qualityDropdown;
    public Dropdown languageDropdown;
    public Dropdown shadowDropdown;

    public Button linkFullAccountButton;

    public Button battleInfoButton;
    public TMPro.TextMeshProUGUI battleInfoText;

    public Text buildnumber;
    
    public delegate void OnBGMToggled();
    /// <summary>
    /// Static, so subscribers hear every toggle from any instance of this panel. It is only raised
    /// when at least one handler is attached.
    /// </summary>
    public static event OnBGMToggled onBGMToggled;

    public void initPanel()
    {
        setSFXButton();
        setBGMButton();

        languageDropdown.value = getDropdownValue();
        languageDropdown.onValueChanged.AddListener(OnLanguageValueChanged);

        qualityDropdown.value = getQualityDropdownValue();
        qualityDropdown.onValueChanged.AddListener(OnQualityValueChanged);
        UIStatic.UpdateTheLanguageOfDropDown(qualityDropdown);

        shadowDropdown.value = getShadowDropdownValue();
        shadowDropdown.onValueChanged.AddListener(OnShadowValueChanged);
        UIStatic.UpdateTheLanguageOfDropDown(shadowDropdown);

        //check whether this account is full account or not..
        linkFullAccountButton.gameObject.SetActive(true);
        // The link button starts visible and is hidden in offline mode or once a username is
        // saved.
        if (GlobalGameController.Instance.offlineMode) linkFullAccountButton.gameObject.SetActive(false);
        if (!string.IsNullOrEmpty(GlobalGameController.Instance.CurrentPlayer.metaInfo.savedUsername)) linkFullAccountButton.gameObject.SetActive(false);

        SetBattleInfoButton();
        buildnumber.text = Application.version;
    }

    #region showPanel/ hidePanel
    /// <summary>
    /// The base panel is shown before `initPanel`, so the controls are refreshed every time the
    /// popup opens.
    /// </summary>
    public void showPanel()
    {
        base.showPanel();
        initPanel();
    }

    public void hidePanel()
    {
        base.hidePanel();
    }
    #endregion

    #region affection on Graphics
    public void SetHighGraphicQuality()
    {
        GlobalGameController.Instance.SetGraphicQuality(GlobalGameController.GraphicQuality.high);
    }
    public void SetLowGraphicQuality()
    {
        GlobalGameController.Instance.SetGraphicQuality(GlobalGameController.GraphicQuality.low);
    }
    #endregion

    #region affect on Sounds/ Music
    public void pressSFXButton()
    {
        GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.muteSFX = !GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.muteSFX;
        setSFXButton();
    }
    public void pressBGMButton()
    {
        GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.muteBGM = !GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.muteBGM;
        if (UI_SettingsPopupPanel.onBGMToggled != null) UI_SettingsPopupPanel.onBGMToggled();
        setBGMButton();
    }
    /// <summary>
    /// Exactly one of each mute and unmute pair is active. The unmute object shows while sound is
    /// muted.
    /// </summary>
    public void setSFXButton()
    {
        if (GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.muteSFX)
        {
            muteSFXButton.SetActive(false);
            unmuteSFXButton.SetActive(true);
        }
        else
        {
            muteSFXButton.SetActive(true);
            unmuteSFXButton.SetActive(false);
        }
    }

    public void setBGMButton()
    {
        if (GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.muteBGM)
        {
            muteBGMButton.SetActive(false);
            unmuteBGMButton.SetActive(true);
        }
        else
        {
            muteBGMButton.SetActive(true);
            unmuteBGMButton.SetActive(false);
        }
    }
    #endregion

    #region Set Battle Info
    void SetBattleInfoButton()
    {
        if (GlobalGameController.Instance.CurrentPlayer.metaInfo.showDetailedBattleInfo)
        {
            battleInfoText.text = TextDatabase.Instance.uielementData.hideBattleInfo;
        }
        else
        {
            battleInfoText.text = TextDatabase.Instance.uielementData.showBattleInfo;
        }
    }
    #endregion

    #region  Language / Quality / ShadowQuality
    /// <summary>
    /// The dropdown index is cast to `Language`, so option order must follow that enum. Picking the
    /// language already saved returns early and avoids a reload.
    /// </summary>
    public void OnLanguageValueChanged(int index)
    {
        //if it's the same language don't do anything
        if (index == getDropdownValue()) return;

        GlobalGameController.Instance.CurrentPlayer.metaInfo.language = (Language)index;
        //load new languages
        GlobalGameController.Instance.StartCoroutine(TextDatabase.Instance.Init(GlobalGameController.Instance.CurrentPlayer.metaInfo.language));
        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeOutAndLoadScene("MapCore", 0.5f);
    }

    public void OnQualityValueChanged(int index)
    {
        //clamp value to either full or floor if glitched (based on graphic quality enum)
        index = Mathf.Clamp(index, 0, 2);
        GlobalGameController.GraphicQuality newQuality = (GlobalGameController.GraphicQuality)index;
        GlobalGameController.Instance.SetGraphicQuality(newQuality);
    }
    public void OnShadowValueChanged(int index)
    {
        //clamp value to either full or floor if glitched (based on graphic quality enum)
        index = Mathf.Clamp(index, 0, 2);
        GlobalGameController.ShadowQuality newQuality = (GlobalGameController.ShadowQuality)index;
        // Shadow quality goes into a static field on the controller, where graphics quality goes
        // through `SetGraphicQuality`.
        GlobalGameController.MyShadowQuality = newQuality;
    }

    #endregion

    #region Press Buttons
    public void PressBattleInfoButton()
    {
        // Flips the saved flag, then relabels the button so it names the action the next press
        // will take.
        bool lastState = (GlobalGameController.Instance.CurrentPlayer.metaInfo.showDetailedBattleInfo);
        GlobalGameController.Instance.CurrentPlayer.metaInfo.showDetailedBattleInfo = !lastState;
        SetBattleInfoButton();
    }
    #endregion

    #region Value Change Functions
    public int getDropdownValue()
    {
        return (int)GlobalGameController.Instance.CurrentPlayer.metaInfo.language;
    }

    /// <summary>
    /// Opens the auth panel with its full-account section, then closes this popup.
    /// </summary>
    public void OnLinkFullAccountButtonClicked()
    {
        Singleton<UIGlobalCanvas>.Instance.uiAuthPanel.ShowPanel();
        Singleton<UIGlobalCanvas>.Instance.uiAuthPanel.fullAccountPanel.SetActive(true);
        hidePanel();
    }

    public int getQualityDropdownValue()
    {
        GlobalGameController.GraphicQuality quality = GlobalGameController.graphicQuality;
        return (int)quality;
    }

    public int getShadowDropdownValue()
    {
        GlobalGameController.ShadowQuality quality = GlobalGameController.MyShadowQuality;
        return (int)quality;
    }
    #endregion

}
