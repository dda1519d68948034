/*
 * Dialog for resetting one quest item, offering a gem payment at QUEST_REFRESH_COST or a video ad.
 * Both buttons forward to the UI_QuestItem given to init, so init must run before either can be
 * pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_QuestResetPanel : UI_Panel 
{
    [Header("Reference")]
    public Text textDescription;
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI priceText;
    public Image priceImage;
    public Button videoButton;

    /// <summary>
    /// Set by init; both reset buttons forward to it.
    /// </summary>
    UI_QuestItem questItemRef;

    public void init(UI_QuestItem ui_qItem)
    {
        questItemRef = ui_qItem;
        textDescription.text = string.Format(TextDatabase.Instance.uielementData.missionResetDescription, GlobalSettings.QUEST_REFRESH_COST);

        // set up the price on button
        PlayFabManager.Instance.setTextPrice(priceText, priceImage, GlobalSettings.QUEST_REFRESH_COST, "GM");

        // if the Ad is turned on in GlobalGameController
        if (GlobalGameController.Instance.enableAds)
        {
            // The true argument also collects images on inactive children.
            UIToggleImageGreyScale[] toggleImages = videoButton.GetComponentsInChildren<UIToggleImageGreyScale>(true);
            // if Ad is ready
            if (UnityAdManager.Instance.IsReady)
            {
                videoButton.interactable = true;
                foreach (UIToggleImageGreyScale uiImage in toggleImages)
                {
                    uiImage.SetGreyScale(0);
                }
            }
            // if the Ad is not ready
            else
            {
                // With ads on but none ready, the video button is disabled, greyed, and gets a
                // tooltip saying so.
                videoButton.interactable = false;
                foreach (UIToggleImageGreyScale uiImage in toggleImages)
                {
                    uiImage.SetGreyScale(1);
                }

                // An existing tooltip handler is reused, so calling init again does not add a
                // second one.
                UI_TooltipHandler tooltipAnchor = videoButton.GetComponent<UI_TooltipHandler>();

                if (tooltipAnchor == null)
                {
                    tooltipAnchor = videoButton.gameObject.AddComponent<UI_TooltipHandler>();
                }

                tooltipAnchor.tooltipText = TextDatabase.Instance.uielementData.error_video_notReady;
            }
        }
        else
        {
            // With ads off, the video button is hidden entirely.
            videoButton.gameObject.SetActive (false);
        }
    }

    public void onPressVideoAd()
    {
        questItemRef.onVideoResetButtonPressed();
    }

    public void onPressGemReset()
    {
        questItemRef.onGemReset();
    }

    /// <summary>
    /// Declared with new, so a call made through a UI_Panel reference runs the base Show and skips
    /// the title text.
    /// </summary>
    public new void Show()
    {
        showPanel();
        titleText.text = TextDatabase.Instance.uielementData.missionResetTitle;
    }

    public void Close()
    {
        hidePanel();
    }
}
