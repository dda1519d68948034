/*
 * Guides the player through assigning a powerup on the prebattle panel. It spotlights the first
 * hero's powerup button and waits for a click, then keeps the selection panel open until a powerup
 * is replaced. After that it praises the player and waits for a tap. Two flags set by the click
 * and replace callbacks drive the WaitUntil steps of one coroutine, which starts from OnEnable
 * only when RunTutorial passes. CompleteTutorial hides the UI and saves the setupPowerup flag, and
 * so does an empty deck list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SetupPowerupTutorial : MonoBehaviour
{
    // link
    public UI_PrebattlePanelScript ui_prebattle_panel;
    /// <summary>
    /// Fetched in OnEnable before the RunTutorial check. The focus helper registers it, and its
    /// listeners are all removed after the click.
    /// </summary>
    private Button replaceButton;
    /// <summary>
    /// Assigned only after the powerup button is clicked, so OnDisable can find it still null.
    /// </summary>
    private UI_PowerupSelectionPanel ui_puSelection_panel;

    private Button puButton;

    // flags
    private bool isPuButtonClicked = false;
    /// <summary>
    /// Also tells OnDisable whether the replace callback and the panel lock are still in place.
    /// </summary>
    private bool isPuReplaced = false;

    // settings
    public int screenFocusSize = 400;

    protected virtual void OnEnable()
    {
        replaceButton = SingleInstance<UI_CanvasOverlay>.Instance.replaceButton;

        if (RunTutorial(Singleton<GlobalGameController>.Instance.CurrentPlayer) == false)
        {
            return;
        }

        StartCoroutine(StartTutorialCoroutine());
    }

    /// <summary>
    /// If the component is disabled between the click and the replacement, this removes the
    /// callback and lets the panel hide again.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (ui_puSelection_panel != null && isPuReplaced == false)
        {
            ui_puSelection_panel.delegateOnPowerupReplaced -= OnPowerupReplaced;
            ui_puSelection_panel.canHidePanel = true;
        }

        Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
    }

    protected virtual IEnumerator StartTutorialCoroutine()
    {
        SingleInstance<UITutorialScreenMask>.Instance.Show();

        // Waits one frame before the deck list is read.
        yield return null;

        List<GameObject> battleDeckList = ui_prebattle_panel.battleDeckList;

        // With no decks the tutorial is marked complete, so it will not run again.
        if (battleDeckList == null || battleDeckList.Count == 0)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Error: there is no battleDeck in prebattle panel. Auto complete setup pu tutorial.");
            }

            CompleteTutorial();
            yield break;
        }
         
        GameObject firstHeroDeck = battleDeckList[0];
        // Always targets the powerup button of the first deck entry.
        puButton = firstHeroDeck.GetComponent<UI_Ark_HeroButton>().powerUpButton;

        UIStatic.FocusMapUIButtonAndRegisterReplaceButton(puButton, replaceButton, screenFocusSize);
        replaceButton.gameObject.SetActive(true);

        Singleton<UIGlobalCanvas>.Instance.uiMentor.ResetPosition();
        Singleton<UIGlobalCanvas>.Instance.uiMentor.Say(Singleton<TextDatabase>.Instance.dialogData.tutorial_setupPoweurpInPrebattle_intro);

        puButton.onClick.AddListener(OnPowerupButtonClicked);

        yield return new WaitUntil(() => isPuButtonClicked);

        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
        // RemoveAllListeners clears every listener on the shared replace button, not only the one
        // registered here.
        replaceButton.onClick.RemoveAllListeners();
        replaceButton.gameObject.SetActive(false);

        puButton.onClick.RemoveListener(OnPowerupButtonClicked);
        SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, Vector2.zero);
        ui_puSelection_panel = SingleInstance<UI_CanvasOverlay>.Instance.PowerupSelectionPanel;

        // Locks the selection panel open until OnPowerupReplaced fires.
        ui_puSelection_panel.canHidePanel = false;
        ui_puSelection_panel.delegateOnPowerupReplaced += OnPowerupReplaced;

        yield return new WaitUntil(() => isPuReplaced);

        ui_puSelection_panel.delegateOnPowerupReplaced -= OnPowerupReplaced;
        ui_puSelection_panel.canHidePanel = true;
        ui_puSelection_panel.hidePanel();

        SingleInstance<UITutorialScreenMask>.Instance.Show();
        Singleton<UIGlobalCanvas>.Instance.uiMentor.Say(Singleton<TextDatabase>.Instance.dialogData.tutorial_setupPoweurpInPrebattle_praise);

        // GetMouseButtonDown is true only on the frame of a press, and the one-second scaled wait
        // first means taps during that second are ignored.
        yield return new WaitForSeconds(1f);
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));

        CompleteTutorial();
    }

    private void OnPowerupButtonClicked()
    {
        isPuButtonClicked = true;
    }

    private void OnPowerupReplaced(UI_Ark_HeroButton heroButton, PowerupMetaData pmd)
    {
        isPuReplaced = true;
    }

    /// <summary>
    /// Returns false when there is no prebattle panel link. Otherwise it requires an unlocked
    /// powerup tier above 0 and an unset setupPowerup flag.
    /// </summary>
    protected virtual bool RunTutorial(Player player)
    {
        if (ui_prebattle_panel == null)
        {
            return false;
        }

        return HeroPowerUpManager.GetMaxTierOfAllUnlockedPowerup() > 0 && player.currentSave.tutorialData.setupPowerup == false;
    }

    protected virtual void CompleteTutorial()
    {
        Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.setupPowerup = true;
    }
}
