/*
 * Plays a gift-opening sequence. ReceiveGifts stores the reward list, marks the tutorial gift
 * flag, activates this object and starts a coroutine driven by OnClick. For each gift, one click
 * opens the cap and shows the reward, and a second click hides it and closes the cap. After the
 * last gift the object destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIFriendReceiveGift : MonoBehaviour
{
    public GameObject closecap;
    public GameObject opencap;

    public GameObject lootTemplate;

    List<Reward> giftList;

    bool getclick = false;

	public void ReceiveGifts (List<Reward> _giftList) {
        giftList = _giftList;
		if(!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasSentGotGift){
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasSentGotGift = true;
		}
        gameObject.SetActive(true);
        StartCoroutine(MainCoroutine());
	}

    public void OnClick(){
        getclick = true;
    }

    IEnumerator MainCoroutine()
    {
        foreach (var gift in giftList)
        {
            // Waiting a frame and then clearing getclick drops clicks made earlier, so each click
            // advances exactly one stage.
            yield return null;
            getclick = false;
            yield return new WaitUntil(()=>getclick == true);
            //gift pop up
            closecap.SetActive(false);
            opencap.SetActive(true);
            lootTemplate.GetComponent<UI_LootTemplate>().setItem(gift);
            lootTemplate.SetActive(true);

            yield return null;
            getclick = false;
            yield return new WaitUntil(()=>getclick == true);

            lootTemplate.SetActive(false);
            closecap.SetActive(true);
            opencap.SetActive(false);
            //gift pop up end
        }
        Destroy(gameObject); //gift pop up has ended
    }
}
