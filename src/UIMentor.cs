using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The mentor's dialog panel: a speaker's avatar on the left or the right and a line of text,
/// typed letter by letter or shown at once. A tap shows the whole line, and a further tap (once
/// minWait has passed) closes it unless the line is to be closed by the game (manualSkip). A line
/// closes itself after maxWait, or after duration when one is given, or once read with autoDismiss.
/// </summary>
public class UIMentor : MonoBehaviour, IPointerClickHandler
{
    public GameObject dialogPanel;
    public Text dialogText;
    public Image leftAvatar;
    public Image rightAvatar;
    public Image fader;
    /// <summary>
    /// The avatar of the speakers that are not heroes.
    /// </summary>
    public Sprite mentorAvatar;
    /// <summary>
    /// Where the panel can stand, chosen by SetPositions.
    /// </summary>
    public RectTransform[] positions;
    public float typingInterval = 0.03f;
    /// <summary>
    /// Seconds an autoDismiss line stays once fully shown.
    /// </summary>
    public float readingTime = 2f;

    public bool isShowing { get; private set; }
    public bool shownAll { get; private set; }

    private Vector2 defaultPosition;
    private bool hasDefaultPosition;
    private bool tapSkippable;
    private float lineStartTime;
    private float minWait;
    private Coroutine lineCoroutine;

    public void InGameSay(SingleDialogData data, bool useTypewriter = true, bool forceTime = true, bool dontSetTime = false, float minWait = 0.2f, float maxWait = 999f, float duration = -1f, Extent shakeExtent = Extent.none, bool autoDismiss = false, bool forceSkippable = false)
    {
        ShowLine(data, data.speaker == CharacterAvatar.Mentor, useTypewriter, minWait, duration > 0f ? duration : maxWait, autoDismiss, forceSkippable || !data.manualSkip);
    }

    public void Say(SingleDialogData data, bool isRight = true)
    {
        ShowLine(data, isRight, true, 0.2f, 999f, false, !data.manualSkip);
    }

    public void Say(string content, bool isRight = true, CharacterAvatar speaker = CharacterAvatar.Mentor, bool useTypewriter = true, bool forceTime = true, bool dontSetTime = false, bool manualSkip = false, float minWait = 0.2f, float maxWait = 999f)
    {
        SingleDialogData data = new SingleDialogData { speaker = speaker, content = content, manualSkip = manualSkip };
        ShowLine(data, isRight, useTypewriter, minWait, maxWait, false, !manualSkip);
    }

    public void Chat(SingleDialogData[] dialog, int position, bool showMask, bool startFromRight)
    {
        StartCoroutine(ChatCoroutine(dialog, position, showMask, startFromRight));
    }

    /// <summary>
    /// Shows the lines one after another at the given position; the side changes whenever the
    /// speaker does. onShownAll is called once the last line is fully shown.
    /// </summary>
    public IEnumerator ChatCoroutine(SingleDialogData[] dialog, int position, bool showMask, bool startFromRight = true, Action onShownAll = null)
    {
        SetPositions(position);
        if (showMask)
        {
            fader.CrossFadeAlpha(0.5f, 0.3f, true);
            fader.raycastTarget = true;
        }
        bool isRight = startFromRight;
        for (int i = 0; i < dialog.Length; i++)
        {
            if (i > 0 && dialog[i].speaker != dialog[i - 1].speaker)
            {
                isRight = !isRight;
            }
            ShowLine(dialog[i], isRight, true, 0.2f, 999f, false, !dialog[i].manualSkip);
            if (i == dialog.Length - 1)
            {
                yield return new WaitUntil(() => shownAll);
                if (onShownAll != null)
                {
                    onShownAll();
                }
            }
            yield return new WaitWhile(() => isShowing);
        }
        if (showMask)
        {
            fader.CrossFadeAlpha(0f, 0.3f, true);
            fader.raycastTarget = false;
        }
    }

    public void SetPositions(int index)
    {
        RectTransform panel = dialogPanel.GetComponent<RectTransform>();
        if (!hasDefaultPosition)
        {
            defaultPosition = panel.anchoredPosition;
            hasDefaultPosition = true;
        }
        panel.anchoredPosition = positions[index].anchoredPosition;
    }

    public void ResetPosition()
    {
        if (hasDefaultPosition)
        {
            dialogPanel.GetComponent<RectTransform>().anchoredPosition = defaultPosition;
        }
    }

    /// <summary>
    /// Closes the current line at once.
    /// </summary>
    public void SkipCurrent()
    {
        Hide();
    }

    public void Hide()
    {
        if (lineCoroutine != null)
        {
            StopCoroutine(lineCoroutine);
            lineCoroutine = null;
        }
        dialogPanel.SetActive(false);
        isShowing = false;
        shownAll = true;
    }

    /// <summary>
    /// Lets go of the avatar pictures before a scene is loaded.
    /// </summary>
    public void ClearAssetReference()
    {
        leftAvatar.sprite = null;
        rightAvatar.sprite = null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isShowing)
        {
            return;
        }
        if (!shownAll)
        {
            shownAll = true;
        }
        else if (tapSkippable && Time.realtimeSinceStartup - lineStartTime >= minWait)
        {
            SkipCurrent();
        }
    }

    private void ShowLine(SingleDialogData data, bool isRight, bool useTypewriter, float _minWait, float maxWait, bool autoDismiss, bool skippable)
    {
        if (lineCoroutine != null)
        {
            StopCoroutine(lineCoroutine);
        }
        if (data.leftRight != LeftRight.whichever)
        {
            isRight = data.leftRight == LeftRight.right;
        }
        Image avatar = isRight ? rightAvatar : leftAvatar;
        rightAvatar.enabled = isRight;
        leftAvatar.enabled = !isRight;
        Hero hero = Singleton<HeroPool>.Instance.GetHeroTemplate((int)data.speaker);
        avatar.sprite = hero != null ? hero.DialogIcon : mentorAvatar;

        minWait = _minWait;
        tapSkippable = skippable;
        lineStartTime = Time.realtimeSinceStartup;
        shownAll = !useTypewriter;
        isShowing = true;
        dialogPanel.SetActive(true);
        lineCoroutine = StartCoroutine(LineCoroutine(data.content, maxWait, autoDismiss));
    }

    private IEnumerator LineCoroutine(string content, float maxWait, bool autoDismiss)
    {
        int letters = 0;
        float nextLetterTime = lineStartTime;
        float shownAllTime = -1f;
        while (Time.realtimeSinceStartup - lineStartTime < maxWait)
        {
            if (!shownAll && Time.realtimeSinceStartup >= nextLetterTime)
            {
                letters++;
                nextLetterTime = Time.realtimeSinceStartup + typingInterval;
                shownAll = letters >= content.Length;
            }
            dialogText.text = shownAll ? content : content.Substring(0, letters);
            if (shownAll && shownAllTime < 0f)
            {
                shownAllTime = Time.realtimeSinceStartup;
            }
            if (autoDismiss && shownAllTime >= 0f && Time.realtimeSinceStartup - shownAllTime >= readingTime)
            {
                break;
            }
            yield return null;
        }
        lineCoroutine = null;
        Hide();
    }
}
