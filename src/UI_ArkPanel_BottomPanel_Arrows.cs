/*
 * Manages the bouncing arrow marker that follows the selected ark tab. setMyParent moves it under
 * a button and starts a loop that slides the inner right arrow back and forth around its recorded
 * rest position. hideArrows turns off every child and restores that rest position. A separate pop
 * animation scales the left and right arrows by a fading factor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UI_ArkPanel_BottomPanel_Arrows : MonoBehaviour
{
    public GameObject leftArrow, rightArrow, rightArrowInner, downArrow;
    public float moveDistance, moveUpTime, moveDownTime;

    float popTime, popScale;

    Vector3 originalPosition;
    Vector3 originalScale;

    public void showArrows()
    {
        // The rest position is captured each time the arrows are shown, and both hideArrows and
        // the bounce loop work from it.
        originalPosition = rightArrowInner.transform.localPosition;
        rightArrow.gameObject.SetActive(true);
        StartCoroutine(moveUpAndDown());
    }

    public void hideArrows()
    {
        foreach(Transform t in transform)
        {
            t.gameObject.SetActive(false);
        }

        rightArrowInner.transform.localPosition = originalPosition;
        StopAllCoroutines();
    }

    public void setMyParent(Transform otherTransform)
    {
        // After reparenting, zero offsets put the rect edges on its anchors inside the new button.
        gameObject.transform.SetParent(otherTransform);
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        gameObject.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        gameObject.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        showArrows();
    }

    /// <summary>
    /// Uses unscaled time so the bounce continues when the game's time scale changes. Example:
    /// moveDistance 10 swings between x - 10 and x + 10 of the rest position, and each leg starts
    /// wherever the previous one stopped.
    /// </summary>
    IEnumerator moveUpAndDown()
    {
        Vector3 upPosition = originalPosition + Vector3.left * moveDistance;
        Vector3 downPosition = originalPosition - Vector3.left * moveDistance;

        while (true)
        {

            float timer = 0.0f;
            Vector3 startPosition = rightArrowInner.transform.localPosition;
            while (timer < moveDownTime)
            {
                timer += Time.unscaledDeltaTime;
                rightArrowInner.transform.localPosition = Vector3.Lerp(startPosition, downPosition, timer / moveDownTime);
                yield return null;
            }


            timer = 0.0f;
            startPosition = rightArrowInner.transform.localPosition;
            while (timer < moveUpTime)
            {
                timer += Time.unscaledDeltaTime;
                rightArrowInner.transform.localPosition = Vector3.Lerp(startPosition, upPosition, timer / moveUpTime);
                yield return null;
            }
            yield return null;
        }
    }

    void startPop()
    {
        // Started and stopped by name so that a repeated pop restarts instead of stacking.
        StopCoroutine("popArrows");
        StartCoroutine("popArrows");
    }

    IEnumerator popArrows()
    {
        originalScale = transform.localScale;
        float timer = popTime;
        float timerMax = popTime;
        float scale = popScale;
        while(timer>0)
        {
            // The scale factor falls linearly from 1 + popScale to 1 over popTime.
            setArrowsScale(1 + scale * (timer / timerMax));
            timer -= Time.deltaTime;
            yield return null;
        }
        transform.localScale = originalScale;
    }

    void setArrowsScale(float scale)
    {
        // The left arrow keeps a negated x scale so it stays a mirror image of the right one.
        leftArrow.transform.localScale = new Vector3(-originalScale.x, originalScale.y, originalScale.z) * scale;
        rightArrow.transform.localScale = originalScale * scale;
    }

}
