/*
 * Runs a UnityEvent once the pointer has been held down on this UI element for longer than
 * minWaitTime unscaled seconds. Lifting the pointer or leaving the element cancels the hold.
 * Outside debug builds, the object deactivates itself whenever it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DebugHoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public UnityEvent action;
    public float minWaitTime = 5f;

    bool canTrigger = true;
    /// <summary>
    /// A value of -1 means no hold is in progress. Update counts only while timer is zero or above.
    /// </summary>
    float timer = -1f;
    void Awake()
    {
        
    }

    void Update()
    {
        if(timer >= 0f)
        {
            timer += Time.unscaledDeltaTime;
            if(timer > minWaitTime)
            {
                action.Invoke();
                timer = -1f;
            }
        }
    }

    void OnEnable()
    {
        if(!Debug.isDebugBuild)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        canTrigger = true;
        timer = -1f;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        canTrigger = true;
        timer = -1f;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!canTrigger)
        {
            return;
        }
        timer = 0f;
    }
}
