/*
 * Fills a ranking-rewards popup. initPanel sets the title and picks one of two descriptions from
 * the text database by isEvent. It then removes the rows already under contentPanel and
 * instantiates one rankingRewardItem row per rankItem, in list order. Each rankItem carries a rank
 * label and parallel arrays of item IDs and amounts, which parseItems builds from one string.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_RankingRewardPanel : UI_Panel
{
    public TMPro.TextMeshProUGUI titleText;
    public GameObject rankingRewardItem;
    public Transform contentPanel;
    public Text descriptionText;
    public UI_RankingRewardPanel() {}
   
    public void initPanel(List<rankItem> rankItemList, bool isEvent)
    {
        titleText.text = Singleton<TextDatabase>.Instance.uielementData.ranking_rewards;

        if(isEvent)
            descriptionText.text = Singleton<TextDatabase>.Instance.uielementData.ranking_rewards_eventDesc;
        else
            descriptionText.text = Singleton<TextDatabase>.Instance.uielementData.ranking_rewards_survivalDesc;

        // clear existing rows
        foreach (Transform oldRow in contentPanel)
        {
            // Destroy is deferred until the end of the frame, so destroying children while
            // iterating the Transform does not skip any; the old rows are still children for the
            // rest of this call.
            Destroy(oldRow.gameObject);
        }

        // create each row
        for (int i=0; i<rankItemList.Count; i++)
        {
            // i+1 hands setItem a 1-based row position, so the first row gets 1.
            CreateItem(rankItemList[i].rank, rankItemList[i].itemIDs, rankItemList[i].itemAmounts, i+1, contentPanel);
        }
    }

    private void CreateItem(string rank, string[] itemIDs, string[] itemAmounts, int uiChildCount, Transform panel)
    {
        GameObject rankItem = Instantiate(rankingRewardItem, transform.position, transform.rotation);
        rankItem.transform.SetParent(panel);
        // SetParent keeps the world transform by default, which can change the local scale;
        // resetting it keeps rows at prefab size.
        rankItem.transform.localScale = Vector3.one;

        rankItem.GetComponent<UI_RankingDescriptionItem>().setItem(rank, itemIDs, itemAmounts, uiChildCount);
    }  

    public class rankItem
    {
        public string rank;

        // actual item ID and amount in the rank
        public string[] itemIDs;
        public string[] itemAmounts;

        public rankItem() {}
        
        public void parseItems(string input)
        {
            // For an input of "a.3,b.5", itemIDs becomes {"a","b"} and itemAmounts becomes
            // {"3","5"}. Each comma-separated entry needs a '.', because itemData[1] is read
            // unconditionally. Amounts stay strings.
            string[] items = input.Split(',');

            itemIDs = new string[items.Length];
            itemAmounts = new string[items.Length];

            for(int i=0; i<items.Length; i++)
            {
                string[] itemData = items[i].Split('.');

                itemIDs[i] = itemData[0];
                itemAmounts[i] = itemData[1];
            }
        }
    }
}
