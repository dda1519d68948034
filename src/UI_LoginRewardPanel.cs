using UnityEngine;

/// <summary>
/// The daily login reward panel: opens when the save marks a login reward to show, and tells when
/// it has made that check.
/// </summary>
public class UI_LoginRewardPanel : UI_Panel
{
    public bool PanelChecked { get; private set; }

    public override void showPanel()
    {
        PlayerSave.BasicData basicData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData;
        if (basicData.showLoginRewardPanel)
        {
            basicData.showLoginRewardPanel = false;
            base.showPanel();
        }
        PanelChecked = true;
    }
}
