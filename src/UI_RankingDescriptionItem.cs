using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the ranking prize table: the rank and a tile for each prize; rows alternate
/// between two colors.
/// </summary>
public class UI_RankingDescriptionItem : MonoBehaviour
{
    public Text rankText;
    public Transform itemPanel;
    public GameObject lootTemplatePrefab;
    public Image bgImage;
    public Color colorOne, colorTwo;

    public void setItem(string rank, string[] itemIDs, string[] itemAmounts, int uiChildCount)
    {
        rankText.text = rank;
        bgImage.color = uiChildCount % 2 == 0 ? colorOne : colorTwo;
        for (int i = 0; i < itemIDs.Length; i++)
        {
            GameObject item = Instantiate(lootTemplatePrefab, itemPanel);
            item.transform.localScale = Vector3.one;
            item.GetComponent<UI_LootTemplate>().setItem(new ItemMetaData(itemIDs[i], string.Empty, int.Parse(itemAmounts[i])));
        }
    }
}
