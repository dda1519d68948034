/*
 * Trades a hero attack bonus for periodic damage to every living hero. StartTracking applies the
 * attack modifier to the current heroes, hooks heroes added later, sets the BattleController's
 * hero healing prevention level and starts a coroutine on the BattleController. StopTracking
 * removes the hook and stops the coroutine. On each tick the coroutine deals a share of each
 * hero's MaxHP through the damage event, capped so that no hero drops below 1 HP.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeHeroSufferDot : LevelChallengeMod
{
    private AttributeModifier atkMod;
    
    public LevelChallengeHeroSufferDot()
    {
        type = Type.heroSufferDot;
        // Field initializers run before the constructor body, so atkModValue is already 0.35 here,
        // giving a factor of 1.35.
        atkMod = new AttributeModifier(1 + atkModValue, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    private int interval = 5;
    private float atkModValue = 0.35f;

    private float damageMulToMaxHp
    {
        get
        {
            float m = 0.01f;
            // Survival and any modes start at 1% plus 1% per level, and every other mode starts at
            // 2%. At level 1 that is 0.02 or 0.03.
            if(levelMode == LevelMode.survival || levelMode == LevelMode.any)
            {
                m = 0.01f + 0.01f * level;
            }
            else
            {
                m = 0.02f + 0.01f * level;
            }
            return m;
        }
    }
    
    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, atkModValue * 100, damageMulToMaxHp * 100, interval);
        }
        catch(System.Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        foreach(var i in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            i.GetAttribute(CharacterAttributeName.Attack).AddModifier(atkMod);
            i.GetAttribute(CharacterAttributeName.Attack).AddModifier(atkMod);
        }
        SingleInstance<BattleController>.Instance.preventHeroHealingLevel = HealingLevel.Medium;
        HeroSequence.OnHeroAddedInBattle +=  HeroSequence_OnHeroAddedInBattle;
        // The handle is kept so StopTracking can stop this coroutine on the same controller.
        mainCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine());
    }

    public override void StopTracking()
    {
        HeroSequence.OnHeroAddedInBattle -=  HeroSequence_OnHeroAddedInBattle;
        base.StopTracking();
        // The handle is null when tracking never started or was already stopped.
        if(mainCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(mainCoroutine);
            mainCoroutine = null;
        }
    }

    private void HeroSequence_OnHeroAddedInBattle(Hero h)
    {
        if(h != null)
        {
            h.GetAttribute(CharacterAttributeName.Attack).AddModifier(atkMod);
            h.GetAttribute(CharacterAttributeName.Attack).AddModifier(atkMod);
        }
    }

    Coroutine mainCoroutine;
    IEnumerator MainCoroutine()
    {
        // One WaitForSeconds is created once and reused for every tick.
        WaitForSeconds waitTwoTick = new WaitForSeconds(interval);
        BattleController battleController = SingleInstance<BattleController>.Instance;
        CalculatedDamageData damageData = CalculatedDamageData.One;
        while(battleController != null)
        {
            yield return waitTwoTick;

            // After the wait, damage is held back frame by frame during cinematics, outside a
            // stage and while no zombie is alive.
            while(battleController.InCinematic || battleController.CurrentBattleState != BattleController.State.inStage || battleController.CurrentStage.alivedZombies.Count <= 0)
            {
                yield return null;
            }
            foreach(var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                if(hero.MyHealth.IsDead)
                    continue;
                
                if(hero.MyHealth.CurrentHP > 1)
                {
                    int d = Mathf.FloorToInt((hero.MyHealth.MaxHP * damageMulToMaxHp));
                    // Capped at CurrentHP - 1, so a tick never kills. Example: MaxHP 1000 at 0.02
                    // gives 20, but a hero at 15 HP takes 14 and keeps 1.
                    damageData.damage = Mathf.Min(d, hero.MyHealth.CurrentHP - 1);
                    // The same damageData instance is reused for every hero and every tick, with
                    // the hero itself as the source.
                    damageData.source = hero.MyGameObject;
                    ExecuteEvents.Execute<IOnAppyDamage>(hero.MyGameObject, null, (x, y) => { x.OnApplyDamage(damageData, true); });
                }
            }
        }
    }
}
