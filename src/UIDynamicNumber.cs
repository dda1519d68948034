using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A number that counts towards its target at speed units a second. The further it is from the
/// target, the faster it counts: from minDiffToSpeed on the speed grows, up to maxSpeedMultiplier
/// times at maxDiffToSpeed.
/// </summary>
public class UIDynamicNumber : MonoBehaviour
{
    public float speed = 100f;
    public float maxSpeedMultiplier = 1f;
    public float minDiffToSpeed = 100f;
    public float maxDiffToSpeed = 1000f;

    public int TargetValue { get; set; }

    private Text numberText;
    private float currentValue;

    public int CurrentValue
    {
        get { return (int)currentValue; }
        set
        {
            currentValue = value;
            ShowValue();
        }
    }

    void Awake()
    {
        numberText = GetComponent<Text>();
    }

    void Update()
    {
        float diff = Mathf.Abs(TargetValue - currentValue);
        if (diff == 0f)
        {
            return;
        }
        float multiplier = Mathf.Lerp(1f, maxSpeedMultiplier, Mathf.InverseLerp(minDiffToSpeed, maxDiffToSpeed, diff));
        currentValue = Mathf.MoveTowards(currentValue, TargetValue, speed * multiplier * Time.unscaledDeltaTime);
        ShowValue();
    }

    private void ShowValue()
    {
        if (numberText != null)
        {
            numberText.text = CurrentValue.ToString();
        }
    }
}
