using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an amount of a currency; hidden while a movie mask covers the screen.
/// </summary>
public class UICurrencyAmount : MonoBehaviour
{
    public static bool movieMaskBlocker;

    public Text amountText;

    private int amount;

    public void initValue(int value)
    {
        amount = value;
        amountText.text = amount.ToString();
    }

    void Update()
    {
        amountText.enabled = !movieMaskBlocker;
    }
}
