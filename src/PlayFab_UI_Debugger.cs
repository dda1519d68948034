using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using System.Xml.Serialization;
using ZombieRollerz;
using System;

//Debugging tools
public class PlayFab_UI_Debugger : MonoBehaviour {

    public bool offlineMode = false;

    private bool showing;

    // Set of UI gameObject to hide
    public GameObject[] objectsToHide;

    // Set of UI gameObject to display 
    public GameObject[] objectsToDisplay;

    // Set of gameObjects to set to non-interactable
    public Button[] buttonsToNoninteractable;

    // General debug text input
    public InputField iField;

    /** Hides the debug objects and disables the buttons in offline mode
	 * */
    public void Start() {
        // Without a GlobalGameController in the scene, the panel's own offlineMode flag decides.
        if (FindObjectOfType<GlobalGameController>() == null) {
            if (offlineMode) {
                hideObjects();
                foreach (Button b in this.buttonsToNoninteractable) {
                    b.interactable = false;
                }
            }
        }
        else {
            if (Singleton<GlobalGameController>.Instance.offlineMode) {
                hideObjects();
                foreach (Button b in this.buttonsToNoninteractable) {
                    b.interactable = false;
                }
            }
        }
    }

    // Toggle state to display or hide the debug UI box
    public void toggle() {
        // Showing and hiding use separate lists, so only objects in the matching list change.
        showing = !showing;
        if (showing) {
            displayObjects();
        } else {
            hideObjects();
        }
    }

    //Hide UI objects
    public void hideObjects() {
        foreach (GameObject go in this.objectsToHide) {
            go.SetActive(false);
        }
    }

    // Display box
    public void displayObjects() {
        foreach (GameObject go in this.objectsToDisplay) {
            go.SetActive(true);
        }
    }

    //Give vitality, gold or diamond
    public void debugAddVitality() {
        // With a PlayFab ID the server grants it and addCurrency adds it to the bank on the answer;
        // without one only the local bank changes, so offline debugging still shows the amount.
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null) {
            Singleton<PlayFabManager>.Instance.addCurrency("VT", 5);
        }
        else Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality] += 5;
    }

    public void debugAddCoin() {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null) {
            Singleton<PlayFabManager>.Instance.addCurrency("GC", 100000);
        }
        else Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold] += 100000;
    }

    public void debugAddDiamond() {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null) {
            Singleton<PlayFabManager>.Instance.addCurrency("GM", 100000);
        }
        else Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems] += 100000;
    }

    //Subtract 
    public void debugEatVitality() {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null) {
            // The server is charged the current local balance, and subtractCurrency takes it off
            // the bank on the answer; offline the bank is set to zero.
            Singleton<PlayFabManager>.Instance.subtractCurrency("VT", Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality], true);
        }
        else Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality] = 0;
    }

    public void debugEatCoin() {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null) {
            Singleton<PlayFabManager>.Instance.subtractCurrency("GC", Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold], true);
        }
        else Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold] = 0;
    }
    public void debugEatDiamond() {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null) {
            Singleton<PlayFabManager>.Instance.subtractCurrency("GM", Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems], true);
        }
        else Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems] = 0;
    }
    public void debugEatTickets() {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null) {
            Singleton<PlayFabManager>.Instance.subtractCurrency("ST", Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.survivalTicket], true);
        }
        else Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.survivalTicket] = 0;
    }

    public void testSerialization() {
    }

    /** Report watiting panel in login phase will keep blocking for too long
     * */
    public void testTimeout() {
        // int.Parse throws when the field is not a whole number.
        Singleton<UIGlobalCanvas>.Instance.waitingPanel.timeOutTime = int.Parse(iField.text);
        Singleton<UIGlobalCanvas>.Instance.waitingPanel.display(true);
    }

    /** To debug if we do send the correct meta data to server after a run
     * */
    public void testStatistics() {
        Singleton<PlayFabManager>.Instance.updateStatistics(
            new List<StatisticUpdate>(Singleton<Statistics>.Instance.createStatisticUpdateList()), false, null, null);
    }

    /** A debug option to toggle the tutorial unlocks
     * */
    public void toggleBottomPanelState() {
        // Each flag is flipped on its own, so flags that start out of step stay out of step.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockHero = !Singleton<GlobalGameController>.
                                                                                                             Instance.CurrentPlayer.
                                                                                                             currentSave.tutorialData.
                                                                                                             unlockHero;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockQuest = !Singleton<GlobalGameController>.
                                                                                                              Instance.CurrentPlayer.
                                                                                                              currentSave.tutorialData.
                                                                                                              unlockQuest;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockShop = !Singleton<GlobalGameController>.
                                                                                                             Instance.CurrentPlayer.
                                                                                                             currentSave.tutorialData.
                                                                                                             unlockShop;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockSetting = !Singleton<GlobalGameController>.
                                                                                                                Instance.CurrentPlayer.
                                                                                                                currentSave.tutorialData.
                                                                                                                unlockSetting;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockLab = !Singleton<GlobalGameController>.
                                                                                                           Instance.CurrentPlayer.currentSave.
                                                                                                           tutorialData.unlockLab;
    }

    /** Test we are sending the correct order to server and we are getting heroes correctly
     * */
    public void testSendPlayerTeam() {
        Singleton<PlayFabManager>.Instance.updatePlayerTeam();
    }

    /** Same as before, but for login rewards
     * */
    public void testLoginReward() {
        Singleton<PlayFabManager>.Instance.getLoginRewards();
    }


}
