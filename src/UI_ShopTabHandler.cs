using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches the shop between its tabs, showing the panel of the chosen tab.
/// </summary>
public class UI_ShopTabHandler : SingleInstance<UI_ShopTabHandler>
{
    public enum ShopTabEnum
    {
        shop,
        bundles,
        special
    }

    public GameObject shopPanel;
    public GameObject bundlePanel;
    /// <summary>
    /// The parts of the shop's content that belong to each tab.
    /// </summary>
    public List<Transform> ShopTab = new List<Transform>();
    public List<Transform> BundleTab = new List<Transform>();

    public ShopTabEnum currentTab;

    public void OnPressShop()
    {
        showTab(ShopTabEnum.shop);
    }

    public void OnPressBundles()
    {
        showTab(ShopTabEnum.bundles);
    }

    private void showTab(ShopTabEnum tab)
    {
        currentTab = tab;
        shopPanel.SetActive(tab == ShopTabEnum.shop);
        bundlePanel.SetActive(tab == ShopTabEnum.bundles);
    }
}
