/*
 * Shows a debug panel that lists analytics events so their order can be checked. setPanel walks
 * AnalyticsManager.analyticToggleList and wraps each funnel event as ok or not ok, depending on
 * whether its parsed index equals its position among the funnel events so far. It marks trigger
 * events yellow and writes a fixed number of lines into the text box. showPanel rebuilds this text
 * each time the panel opens; hidePanel only deactivates the objects.
 */
using TMPro;
using UnityEngine;

public class UI_FunnelDebugPanel : MonoBehaviour
{
    /// <summary>
    /// Both wrappers are format strings that take the analytic as {0}.
    /// </summary>
    public string okWrapper;
    public string notOkWrapper;
    public TextMeshProUGUI textbox;
    public GameObject background;
    public GameObject foreground;
    public Animator myAnimator;
    /// <summary>
    /// Number of text rows; later entries wrap back to the first row.
    /// </summary>
    private int lines = 28;

    public void setPanel()
    {
        string[] lineArray = new string[lines];
        int i = 0;
        int funnelEventCount = 0;
        foreach (AnalyticToggle at in AnalyticsManager.analyticToggleList)
        {
            if (AnalyticsManager.isFunnelEvent(at.analytic))
            {
                // funnelEventCount rises for every funnel event, matched or not, so parsed indices
                // 0, 2, 3 are compared with 0, 1, 2 and give ok, not ok, not ok.
                if ((int)AnalyticsManager.parseFunnelEvent(at.analytic) == funnelEventCount)
                {
                    // With 28 rows the 30th entry (i = 29) lands on row 1 and is appended after a
                    // tab.
                    if (string.IsNullOrEmpty(lineArray[i % lines]))
                        lineArray[i % lines] = string.Format(okWrapper, at.analytic);
                    else
                        lineArray[i % lines] += string.Format("\t" + okWrapper, at.analytic);
                }
                else
                {
                    if (string.IsNullOrEmpty(lineArray[i % lines]))
                        lineArray[i % lines] = string.Format(notOkWrapper, at.analytic);
                    else
                        lineArray[i % lines] += string.Format("\t" + notOkWrapper, at.analytic);
                }
                i++; funnelEventCount++;
            }
            // Checked separately from the funnel test. A trigger takes a slot but does not advance
            // funnelEventCount, and an analytic passing both tests takes two slots.
            if (AnalyticsManager.isTriggerEvent(at.analytic))
            {
                if (string.IsNullOrEmpty(lineArray[i % lines]))
                    lineArray[i % lines] = string.Format("<color=yellow>{0}</color>", at.analytic);
                else
                    lineArray[i % lines] += string.Format("\t<color=yellow>{0}</color>", at.analytic);
                i++;
            }
        }
        string debugString = string.Empty;
        // Unfilled rows are null, which concatenation treats as empty, so the text always has one
        // line break per row.
        foreach (string s in lineArray)
            debugString += s + "\r\n";
        textbox.text = debugString;
    }

    public void showPanel()
    {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI,
            SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_windowOpen), false);
        background.SetActive(true);
        foreground.SetActive(true);
        // Layer -1 with normalized time 0 restarts Panel_Focus from its start on each show.
        myAnimator.Play("Panel_Focus", -1, 0);
        setPanel();
    }
    public void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
    }
}
