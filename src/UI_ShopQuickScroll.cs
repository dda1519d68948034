/*
 * Scrolls a shop list so a chosen divider sits near the top of the view. `Start` records the
 * content's resting position. `OnPressed` makes sure the first ark tab is selected and starts one
 * delayed snap at a time. The coroutine waits for the ark panel's transition, opens the shop or
 * bundle tab that holds the divider, then moves the content after one more frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class UI_ShopQuickScroll : MonoBehaviour {

    public RectTransform content, dividerReference, dividerContentReference;
    private Vector2 defaultContentPosition;
    public string storeName;

	// Use this for initialization
	void Start () {
        // The resting anchored position is captured once, and every later snap is measured from
        // it.
        defaultContentPosition = content.anchoredPosition;
    }

    private void onStoreLoaded(string storeID)
    {
    }

    public void OnPressed()
    {
        ///data race base on whether the panel has loaded into the scene or not...
        if(SingleInstance<MapCanvas>.Instance.UIArkPanel.currentState == UI_ArkPanel.panelState.open)
        {
            if (SingleInstance<MapCanvas>.Instance.UIArkPanel.panels[0].GetComponent<UI_ArkSubPanel>().hasLoaded == true)
            {
                if (!routineRunning)
                {
                    StartCoroutine(delaySnapCoroutine());
                }
            }
            else
            {
                if (!routineRunning)
                {
                    StartCoroutine(delaySnapCoroutine());
                }
            }
        }
        else
        {
            if (!routineRunning)
            {
                StartCoroutine(delaySnapCoroutine());
            }
        }
        
        // Selects the first ark button if it is not already selected. The snap coroutine started
        // above waits for the resulting transition.
        if(!SingleInstance<MapCanvas>.Instance.UIArkPanel.buttons[0].selected)
        {
            SingleInstance<MapCanvas>.Instance.UIArkPanel.buttons[0].selectButton();
        }
    }

    /// <summary>
    /// True while `delaySnapCoroutine` runs, so repeated presses do not stack snaps.
    /// </summary>
    bool routineRunning;

    private IEnumerator delaySnapCoroutine()
    {
        routineRunning = true;
        yield return new WaitForSeconds(0.1f);
        // The fixed 0.1 second wait comes before the transition check, giving the selection a
        // chance to start a transition before it is polled.
        yield return new WaitWhile(() => SingleInstance<MapCanvas>.Instance.UIArkPanel.inTransition);
        if (SingleInstance<UI_ShopTabHandler>.Instance.ShopTab.Contains(dividerReference.transform))
        {
            SingleInstance<UI_ShopTabHandler>.Instance.OnPressShop();
        }
        if (SingleInstance<UI_ShopTabHandler>.Instance.BundleTab.Contains(dividerReference.transform))
        {
            SingleInstance<UI_ShopTabHandler>.Instance.OnPressBundles();
        }
        // One frame passes after the tab switch so the content is in place before it is moved.
        yield return null;
        snapContentPanel();
        routineRunning = false;
    }

    private void snapContentPanel()
    {
        // Target y is the resting y minus the divider's y minus 200. Example: resting y 0 and
        // divider y -1500 give 1300, which lifts the divider to 200 units below where the content
        // started.
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, defaultContentPosition.y - dividerReference.anchoredPosition.y - 200f);
    }
}
