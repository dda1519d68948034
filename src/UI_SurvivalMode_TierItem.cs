using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tier of survival mode on the prebattle panel: its number, highlighted when it is the chosen
/// tier, and locked until reached.
/// </summary>
public class UI_SurvivalMode_TierItem : MonoBehaviour
{
    public Text tierText;
    public GameObject highlight;
    public GameObject lockObject;

    public int tier;

    public void Init(int _tier, bool isHighlighted, bool isLocked)
    {
        tier = _tier;
        tierText.text = tier.ToString();
        highlight.SetActive(isHighlighted);
        lockObject.SetActive(isLocked);
    }
}
