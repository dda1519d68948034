/*
 * Rebuilds the prebattle challenge list. It sets the localized title and description and clears
 * the content panel. It then adds one UI_ChallengeDescriptionItem row per challenge, up to the
 * given count.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class UI_ChallengeInfoPanel : UI_Panel
{
    public TextMeshProUGUI titleText;
    public Text descriptionText;
    public GameObject challengeDescriptionItem;
    public Transform contentPanel;

    public void initPanel(List<LevelChallenge> levelChallengeList, int challengeCount)
    {
        titleText.text = Singleton<TextDatabase>.Instance.uielementData.challenge_Information;
        descriptionText.text = Singleton<TextDatabase>.Instance.uielementData.challenge_PrebattleDescription;

        foreach(Transform item in contentPanel)
        {
        // Destroy is deferred to the end of the frame, so the old rows are still children while
        // the new ones are being added.
        Destroy(item.gameObject);
        }

        // The loop stops at whichever limit comes first. For example, 5 challenges with a count of
        // 3 give rows 1 to 3.
        for(int i = 0; i < levelChallengeList.Count && i < challengeCount; i++)
            CreateItem(levelChallengeList[i], i + 1, contentPanel);
    }

    private void CreateItem(LevelChallenge lc, int uiChildCount, Transform panel)
    {
        GameObject item = Instantiate(challengeDescriptionItem, transform.position, transform.rotation);
        item.transform.SetParent(panel);
        // SetParent keeps the world transform, so the local scale is reset to one to undo the
        // parent's scaling.
        item.transform.localScale = Vector3.one;

        item.GetComponent<UI_ChallengeDescriptionItem>().setItem(lc, uiChildCount);
    }
}
