using UnityEngine;

/// <summary>
/// Base of the menu panels: shows and hides its background and foreground and keeps itself on the
/// panel stack while open. A panel made with a type only marks an open screen on the stack.
/// </summary>
public class UI_Panel : MonoBehaviour
{
    public enum panelType
    {
        generic,
        ark,
        gachaRewardPanel,
        rewardPanel,
        skillCardPanel,
        skillDescriptionPanel,
        prebattle
    }

    public panelType myType;
    public GameObject background;
    public GameObject foreground;

    public UI_Panel()
    {
    }

    public UI_Panel(panelType type)
    {
        myType = type;
    }

    public virtual void showPanel()
    {
        background.SetActive(true);
        foreground.SetActive(true);
        SingleInstance<UI_PanelController>.Instance.addPanelToStack(this);
    }

    public virtual void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(this);
    }
}
