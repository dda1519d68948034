/*
 * Damages fire heroes and heals water heroes every few seconds during rainy weather, through a
 * coroutine started on the BattleController. StartTracking starts the coroutine and keeps its
 * handle, and StopTracking stops it. Fire damage is a level-based percentage of MaxHP that never
 * takes a hero below 1 HP. Water healing is a fixed 1% of MaxHP.
 */
using System.Collections;
using UnityEngine;

public class LevelChallengeRainyEffectAugmentDot : LevelChallengeMod
{
    public LevelChallengeRainyEffectAugmentDot()
    {
        type = Type.rainyEffectAugmentDot;
    }

    private int interval = 3;

    private int damageToFireHero
    {
        get
        {
            int damagePercent = 1;
            // Any mode other than survival, any or adventure deals 1%.
            if(levelMode == LevelMode.survival || levelMode == LevelMode.any)
            {
                // Level 1 gives 2% here and 4% in adventure.
                damagePercent = 1 + level;
            }
            else if(levelMode == LevelMode.adventure)
            {
                damagePercent = 3 + level;
            }
            return damagePercent;
        }
    }

    private int healToWaterHero = 1;

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, damageToFireHero, healToWaterHero, interval);
        }
        catch(System.Exception)
        {
            return base.GetCondition();
        }
        
    }

    Coroutine mainCoroutine;

    public override void StartTracking()
    {
        base.StartTracking();
        mainCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine());
    }

    public override void StopTracking()
    {
        base.StopTracking();
        if(mainCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(mainCoroutine);
            mainCoroutine = null;
        }
    }

    IEnumerator MainCoroutine()
    {
        WaitForSeconds waitForNextTick = new WaitForSeconds(interval);
        BattleController battleController = SingleInstance<BattleController>.Instance;

        while(battleController != null)
        {
            yield return waitForNextTick;

            // After each wait, the tick is held frame by frame until the battle is in a stage and
            // no cinematic is playing. Whether any zombie is alive does not matter.
            while(battleController.CurrentBattleState != BattleController.State.inStage || battleController.InCinematic)
            {
                yield return null;
            }

            // Weather is checked once per tick, so a tick that falls in other weather does
            // nothing.
            if(battleController.CurrentStage.CurrentWeather == Weather.rainy)
            {
                foreach(var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                {
                    if(hero.MyHealth == null || hero.MyHealth.IsDead)
                        continue;
                    
                    if(hero.Element == ElementType.Fire && hero.MyHealth.CurrentHP > 1)
                    {
                        // HP is set directly rather than through a damage event. Example: MaxHP
                        // 800 at 4% gives 32, so a hero at 20 HP loses 19 and keeps 1.
                        hero.MyHealth.CurrentHP -= Mathf.Min(Mathf.RoundToInt(hero.MyHealth.MaxHP * damageToFireHero / 100f), hero.MyHealth.CurrentHP - 1);
                    }
                    if(hero.Element == ElementType.Water)
                        hero.MyHealth.OnHealed(Mathf.RoundToInt(hero.MyHealth.MaxHP * healToWaterHero / 100f), HealingLevel.Low);
                }
            }
        }
    }
}
