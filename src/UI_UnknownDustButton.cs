/*
 * A laboratory button for one kind of unknown dust, set by element and rarity in the inspector. On
 * enable a coroutine waits until the game controller and item pool both report initialized, then
 * Init builds the matching item, fills icon and name, and shows the arrow art only while the
 * player owns at least one. A click then opens the shared unknown-dust panel for that item.
 */
using UnityEngine;

using System.Collections;
using UnityEngine.UI;
using TMPro;
public class UI_UnknowndustButton : MonoBehaviour
{
    public ElementType elementType;
    public SkillMetaData.Rarity rarity;
    public Image icon;
    public Image bgNoArrow;
    public Image bgWithArrow;
    public Image frontArrow;
    public TextMeshProUGUI name;
    private bool isInitialized;
    private ZombieRollerz.Item myItem;
    void OnEnable()
    {
        StartCoroutine(WaitForInit());
    }

    private IEnumerator WaitForInit()
    {
        // Init uses ItemPool and the current player, so it must not run before both flags are set.
        yield return new WaitUntil(() => GlobalGameController.initialized && ItemPool.Instance.initialized);
        Init();

    }

    public void Init()
    {
        // Rarity is passed as its integer value in string form; the amount 1 only serves to look
        // the item up.
        Reward rewardUnknownDust = new Reward(ItemType.SuperDust, 1, elementType.ToString(), ((int)rarity).ToString());
        myItem = ItemPool.Instance.RewardToItem(rewardUnknownDust);
        icon.sprite = myItem.GetIconSprite();
        string nameText = myItem.GetDisplayName();
        // Every space becomes a line break, so a two-word name shows on two lines.
        name.text = nameText.Replace(' ', '\n');
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(myItem.ItemId) > 0)
        {
            frontArrow.enabled = true;
            bgWithArrow.enabled = true;
        }
        else
        {
            frontArrow.enabled = false;
            bgWithArrow.enabled = false;
        }
        isInitialized = true;
    }
    public void OnButtonClicked()
    {
        // Clicks before the coroutine finishes are ignored, since myItem is still unset.
        if (!isInitialized)
            return;
        SingleInstance<UI_CanvasOverlay>.Instance.unknowndustPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.unknowndustPanel.Init(myItem as SuperDust);
    }
}
