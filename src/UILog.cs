/*
 * Shows a message with confirm and close buttons and keeps their callbacks until one is pressed; a
 * press hides the window first and then runs its callback. A log can pause the game by setting the
 * time scale to zero, taking the scale saved by any other pausing log in the scene, so the scale
 * comes back only when the last pausing log hides. A stacked window is taken off the global canvas
 * list and destroyed on hide; any other log is only deactivated.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message window with a confirm button and a close (cancel) button. A stacked window
/// (isMultipleInstance) is removed when hidden; the session log stays and is only hidden.
/// </summary>
public class UILog : MonoBehaviour
{
    public Text logText;
    public GameObject confirmButton;
    public Text confirmButtonText;
    public GameObject closeButton;
    public Text closeButtonText;

    public bool isMultipleInstance;

    public bool isShowing { get; private set; }
    public object Source { get; private set; }

    private Action onConfirm;
    private Action onClose;
    private bool pausedGame;
    private float timeScaleBeforePause;

    public void ShowLog(string logs, bool append, bool pauseGame, bool editorOnly, bool hideCloseButton, Action onConfirmButtonClicked, string confirmText, Action onCloseButtonClicked, object source)
    {
        Source = source;
        // With append set and the window already showing, the new text goes on a new line under
        // the old one; otherwise it replaces it.
        Show(append && isShowing ? logText.text + "\n" + logs : logs, true, confirmText, onConfirmButtonClicked, !hideCloseButton, null, onCloseButtonClicked, pauseGame);
    }

    public void ShowLog(string message, bool isPositive, bool isGlobal, bool hasCancel, bool hasConfirm, Action onYes, string yes, Action onNo = null, string no = null)
    {
        // This overload never pauses the game.
        Show(message, hasConfirm, yes, onYes, hasCancel, no, onNo, false);
    }

    private void Show(string message, bool hasConfirm, string confirmText, Action _onConfirm, bool hasClose, string closeText, Action _onClose, bool pauseGame)
    {
        logText.text = message;
        onConfirm = _onConfirm;
        onClose = _onClose;
        confirmButton.SetActive(hasConfirm);
        // A null label keeps the button's current text.
        if (confirmText != null)
        {
            confirmButtonText.text = confirmText;
        }
        closeButton.SetActive(hasClose);
        if (closeText != null)
        {
            closeButtonText.text = closeText;
        }
        // The pausedGame check stops a second show of the same log from saving the zero time scale
        // it set itself.
        if (pauseGame && !pausedGame)
        {
            // A log shown over another pausing log keeps the time scale from before the first pause.
            UILog other = OtherPausingLog();
            timeScaleBeforePause = other != null ? other.timeScaleBeforePause : Time.timeScale;
            pausedGame = true;
            Time.timeScale = 0f;
        }
        gameObject.SetActive(true);
        isShowing = true;
    }

    public void OnConfirmButtonClicked()
    {
        // Hiding first, which also restores the time scale, lets a callback show this log again
        // without being hidden right after.
        Action action = onConfirm;
        HideLog();
        if (action != null)
        {
            action();
        }
    }

    public void OnCloseButtonClicked()
    {
        Action action = onClose;
        HideLog();
        if (action != null)
        {
            action();
        }
    }

    private UILog OtherPausingLog()
    {
        return Array.Find(FindObjectsOfType<UILog>(), log => log != this && log.pausedGame);
    }

    public void HideLog()
    {
        isShowing = false;
        if (pausedGame)
        {
            pausedGame = false;
            // The game goes on only once no pausing log is left, whatever order they close in.
            if (OtherPausingLog() == null)
            {
                // Example: two logs pause at scale 1 and both save 1; closing either leaves time
                // at 0, and closing the other restores 1.
                Time.timeScale = timeScaleBeforePause;
            }
        }
        if (isMultipleInstance)
        {
            Singleton<UIGlobalCanvas>.Instance.RemoveFromUILogList(this);
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
