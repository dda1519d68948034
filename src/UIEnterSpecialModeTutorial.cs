/*
 * Runs the map-side introduction to the survival and weekly modes when their level point is
 * opened. OnEnable picks at most one case: survival, the first weekly visit, or the second weekly
 * visit. It saves that case as seen and starts the coroutine. The coroutine plays the case's chat,
 * and for the weekly cases it also focuses the mask on the description or points a finger at the
 * special ticket button behind a full-screen replace button. CompleteTutorial cleans up the
 * survival and first-weekly cases, while the second weekly case is cleaned up by
 * OnInstructionClicked when the replace button is clicked.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIEnterSpecialModeTutorial : MonoBehaviour
{
    public GameObject fingerPrefab;

    private Button replaceButton;
    public Button fightButton;

    public RectTransform title;
    public RectTransform avatar;
    public RectTransform description;

    public GameObject specialTicketButton;

    private GameObject fingerInstance;

    public Vector3 fingerOffset = new Vector3(0, 20, 0);

    private bool isSurvival = false;
    private bool isWeekly1 = false;
    private bool isWeekly2 = false;

    private void OnEnable()
    {
        // The shared replace button is fetched each time the panel is enabled. Its listeners are
        // replaced by this tutorial.
        replaceButton = SingleInstance<UI_CanvasOverlay>.Instance.replaceButton;
        if (SingleInstance<MapCanvas>.Instance.CurrentLevelPoint.DynamicLevelData.levelMode == LevelMode.survival)
        {
            // testAllTutorials forces the survival case whenever the level mode is survival.
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.survival || Singleton<GlobalGameController>.Instance.testAllTutorials)
            {
                isSurvival = true;
                StartCoroutine(TutorialCoroutine());
                return;
            }
        }
        if (SingleInstance<MapCanvas>.Instance.CurrentLevelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
        {
            // First match wins. Under testAllTutorials the first weekly case is taken every time,
            // so the second weekly case is never reached in test mode.
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly1 || Singleton<GlobalGameController>.Instance.testAllTutorials)
            {
                isWeekly1 = true;
                StartCoroutine(TutorialCoroutine());
                return;
            }
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly2)
            {
                isWeekly2 = true;
                StartCoroutine(TutorialCoroutine());
                return;
            }
        }
    }

    private IEnumerator TutorialCoroutine()
    {
        if (isSurvival)
        {
            // The case is saved as seen before its chat plays.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.survival = true;
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c3_d14", false, true, 7);
        }
        else if (isWeekly1)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly1 = true;
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c2_d20", false, true, 4);
            SingleInstance<UITutorialScreenMask>.Instance.Show();
            // The position of describe words on the title
            SingleInstance<MapCanvas>.Instance.ScreenFocusMaskEllipse(true, description.position + Vector3.right * description.sizeDelta.x * description.lossyScale.x * 0.5f, 1300, 400);
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c2_d21", false, false, 4);
        }
        else if (isWeekly2)
        {
            // wait for pre-battle shown, OnShow is not called in Awake or Start.
            yield return new WaitUntil(() => SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.foreground.activeInHierarchy);
            // This flag is only saved after the pre-battle foreground is active, so leaving
            // earlier keeps the case for the next visit.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly2 = true;
            fingerInstance = Instantiate(fingerPrefab);
            fingerInstance.transform.SetParent(SingleInstance<MapCanvas>.Instance.canvasOverlay.transform, false);
            fingerInstance.transform.localScale *= 0.5f;
            // The finger is placed at the top of the ticket button plus fingerOffset, which is 20
            // units up by default.
            fingerInstance.transform.position = UIStatic.GetWorldPositionOfUIRect(specialTicketButton.transform, UIRectPoint.top) + fingerOffset;
            fingerInstance.GetComponentInChildren<UnityEngine.Animator>().Play("Finger_FloatUpDown_2");
            // Old listeners are cleared before the focus helper registers the button.
            // OnInstructionClicked is added last, so one click on the replace button also clears
            // the finger, the mentor and the mask.
            replaceButton.onClick.RemoveAllListeners();
            UIStatic.FocusMapUIButtonAndRegisterReplaceButton(specialTicketButton.GetComponent<UnityEngine.UI.Button>(), replaceButton, 300);
            replaceButton.onClick.AddListener(OnInstructionClicked);
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c2_d22", false, false, 4);
            // The replace button is turned on again after the chat, and stays up until
            // OnInstructionClicked hides it.
            replaceButton.gameObject.SetActive(true);
        }
        CompleteTutorial();
    }

    // If player click any place on screen, replace button, finger, mask, and mentor will disappear
    private void OnInstructionClicked()
    {
        // Destroy finger
        Destroy(fingerInstance);
        // Hide mentor
        Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
        // remove all listener from the button, hide it
        replaceButton.onClick.RemoveAllListeners();
        // Hiding the button after removing its listeners means the cleanup runs only for the first
        // click.
        replaceButton.gameObject.SetActive(false);
        // Hide mask
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, Vector2.zero, 512);
    }

    /// <summary>
    /// Only the case whose flag is set does any work. Survival and first-weekly both remove the
    /// finger, the mentor, the replace button and the mask. The second weekly case only clears its
    /// flag, and leaves the finger and mask to OnInstructionClicked.
    /// </summary>
    private void CompleteTutorial()
    {
        if (isSurvival)
        {
            // Destroy finger
            Destroy(fingerInstance);
            // Hide mentor
            Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
            // remove all listener from the button, hide it
            replaceButton.onClick.RemoveAllListeners();
            replaceButton.gameObject.SetActive(false);
            // Hide mask
            SingleInstance<UITutorialScreenMask>.Instance.Hide();
            SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, Vector2.zero, 512);
            isSurvival = false;
        }
        if (isWeekly1)
        {
            // Destroy finger
            Destroy(fingerInstance);
            // Hide mentor
            Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
            // remove all listener from the button, hide it
            replaceButton.onClick.RemoveAllListeners();
            replaceButton.gameObject.SetActive(false);
            // Hide mask
            SingleInstance<UITutorialScreenMask>.Instance.Hide();
            SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, Vector2.zero, 512);
            isWeekly1 = false;
            if (!Singleton<GlobalGameController>.Instance.offlineMode)
            {
                // Saves the server time in whole days. The int cast drops the fraction, so 19000.7
                // days becomes 19000. This is skipped in offline mode.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.firstEnterWeeklyDay = (int)Singleton<PlayFabManager>.Instance.currentServerTime.TotalDays;
            }
        }
        if (isWeekly2)
        {
            isWeekly2 = false;
        }
    }
}
