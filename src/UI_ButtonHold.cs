/*
 * Repeat-on-hold button. Pressing arms a hold; once the hold passes minHoldTime, Update fires
 * tickEvent at intervals that shrink toward minTickTime, with more invocations per tick as the
 * hold goes on. Releasing, leaving the button or disabling the object ends the hold.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UI_ButtonHold : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    private bool isDown;
    private float downTime, ticker, tickerTime;

    public float minHoldTime, startTickTime, minTickTime;

    [Range(0f, 1f)]
    public float tickReductionMultiplier = 0.9f;
    public float repeatAmountMultiplier = 1.05f;
    public int maxRepeatAmount = 20;
    private float repeatAmount = 1f;

    public bool interactable = true;
    public UnityEvent tickEvent;

    public void OnEnable()
    {
    }

    public void OnDisable()
    {
        // Without this reset, a button disabled mid-hold would keep firing when it is re-enabled.
        isDown = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isDown = true;
        // The unscaled clock keeps the hold delay working while timeScale is 0, and the countdown
        // below uses Time.unscaledDeltaTime as well.
        downTime = Time.realtimeSinceStartup;
        tickerTime = startTickTime;
        ticker = startTickTime;
        repeatAmount = 1f;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDown = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isDown = false;
    }

    public void setInteractable(bool toggle)
    {
        this.interactable = toggle;
    }

    void Update()
    {
        if (isDown && interactable)
        {
            if (Time.realtimeSinceStartup - downTime > minHoldTime)
            {
                if (ticker < 0f)
                {
                    // Intervals shrink geometrically: startTickTime 0.5 with multiplier 0.9 gives
                    // gaps of 0.5, 0.45 and 0.405 seconds, never below minTickTime.
                    tickerTime *= tickReductionMultiplier;
                    if (tickerTime < minTickTime)
                    {
                        tickerTime = minTickTime;
                    }
                    ticker = tickerTime;

                    // The loop runs once per integer below the clamped value, so repeatAmount 1
                    // gives one call and 1.05 gives two, with at most maxRepeatAmount calls.
                    for (int i = 0; i < Mathf.Clamp(repeatAmount, 1f, maxRepeatAmount); i++)
                    {
                        tickEvent.Invoke();
                    }
                    repeatAmount *= repeatAmountMultiplier;
                }
                else
                {
                    ticker -= Time.unscaledDeltaTime;
                }
            }
        }
    }
}
