using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward marker on the daily score bar: its icon and amount, grey until the score reaches it,
/// pulsing once it can be claimed; a press claims it.
/// </summary>
public class UI_QuestScoreRewardItem : MonoBehaviour
{
    public Image myImage;
    public GameObject whiteSquare;
    public Text amountReady;
    public Text amountGray;

    public int index;
    public ItemType currencyType;
    public int amount;
    public string extraInfo;

    public void setReward(int _index, ItemType _currencyType, int _amount, string _extraInfo)
    {
        index = _index;
        currencyType = _currencyType;
        amount = _amount;
        extraInfo = _extraInfo;
        amountReady.text = "x" + amount;
        amountGray.text = "x" + amount;
    }

    public void beginPulse()
    {
        myImage.GetComponent<UI_Pulse>().startPulsing();
    }

    /// <summary>
    /// Called by the chest's button: records the claim, grants the reward and uploads the quest
    /// data.
    /// </summary>
    public void onPressed()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        player.currentSave.questBasic.hasClaimedDailies.Add(index);
        player.PickRewardPermantently(new Reward(currencyType, amount, extraInfo));
        Singleton<QuestPool>.Instance.updateServerQuestProgress();
        GetComponent<Button>().interactable = false;
    }
}
