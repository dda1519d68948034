using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The gacha part of the map's shop: opens gacha balls on the server (one pull or ten), the
/// tutorial's fixed balls locally, and hands the result to the reward panels. The player's skill
/// levels from before a pull are kept so the panels can show what was upgraded.
/// </summary>
public class GatchaShop : MonoBehaviour
{
    public List<TutorialGachaBall> tutorialGachaBallList = new List<TutorialGachaBall>();
    public List<Button> gachaButtons = new List<Button>();

    [HideInInspector]
    public bool openedFakeGacha;
    /// <summary>
    /// Level of the pulled skill before a single pull, 0 when it was not owned.
    /// </summary>
    [HideInInspector]
    public int oldSkillLevel;
    /// <summary>
    /// The same for each pull of a ten pull.
    /// </summary>
    [HideInInspector]
    public int[] oldSkillLevel10 = new int[10];

    /// <summary>
    /// Opens a ball of gachaCode ("...10" for ten pulls), paid as purchaseType ("normal" with
    /// currency, "free" with an owned ball), optionally using a tier-up or a rarity ticket.
    /// </summary>
    public void OpenGatcha(string gachaCode, string purchaseType, bool useTierUpTicket, bool useRarityTicket)
    {
        setButtonsInteractable(false);
        var data = new
        {
            gachaCode,
            type = purchaseType,
            tierUpTicket = useTierUpTicket,
            rarityTicket = useRarityTicket
        };
        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "openGacha",
            FunctionParameter = CustomMethods.DecorateRequestParameter(data, DateTime.Now),
            GeneratePlayStreamEvent = true
        };
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
            string json = result.FunctionResult != null ? result.FunctionResult.ToString() : null;
            if (gachaCode.EndsWith("10"))
            {
                GatchaResult10 result10 = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<GatchaResult10>(json);
                if (result10 == null || result10.code != 0 || result10.gachas == null)
                {
                    onOpenFailed(result10 != null ? result10.msg : null);
                    return;
                }
                for (int i = 0; i < result10.gachas.Count && i < oldSkillLevel10.Length; i++)
                    oldSkillLevel10[i] = recordSkill(result10.gachas[i].skillInfo);
                refreshPlayer();
                SingleInstance<UI_GachaReward10Panel>.Instance.initPanel(result10);
            }
            else
            {
                GatchaResult single = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<GatchaResult>(json);
                if (single == null || single.code != 0)
                {
                    onOpenFailed(single != null ? single.msg : null);
                    return;
                }
                oldSkillLevel = recordSkill(single.skillInfo);
                refreshPlayer();
                SingleInstance<UI_GachaRewardPanel>.Instance.initGachaLoot(single, false);
            }
        }, error =>
        {
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
            onOpenFailed(error.ErrorMessage);
        });
    }

    /// <summary>
    /// Opens the tutorial ball at index: its fixed skill is given without asking the server.
    /// </summary>
    public void OpenFakeGatcha(int index)
    {
        TutorialGachaBall ball = tutorialGachaBallList[index];
        openedFakeGacha = true;
        GatchaResult result = new GatchaResult { itemsInfo = new List<GatchaResult.ItemInfo>() };
        if (ball.fakeSkill != null && ball.fakeSkill.Count > 0)
            result.skillInfo = ball.fakeSkill[0];
        oldSkillLevel = recordSkill(result.skillInfo);
        if (!string.IsNullOrEmpty(result.skillInfo.id))
        {
            Singleton<PlayFabManager>.Instance.AddSkills(new List<SkillMetaData.ProgressData>
            {
                new SkillMetaData.ProgressData { id = result.skillInfo.id, level = result.skillInfo.level }
            }, true);
        }
        SingleInstance<UI_GachaRewardPanel>.Instance.initGachaLoot(result, false);
    }

    public void enableButtons()
    {
        setButtonsInteractable(true);
    }

    /// <summary>
    /// Brings the gacha buttons up to date after a pull or a change of the player's balls.
    /// </summary>
    public void updateGachaButtons()
    {
        setButtonsInteractable(true);
    }

    private void setButtonsInteractable(bool interactable)
    {
        foreach (Button button in gachaButtons)
            if (button != null)
                button.interactable = interactable;
    }

    /// <summary>
    /// Remembers the skill's level before the pull and gives the pulled level to the player.
    /// Returns the old level (0 when not owned).
    /// </summary>
    private int recordSkill(GatchaResult.SkillInfo skillInfo)
    {
        if (string.IsNullOrEmpty(skillInfo.id))
            return 0;
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        int oldLevel = Mathf.Max(0, player.GetSkillLevel(skillInfo.id));
        if (skillInfo.level > oldLevel)
            player.AddSkill(skillInfo.id, skillInfo.level);
        return oldLevel;
    }

    private void refreshPlayer()
    {
        Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
        Singleton<PlayFabManager>.Instance.getCurrentUserInventory();
    }

    private void onOpenFailed(string message)
    {
        enableButtons();
        Debug.LogError("Failed to open a gacha ball. " + message);
        Singleton<UIGlobalCanvas>.Instance.ShowLog<GatchaShop>(Singleton<TextDatabase>.Instance.uielementData.error_getStore, this, false, false, false, false, false, null, "confirm", null);
    }
}
