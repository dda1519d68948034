/*
 * Fills the gacha rate panel's labels each time it is shown. Static titles and descriptions come
 * from the text database, while superdust conversion and 11-pull drop rates are formatted from
 * SuperdustLogic.Data. When that data is not initialized, the data-driven labels are blanked so
 * they do not keep text from an earlier showing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_GachaRatePanel : UI_Panel
{
	public TMPro.TextMeshProUGUI panelTitle;

	public Text description;

	public TMPro.TextMeshProUGUI preciousTitle;

	public Text preciousTierRate;

	public Text preciousRarityRate;

	public TMPro.TextMeshProUGUI ultimateTitle;

	public Text ultimateTierRate;

	public Text ultimateRarityRate;

	public Text superdustDescription;

	public TMPro.TextMeshProUGUI superdustConversionTitle;

	public Text superdustConversionRate4;

	public Text superdustConversionRate5;

	public Text the11PullDescription;

	public TMPro.TextMeshProUGUI the11PullTitle;

	public Text the11PullRareRate;

	public Text the11PullLengendaryRate;

	public override void showPanel()
	{
		base.showPanel();
		panelTitle.text = Singleton<TextDatabase>.Instance.uielementData.gacha_rate;
		description.text = Singleton<TextDatabase>.Instance.uielementData.gacha_ultimate_rate;
		preciousTitle.text = Singleton<TextDatabase>.Instance.uielementData.gacha_precious_n;
		preciousTierRate.text = Singleton<TextDatabase>.Instance.uielementData.gacha_precious_rate_tier;
		preciousRarityRate.text = Singleton<TextDatabase>.Instance.uielementData.gacha_precious_rate_rarity;
		ultimateTitle.text = Singleton<TextDatabase>.Instance.uielementData.gacha_ultimate_n;
		ultimateTierRate.text = Singleton<TextDatabase>.Instance.uielementData.gacha_ultimate_rate_tier;
		ultimateRarityRate.text = Singleton<TextDatabase>.Instance.uielementData.gacha_ultimate_rate_rarity;
		superdustDescription.text = Singleton<TextDatabase>.Instance.uielementData.gacha_superdust_des;
		superdustConversionTitle.text = Singleton<TextDatabase>.Instance.uielementData.superdust_conversion_rate;
		SuperdustLogic.SuperdustData data = SuperdustLogic.Data;
		// Only the data-driven labels depend on this flag; the titles set above are filled either
		// way.
		if (data.isInitilized)
		{
			SuperdustLogic.SuperdustTransferAmount transferAmount = data.transferAmount;
			SuperdustLogic.LastPullData theLastPull = data.transferAmount.theLastPull;
			// The three level4 entries fill placeholders {0} to {2} in order; the level5 line
			// works the same way.
			superdustConversionRate4.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.superdust_conversion_rate4, transferAmount.level4[0], transferAmount.level4[1], transferAmount.level4[2]);
			superdustConversionRate5.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.superdust_conversion_rate5, transferAmount.level5[0], transferAmount.level5[1], transferAmount.level5[2]);
			the11PullDescription.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.the11PullDescription);
			the11PullTitle.text = Singleton<TextDatabase>.Instance.uielementData.the11PullObsecureRate;
			// The first tier's chance is not read from baseDropRate[0] but taken as the remainder:
			// with rates 0.2 and 0.05 and a burst chance of 0.05 it is (1 - 0.2 - 0.05 - 0.05) *
			// 100 = 70. The eight arguments alternate percentage and amount, so
			// rareDropAmount[0..3] pair with the remainder, baseDropRate[1], baseDropRate[2] and
			// the burst chance.
			the11PullRareRate.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.the11PullRare_des, (1.0 - theLastPull.baseDropRate[1] - theLastPull.baseDropRate[2] - SuperdustLogic.currentBurstChance) * 100.0, theLastPull.rareDropAmount[0], theLastPull.baseDropRate[1] * 100.0, theLastPull.rareDropAmount[1], theLastPull.baseDropRate[2] * 100.0, theLastPull.rareDropAmount[2], SuperdustLogic.currentBurstChance * 100.0, theLastPull.rareDropAmount[3]);
			// Same rate pairing as the rare line, with legendary amounts in place of rare ones.
			the11PullLengendaryRate.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.the11PullLegendary_des, (1.0 - theLastPull.baseDropRate[1] - theLastPull.baseDropRate[2] - SuperdustLogic.currentBurstChance) * 100.0, theLastPull.legendaryDropAmount[0], theLastPull.baseDropRate[1] * 100.0, theLastPull.legendaryDropAmount[1], theLastPull.baseDropRate[2] * 100.0, theLastPull.legendaryDropAmount[2], SuperdustLogic.currentBurstChance * 100.0, theLastPull.legendaryDropAmount[3]);
		}
		else
		{
			// The 11-pull title is blanked too, even though it is static text, so the whole
			// 11-pull section stays empty until the data is ready.
			the11PullDescription.text = string.Empty;
			the11PullTitle.text = string.Empty;
			the11PullRareRate.text = string.Empty;
			the11PullLengendaryRate.text = string.Empty;
			superdustConversionRate4.text = string.Empty;
			superdustConversionRate5.text = string.Empty;
		}
	}
}
