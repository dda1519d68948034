/*
 * Acts like a friend message row but makes no server call. Init sets its text and whether it is a
 * gift. Accepting shows a fixed reward of 668 gold for a gift, then shrinks and destroys the row
 * with the same 15-frame scaling used by UIFriendMessageItem.Hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendMessageItemFake : MonoBehaviour
{
    public Text content;
    private bool isGift = false;

       
    public void Init(string message, bool _isGift)
    {
        content.text = message;
        isGift = _isGift;
    }

    
    public void OnAcceptClicked()
    {
        StartCoroutine(AcceptCoroutine());
    }
    
    private IEnumerator AcceptCoroutine()
    {
        if (isGift)
        {
            SingleInstance<UI_RewardPanel>.Instance.resetPanel();
            SingleInstance<UI_RewardPanel>.Instance.addList(new Reward(ItemType.gold, 668), true);
            SingleInstance<UI_RewardPanel>.Instance.showPanel();
        }
        float _ratio = 0.9f;
        while (gameObject.transform.localScale.x > 0.005f)
        {
            gameObject.transform.localScale *= _ratio;
            _ratio -= 0.03f;
            yield return null;
        }
        Destroy(gameObject);
    }
}
