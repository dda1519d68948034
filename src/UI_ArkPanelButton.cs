/*
 * Drives one tab button of the ark panel bar. Pressing it opens or closes the ark, slides the
 * panel strip held by the panels handler to this button's slot, loads the matching sub-panel and
 * restyles every sibling button. Selection state lives in each button's selected flag and its
 * destinationWidth; a per-button coroutine eases the LayoutElement width toward that value.
 * selectButton is the full press path, with sounds and camera color. chooseButton is the lighter
 * path the handler calls after a swipe snaps to a slot, and it leaves opening and moving to the
 * caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_ArkPanelButton : MonoBehaviour
{
    public Sprite normalSprite, selectedSprite;
    public Image insideImage;
    public GameObject insideText;
    public float selectedMultiplier;
    /// <summary>
    /// normalOffset is overwritten in Start with the image's anchored position at startup, so any
    /// inspector value is discarded; selectedOffset is added on top of it when selected.
    /// </summary>
    public Vector2 selectedOffset, normalOffset;
    public int unselectedWidth, selectedWidth;
    public float lerpSpeed;
    public int startWidth;
    int destinationWidth;
    /// <summary>
    /// Slot index in panel units: the panels handler sits at x = panelPosition * panelWidth when
    /// this button's panel is shown, and the sub-panel array is indexed from it in reverse.
    /// </summary>
    public int panelPosition;
    public bool selected;

    LayoutElement myLayoutElement;

    float elapsedTime;
    float buttonTransitionTime = 0.2f;

    // Use this for initialization
    void Start()
    {
        destinationWidth = startWidth;
        normalOffset = insideImage.GetComponent<RectTransform>().anchoredPosition;
        myLayoutElement = GetComponent<LayoutElement>();
    }

    /// <summary>
    /// Each frame moves the preferred width a growing fraction (elapsed / 0.2 s) of the remaining
    /// gap to destinationWidth. It reads the field anew every frame, so changing destinationWidth
    /// while this runs retargets it.
    /// </summary>
    IEnumerator buttonTransition()
    {
        elapsedTime = 0.0f;

        while (elapsedTime < buttonTransitionTime)
        {
            myLayoutElement.preferredWidth = Mathf.Lerp(myLayoutElement.preferredWidth, destinationWidth, (elapsedTime / buttonTransitionTime));
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }

    public void showBundleDirectly()
    {
        selectButton();
        SingleInstance<UI_ShopTabHandler>.Instance.OnPressBundles();
    }

    public void selectButton()
    {
        // Pressing the already selected button closes the ark instead, and ends any battle-deck
        // replacement left open in the hero panel.
        if (selected)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_arkClose), false);
            SingleInstance<MapCanvas>.Instance.UIArkPanel.closeArk();
            deselectButton();
            if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null && SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.isReplacingBattleDeck)
            {
                SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.endReplacingBattleDeck();
            }
        }
        else
        {
            if (panelPosition == 2)
            {
                Singleton<GlobalGameController>.Instance.promotion_playerVisitStoreButNotBuyAmount = Singleton<GlobalGameController>.Instance.promotion_playerVisitStoreButNotBuyAmount + 1;
            }

            Camera.main.backgroundColor = SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.bgColor;


            // When the ark is closed, the strip is placed at this slot at once so it opens already
            // there; when it is open, the strip slides instead.
            if (SingleInstance<MapCanvas>.Instance.UIArkPanel.currentState == UI_ArkPanel.panelState.closed)
            {
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_arkOpen), false);
                SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.transform.localPosition = Vector3.right * panelPosition * SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.panelWidth;
            }
            else
            {
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_arkSlide), false);
            }
            SingleInstance<MapCanvas>.Instance.UIArkPanel.openArk();

            // Every sibling, this button included, is deselected first. That call also starts this
            // button's width coroutine toward the unselected width, which the later assignment of
            // selectedWidth redirects.
            foreach (UI_ArkPanelButton t in transform.parent.GetComponentsInChildren<UI_ArkPanelButton>())
            {
                t.deselectButton();
            }

            if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null && SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.isReplacingBattleDeck)
            {
                SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.endReplacingBattleDeck();
            }

            // Schedules the content of the non-current panels to be parked in the cache once the
            // ark transition time has passed.
            SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.cachePanels();

            // Panels are stored in reverse slot order. Example: with 5 panels and minPanelValue
            // -2, panelPosition 2 gives index 5 - 1 - (2 - -2) = 0, while panelPosition -2 gives
            // index 4.
            SingleInstance<MapCanvas>.Instance.UIArkPanel.panels[SingleInstance<MapCanvas>.Instance.UIArkPanel.panels.Length - 1 - (panelPosition - SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.minPanelValue)].gameObject.GetComponent<UI_ArkSubPanel>().loadPanel();

            selected = true;

            insideImage.GetComponent<RectTransform>().anchoredPosition = normalOffset + selectedOffset;
            insideText.SetActive(true);
            insideImage.transform.localScale = Vector3.one * selectedMultiplier;
            GetComponent<Image>().sprite = selectedSprite;

            // Passing false keeps any running slide and only retargets it.
            SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.startMovement(Vector3.right * panelPosition * SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.panelWidth, false);

            destinationWidth = selectedWidth;
            SingleInstance<MapCanvas>.Instance.ArkPanel_BottomPanel_Arrows.setMyParent(transform);
        }
    }

    public void deselectButton()
    {
        selected = false;
        GetComponent<Image>().sprite = normalSprite;
        insideText.SetActive(false);
        insideImage.GetComponent<RectTransform>().anchoredPosition = normalOffset;
        insideImage.transform.localScale = Vector3.one;

        destinationWidth = unselectedWidth;

        // StopAllCoroutines ends only this button's coroutines, so an earlier width transition
        // cannot fight the new one.
        StopAllCoroutines();
        StartCoroutine(buttonTransition());
    }

    /// <summary>
    /// Same selection and styling as the open branch of selectButton, but without sounds, camera
    /// color, opening the ark or moving the strip. The panels handler calls it after snapping a
    /// swipe to this slot and moves the strip itself.
    /// </summary>
    public void chooseButton()
    {
        foreach (UI_ArkPanelButton t in transform.parent.GetComponentsInChildren<UI_ArkPanelButton>())
        {
            t.deselectButton();
        }

        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockHero && SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.isReplacingBattleDeck)
        {
            SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.endReplacingBattleDeck();
        }

        SingleInstance<MapCanvas>.Instance.UIArkPanel.panels[SingleInstance<MapCanvas>.Instance.UIArkPanel.panels.Length - 1 - (panelPosition - SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.minPanelValue)].gameObject.GetComponent<UI_ArkSubPanel>().loadPanel();

        selected = true;

        insideImage.GetComponent<RectTransform>().anchoredPosition = normalOffset + selectedOffset;
        insideText.SetActive(true);
        insideImage.transform.localScale = Vector3.one * selectedMultiplier;
        GetComponent<Image>().sprite = selectedSprite;

        destinationWidth = selectedWidth;
        SingleInstance<MapCanvas>.Instance.ArkPanel_BottomPanel_Arrows.setMyParent(transform);
    }

    /// <summary>
    /// The interactable state is mirrored visually: greyscale 0 on both the button image and the
    /// inner image here, and 1 when disabled.
    /// </summary>
    public void setButtonInteractable()
    {
        GetComponent<Button>().interactable = true;
        GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
        insideImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
    }

    public void setButtonUninteractable()
    {
        GetComponent<Button>().interactable = false;
        GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
        insideImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
    }
}
