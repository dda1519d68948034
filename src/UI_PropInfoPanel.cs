using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells the name and description of a prop card's research.
/// </summary>
public class UI_PropInfoPanel : MonoBehaviour
{
    public Text nameText;
    public Text descriptionText;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void initProp(ResearchData rd)
    {
        nameText.text = rd.getName();
        descriptionText.text = rd.getDescription();
    }
}
