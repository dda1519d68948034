/*
 * Represents one event in the panel's upper strip, with an icon, a notice dot and a selection
 * marker. All enabled buttons share the static onEventButtonPressed event, so when one is pressed,
 * every other button with a different eventID hides its marker. A press also records the event in
 * the player's history, recounts the dots and passes the ID to the event panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_EventPanel_Button : MonoBehaviour
{
    public Image myImage;
    public GameObject selectedImage;
    public string eventID;
    public UI_NoticeDot myDot;

    public static event OnEventButtonPressed onEventButtonPressed;

    private void OnEnable()
    {
        onEventButtonPressed += eventButtonPressed;
        UI_ArkPanel.onRecountEvent += updateDot;
        // Instantiate enables the button before eventID is assigned, so the dot is refreshed here
        // only when an ID is already set, such as when an existing button is re-enabled.
        if (!string.IsNullOrEmpty(eventID))
            updateDot();
    }

    private void OnDisable()
    {
        onEventButtonPressed -= eventButtonPressed;
        UI_ArkPanel.onRecountEvent -= updateDot;
    }

    public void eventButtonPressed(string id)
    {
        if (eventID != id)
        {
            selectedImage.SetActive(false);
        }
    }

    public void updateDot()
    {
        var meta_currentFlag = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities.Find(eamd => eamd.eventID == eventID);
        // A saved entry marked new shows the new marker; otherwise the dot shows the claimable
        // sub-event count of the pool activity with this eventID.
        if (meta_currentFlag.IsNew)
            myDot.setDotNew();
        else
        {
            var currentFlag = Singleton<ActivityPool>.Instance.activities.Find(act => act.eventID == eventID);
            myDot.setDot(true, currentFlag.numberClaimableSubEvents());
        }
    }

    public void OnPressed()
    {
        // Pressing the already selected button does nothing. Otherwise the panel is told before
        // the marker shows and the event is raised, and this button ignores its own event because
        // the IDs match.
        if (!selectedImage.activeSelf)
        {
            //NOTE -- We do not correctly set and sort the this list on load, so we need to check here
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.playerEventActivityHistoryList.Contains(eventID))
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.playerEventActivityHistoryList.Add(eventID);

            //Update notices accordingly
            SingleInstance<MapCanvas>.Instance.UIArkPanel.recountEventNoticeDots();
            updateDot();

            SingleInstance<UI_CanvasOverlay>.Instance.EventPanel.eventButtonPressed(eventID);
            selectedImage.SetActive(true);
            if (onEventButtonPressed != null)
                onEventButtonPressed(eventID);
        }
    }

    public delegate void OnEventButtonPressed(string id);
}
