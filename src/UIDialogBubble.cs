using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A speech bubble. It shows its text (typed letter by letter, typed over and over, or all at
/// once), stays at least minWait and at most maxWait seconds, closes after FinishDialog once
/// minWait has passed, and then removes itself.
/// </summary>
public class UIDialogBubble : MonoBehaviour
{
    public enum Style
    {
        normal,
        typing,
        repeatTyping
    }

    public Text dialogText;
    public Image bubbleImage;
    /// <summary>
    /// Seconds per letter while typing.
    /// </summary>
    public float typingInterval = 0.03f;

    public Action OnDialogBegan;
    public Action OnDialogOver;

    private bool finishRequested;

    public void StartDialog(string txt, float minWait, float maxWait, bool inWorldCanvas, Color bubbleColor, Color fontColor, Style style)
    {
        bubbleImage.color = bubbleColor;
        dialogText.color = fontColor;
        StartDialog(txt, minWait, maxWait, inWorldCanvas, style);
    }

    public void StartDialog(string txt, float minWait, float maxWait, bool inWorldCanvas, Style style)
    {
        finishRequested = false;
        StartCoroutine(DialogCoroutine(txt, minWait, maxWait, style));
    }

    public void FinishDialog()
    {
        finishRequested = true;
    }

    private IEnumerator DialogCoroutine(string txt, float minWait, float maxWait, Style style)
    {
        if (OnDialogBegan != null)
        {
            OnDialogBegan();
        }
        float startTime = Time.realtimeSinceStartup;
        int letters = style == Style.normal ? txt.Length : 0;
        float nextLetterTime = startTime;
        while (true)
        {
            float elapsed = Time.realtimeSinceStartup - startTime;
            if (elapsed >= maxWait || (finishRequested && elapsed >= minWait))
            {
                break;
            }
            if (letters < txt.Length && Time.realtimeSinceStartup >= nextLetterTime)
            {
                letters++;
                nextLetterTime = Time.realtimeSinceStartup + typingInterval;
            }
            else if (letters >= txt.Length && style == Style.repeatTyping && Time.realtimeSinceStartup >= nextLetterTime + 1f)
            {
                letters = 0;
            }
            dialogText.text = txt.Substring(0, letters);
            yield return null;
        }
        if (OnDialogOver != null)
        {
            OnDialogOver();
        }
        Destroy(gameObject);
    }
}
