/*
 * Spawns a smaller copy of the current hero's ball each time the combo count hits the next
 * threshold, up to six copies per stage. ComboManager's combo event drives the cloning. The
 * stage-finished event resets the copy count and the threshold index, and the condition text lists
 * the thresholds and the cap.
 */
using UnityEngine;

public class LevelChallengeCloneWars : LevelChallengeSpecialMode
{
    AttributeModifier ballRadiusModifier;

    int clonedAmount, curComboThresholdIndex;
    int maxAmount = 6;
    /// <summary>
    /// The index moves one step per clone: combo 3 gives the first clone and makes 6 the next
    /// target, then 9, and so on. The sixth clone needs a combo divisible by 24, and the index
    /// never moves past that last entry.
    /// </summary>
    int[] comboThreshold = new int[] { 3, 6, 9, 12, 18, 24 };

    string thresholdsCondition = string.Empty;

    public LevelChallengeCloneWars()
    {
        type = Type.cloneWars;
    }
    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        ballRadiusModifier = new AttributeModifier(0.5f, AttributeModifierAlgorithmType.Equal);
        // Builds "3/6/9/12/18/24" for the description's first placeholder.
        for (int i = 0; i < comboThreshold.Length; i++)
        {
            if (i == comboThreshold.Length - 1)
            {
                thresholdsCondition += comboThreshold[i];
            }
            else
            {
                thresholdsCondition += string.Format("{0}/", comboThreshold[i]);
            }
        }
        return base.SetCondition(data);
    }
    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }
        try
        {
            // {0} receives the threshold list and {1} the cap of 6. If the description's
            // placeholders don't match, FormatException is thrown and the raw description is shown
            // instead.
            return string.Format(m_textData.description, thresholdsCondition, maxAmount);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }
    public override void StartTracking()
    {
        state = State.running;
        curComboThresholdIndex = 0;
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        BattleController.OnStageStart += BattleController_OnStageStart;
        BattleController.OnStageFinished += BattleController_OnStageFinished;
    }
    void BattleController_OnStageFinished(int stageId)
    {
        curComboThresholdIndex = 0;
        clonedAmount = 0;
    }
    void BattleController_OnStageStart(int stageId)
    {
        // This handler's only effect is to remove itself when stage 0 starts.
        if (stageId == 0)
        {
            BattleController.OnStageStart -= BattleController_OnStageStart;
        }
    }
    void ComboManager_OnComboAdded(int curCombo)
    {
        // The combo is tested only against the current threshold; with the index on 6, combo 6 or
        // 12 triggers a clone but 9 does not.
        if (curCombo % comboThreshold[curComboThresholdIndex] == 0 && clonedAmount < maxAmount)
        {
            clonedAmount++;
            if (curComboThresholdIndex < comboThreshold.Length - 1)
            {
                curComboThresholdIndex++;
            }

            // The ball comes from whichever hero is current when the combo lands. With no ball
            // nothing is cloned, but the count and index have already advanced.
            PinballGameLogic pinballGameLogic = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;
            if (pinballGameLogic != null)
            {
                CloneBallsCoroutine(pinballGameLogic, pinballGameLogic.GetComponent<PinballPhysicalLogic>());
            }
        }
    }

    public override void StopTracking()
    {
        base.StopTracking();
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        BattleController.OnStageFinished -= BattleController_OnStageFinished;
        BattleController.OnStageStart -= BattleController_OnStageStart;
    }
    void CloneBallsCoroutine(PinballGameLogic pinballGameLogic, PinballPhysicalLogic pinballPhysic)
    {
        // The clone gets radius attribute 0.5 and deals out-of-bound damage as a clone; the
        // physics reapply and ground adjustment are then run on the clone.
        PinballGameLogic clonePinball = pinballGameLogic.CloneBall(false, false, false, false);
        clonePinball.dealOutOfBoundDamageAsClone = true;
        PinballPhysicalLogic clonePhysic = clonePinball.GetComponent<PinballPhysicalLogic>();
        clonePhysic.RadiusAttribute.AddModifier(ballRadiusModifier);

        clonePhysic.ApplyBallPhysicalAttributes(true);
        clonePhysic.AdjustVerticalPositionOnGround(true);
    }
}
