using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line of the level's elite objectives before and after a battle: winning in elite
/// difficulty or a challenge, with a mark once it is done.
/// </summary>
public class UI_PreAndPostBattleChallengeItem : MonoBehaviour
{
    public Text descriptionText;
    public GameObject doneMark;

    public void SetElite(LevelPointProgressData progress)
    {
        descriptionText.text = Singleton<TextDatabase>.Instance.uielementData.elite;
        setlevelState(progress.e > 0);
    }

    public void SetObjective(LevelChallenge challenge, LevelPointProgressData progress)
    {
        descriptionText.text = challenge.GetCondition();
        setlevelState(progress.c > 0 || challenge.state == LevelChallenge.State.success || challenge.state == LevelChallenge.State.completedOnce);
    }

    public void setlevelState(bool done)
    {
        doneMark.SetActive(done);
    }
}
