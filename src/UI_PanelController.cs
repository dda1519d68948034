using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the open panels in the order they were opened, so the back button closes the last one.
/// </summary>
public class UI_PanelController : SingleInstance<UI_PanelController>
{
    private List<UI_Panel> panelStack = new List<UI_Panel>();

    public bool hasItems
    {
        get { return panelStack.Count > 0; }
    }

    public void addPanelToStack(UI_Panel panel)
    {
        panelStack.Remove(panel);
        panelStack.Add(panel);
    }

    public void removePanelFromStack(UI_Panel panel)
    {
        panelStack.Remove(panel);
    }

    public void removePanelFromStack(UI_Panel.panelType type)
    {
        int index = panelStack.FindLastIndex(p => p.myType == type);
        if (index >= 0)
        {
            panelStack.RemoveAt(index);
        }
    }

    /// <summary>
    /// Closes the last opened panel; a panel that stays open stays on the stack. An entry made
    /// with a type only is taken off the stack; its screen closes itself.
    /// </summary>
    public void popPanel()
    {
        if (!hasItems)
        {
            return;
        }
        UI_Panel top = panelStack[panelStack.Count - 1];
        if (top.foreground != null)
        {
            top.hidePanel();
            if (top.foreground.activeSelf)
            {
                return;
            }
        }
        panelStack.Remove(top);
    }
}
