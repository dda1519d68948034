using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A waiting icon with a line of text, shown while a store answer is pending.
/// </summary>
public class UIPendingIconPanel : MonoBehaviour
{
    public Text pendingText;

    public void SetText(string text)
    {
        pendingText.text = text;
    }
}
