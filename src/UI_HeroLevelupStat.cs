/*
 * Shows one stat line in a level-up list. The name is translated through uielementDict when its
 * reduced form is found and shown raw otherwise. A value, when given, is shown with a plus sign
 * and one decimal. Each Init plays a fast zoom-out that shakes the camera when it ends, and
 * UpdateValue rewrites the value with a popup.
 */
using UnityEngine;
using ZombieRollerz;
using TMPro;

public class UI_HeroLevelupStat : MonoBehaviour 
{
    /// <summary>
    /// A value of 12.04 renders as "+12.0".
    /// </summary>
    private const string VALUE_FORMAT = "+{0:F1}";

    public TextMeshProUGUI nameText;
	public TextMeshProUGUI valueText;

    UIAnimationLogic uiAnimation;

    void Awake()
    {
        uiAnimation = GetComponent<UIAnimationLogic>();
    }

    public void Init(string key)
    {
        string illustrator;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(key), out illustrator))
        {
            nameText.text = illustrator;
        }
        else
        {
            nameText.text = key;
        }

        // The key-only overload leaves the value blank, so a line can carry text alone.
        valueText.text = string.Empty;

        uiAnimation.ZoomOut_Fast(
            delegate(GameObject go)
            {
                PinballUtility.Instance.CameraShake(0.5f, 0.5f, 30);
            }
        );
    }


    public void Init(string key, float value)
    {
        string illustrator;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(key), out illustrator))
        {
            nameText.text = illustrator;
        }
        else
        {
            nameText.text = key;
        }
        
        valueText.text = string.Format(VALUE_FORMAT, value);

        uiAnimation.ZoomOut_Fast(
            delegate (GameObject go)
            {
                PinballUtility.Instance.CameraShake(0.5f, 0.5f, 30);
            }
        );
    }


    public void UpdateValue(float value)
    {
		valueText.text = string.Format(VALUE_FORMAT, value);
        uiAnimation.Popup(UIAnimationLogic.PopupType.normal);
    }

}
