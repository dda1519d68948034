/*
 * Shows one bonus entry, using its name as the label, a given colour, and the detailed description
 * as the tooltip on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_PropBonus : MonoBehaviour
{
    public TextMeshProUGUI text;

    public void setText(string name,string detailedDesc)
    {
        text.text = name;

        GetComponent<UI_TooltipHandler>().tooltipText = detailedDesc;
    }

    public void setColor(Color c)
    {
        text.color = c;
    }
}
