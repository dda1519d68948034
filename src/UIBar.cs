using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A fill bar (health, experience, timers). SetValue sets where the bar goes; with updateSmoothly
/// the shown value moves there over time, otherwise at once. OnUIBarReachMax is raised when the
/// shown value reaches the maximum, OnUIBarReachedZero when it reaches zero.
/// </summary>
public class UIBar : MonoBehaviour
{
    public enum UIBarMode
    {
        normal,
        colorLerp
    }

    public Image realFill;
    public UIBarMode curFillMode;
    public Color emptyColor = Color.red;
    public Color fullColor = Color.green;
    public bool updateSmoothly = true;
    /// <summary>
    /// Share of the whole bar the shown value moves per second.
    /// </summary>
    public float smoothSpeed = 1f;

    public event Action OnUIBarReachMax;
    public Action<UIBar> OnUIBarReachedZero;

    protected float maxValue = 1f;
    protected float targetValue;
    protected float currentValue;

    public float MaxValue
    {
        get { return maxValue; }
        set { maxValue = value; }
    }

    /// <summary>
    /// The shown value; setting it also sets where the bar goes, so the bar stays there.
    /// </summary>
    public float CurrentValue
    {
        get { return currentValue; }
        set { currentValue = targetValue = value; }
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    public void SetValue(float value)
    {
        targetValue = value;
    }

    public void UpdateInstantly()
    {
        currentValue = targetValue;
        Draw();
    }

    protected virtual void Update()
    {
        float previous = currentValue;
        if (updateSmoothly)
        {
            currentValue = Mathf.MoveTowards(currentValue, targetValue, maxValue * smoothSpeed * Time.unscaledDeltaTime);
        }
        else
        {
            currentValue = targetValue;
        }
        Draw();
        if (previous < maxValue && currentValue >= maxValue && OnUIBarReachMax != null)
        {
            OnUIBarReachMax();
        }
        if (previous > 0f && currentValue <= 0f && OnUIBarReachedZero != null)
        {
            OnUIBarReachedZero(this);
        }
    }

    private void Draw()
    {
        if (realFill == null)
        {
            return;
        }
        float ratio = maxValue > 0f ? Mathf.Clamp01(currentValue / maxValue) : 0f;
        realFill.fillAmount = ratio;
        if (curFillMode == UIBarMode.colorLerp)
        {
            realFill.color = Color.Lerp(emptyColor, fullColor, ratio);
        }
    }
}
