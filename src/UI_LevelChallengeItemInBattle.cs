/*
 * Shows one level challenge during battle. SetObjective stores the challenge, hides the progress
 * bar for negative-progress challenges and refreshes the display. UpdateInfo rewrites the
 * condition, the bar fill and the progress text from the challenge's current state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_LevelChallengeItemInBattle : MonoBehaviour 
{
    public Text description;
	public Text progress;
	public Image progressBar;
    public Image line;
	public Color failedColor = Color.red;

	LevelChallenge challenge;
	public void SetObjective(LevelChallenge _challenge, bool hideSeperateLine = false)
	{
		challenge = _challenge;
		if(challenge.negativeProgress && progressBar != null)
		{
			progressBar.enabled = false;
		}
		UpdateInfo();
        if (hideSeperateLine && line != null)
        {
            line.gameObject.SetActive(false);
        }
	}

	public void UpdateInfo()
	{
        description.text = challenge.GetCondition();
		// Without a progress bar, only the condition text is updated and the progress text is left
		// as it was.
		if(progressBar == null)
		{
			return;
		}
		if (!challenge.negativeProgress)
		{
			progressBar.fillAmount = challenge.GetProgress();
		}
		// Challenges that have not started or are completed once show empty progress text. Every
		// other state shows progress info, in failedColor when the challenge has failed.
		if(challenge.state == LevelChallenge.State.notStarted || challenge.state == LevelChallenge.State.completedOnce)
		{
			progress.text = string.Empty;
		}
		else
		{
			progress.text = challenge.GetProgressInfo();
			if(challenge.state == LevelChallenge.State.failed)
			{
				progress.color = failedColor;
			}
		}
	}
}
