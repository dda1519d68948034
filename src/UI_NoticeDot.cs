using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The small dot on a button telling how many things wait there (or that something is new).
/// </summary>
public class UI_NoticeDot : MonoBehaviour
{
    public Image dotImage;
    public Text numberText;

    /// <summary>
    /// Shows the dot with the number while show is set and the number is above zero; hides it
    /// otherwise.
    /// </summary>
    public void setDot(bool show, int number)
    {
        bool visible = show && number > 0;
        gameObject.SetActive(visible);
        if (visible)
        {
            numberText.text = number.ToString();
        }
    }

    public void setDotNew()
    {
        gameObject.SetActive(true);
        numberText.text = Singleton<TextDatabase>.Instance.uielementData.newNotice;
    }

    public void showDotOnly()
    {
        gameObject.SetActive(true);
        numberText.text = string.Empty;
    }

    public void changeImage(Sprite sprite)
    {
        dotImage.sprite = sprite;
    }
}
