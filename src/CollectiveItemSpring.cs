/*
 * Reward item that credits its reward to the player as soon as it is dropped, emits particles in
 * proportion to its amount, and reports arrival after delayDisappearTime seconds.
 */
using UnityEngine;
using System.Collections;

public class CollectiveItemSpring : CollectiveItem {

    public ItemType rewardType;
    ParticleSystem particle;
    public float delayDisappearTime = 2;
    public bool dynamicEmissionRatio = true;
    public float emisionRatio = 1;

    public override void Awake()
    {
        base.Awake();
        particle = GetComponent<ParticleSystem>();
    }

    public override int currentAmount
    {
        get
        {
            return base.currentAmount;
        }
        set
        {
            base.currentAmount = value;
            if (particle != null && dynamicEmissionRatio)
            {
                // E.g. amount 7 with emisionRatio 0.5 emits ceil(3.5) = 4 particles; base.OnDrop
                // assigns the amount, so every drop triggers this.
                particle.GetComponent<ParticleSystem>().Emit(Mathf.CeilToInt(currentAmount * emisionRatio));
            }
        }
    }
    
    #region IDroppable implementation

    public override void OnDrop(int _amount)
    {
        base.OnDrop(_amount);


        Reward reward = new Reward(rewardType, currentAmount);
        if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
        {
            if (reward.myRewardType == ItemType.gold)
            { //特别之处改变价值
                // In survival mode gold is scaled, e.g. 10 coins × multiplier 1.5 × squared
                // difficulty ratio 2 = 30.
                reward.amount = Mathf.RoundToInt(reward.amount * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.survivalModeDroppableCoinAmountMultiplier * (SingleInstance<BattleController>.Instance.CurrentStage as SurvivalModeStageController).SquaredLevelDifficultyToBasicDifficulty);
            }
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(reward);
        // The item stays in place until the delay ends, though the reward is already credited.
        StartCoroutine(DelayedReachDestination());
    }

    IEnumerator DelayedReachDestination()
    {
        yield return new WaitForSeconds(delayDisappearTime);
        OnDestinationReached(gameObject);
    }
    #endregion
}
