using UnityEngine;

/// <summary>
/// Rates a battle when it is settled. Each rating row goes from A (best) to E: hero deaths, battle
/// time, hits taken, dropped balls, and in survival the highest combo and the direct shots. The
/// total score is the score of the zombies killed plus 1000 for every grade above E on the rated
/// rows; the star thresholds of parameters are compared against it. The saved and current star
/// counts are written by the battle controller while it settles.
/// </summary>
public class LevelStarRatingLogic : MonoBehaviour
{
    public StarRatingDynamicParameters parameters;
    public StarRatingCollectiveData scores;

    public int totalScore;
    public int survivalScore;

    public int savedNormalStar;
    public int savedEliteStar;
    public int savedChallengeStar;
    public int curNormalStar;
    public int curEliteStar;
    public int curChallengeStar;

    const int scorePerGrade = 1000;

    int killScore;

    void OnEnable()
    {
        DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
    }

    void OnDisable()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
    }

    void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
    {
        DamagableZombieLogic zombieLogic = sender as DamagableZombieLogic;
        Zombie zombie = zombieLogic != null ? zombieLogic.GetClassInstance() as Zombie : null;
        if (zombie != null && zombie.BaseData != null)
        {
            killScore += zombie.BaseData.score;
        }
    }

    /// <summary>
    /// Grades the finished battle and computes totalScore, and in survival survivalScore.
    /// </summary>
    public void SettleScore(BattleController battle, int playerFarthestLevel, int tier, int phase, BattleController.Result result)
    {
        scores.rating_deadTimes = Grade(battle.currentHeroDeaths, 0, 1, 2, 3);
        scores.rating_duration = Grade(battle.CurrentBattleTime, 60, 120, 180, 300);
        scores.rating_damageTaken = Grade(battle.totalDamageCountReceived, 5, 10, 20, 40);
        scores.rating_ballDrop = Grade(battle.ballLossRetrieve, 0, 1, 3, 5);
        scores.rating_combo = GradeHigh(battle.comboManager != null ? battle.comboManager.HighestCombo : 0, 50, 30, 20, 10);
        scores.rating_directHit = GradeHigh(battle.directShoot, 20, 10, 5, 1);

        int grades = Points(scores.rating_deadTimes) + Points(scores.rating_duration) + Points(scores.rating_damageTaken) + Points(scores.rating_ballDrop);
        totalScore = killScore + grades * scorePerGrade;

        if (battle.CurrentLevelMode == LevelMode.survival)
        {
            grades += Points(scores.rating_combo) + Points(scores.rating_directHit);
            survivalScore = killScore + grades * scorePerGrade;
        }
    }

    /// <summary>
    /// A for a value at or under a, B at or under b, and so on; E above d.
    /// </summary>
    static StarRatingCollectiveData.Rating Grade(int value, int a, int b, int c, int d)
    {
        if (value <= a) return StarRatingCollectiveData.Rating.A;
        if (value <= b) return StarRatingCollectiveData.Rating.B;
        if (value <= c) return StarRatingCollectiveData.Rating.C;
        if (value <= d) return StarRatingCollectiveData.Rating.D;
        return StarRatingCollectiveData.Rating.E;
    }

    /// <summary>
    /// A for a value at or over a, B at or over b, and so on; E under d.
    /// </summary>
    static StarRatingCollectiveData.Rating GradeHigh(int value, int a, int b, int c, int d)
    {
        return Grade(-value, -a, -b, -c, -d);
    }

    static int Points(StarRatingCollectiveData.Rating rating)
    {
        return StarRatingCollectiveData.Rating.E - rating;
    }
}
