/*
 * Gives every hero the villager-summoning ultimate and raises its tier for the second and third
 * heroes. It then refreshes the skill button for the current hero and grants 30 starting energy.
 */
using UnityEngine;

public class LevelChallengeVillagerDefense : LevelChallengeSpecialMode
{
    int initEnergy = 30;

    public LevelChallengeVillagerDefense()
    {
        type = Type.villagerDefense;
    }
    public override void StartTracking()
    {
        state = State.running;
        for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; i++)
        {
            Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[i];
            // The pool result is cast directly, and a null result only skips that hero. The first
            // hero keeps the tier the skill was created with; index 1 gets tier 2 and index 2 gets
            // tier 3.
            UltimateSkill_SummonVillagers skill = (UltimateSkill_SummonVillagers)Singleton<SkillPool>.Instance.GetSkillLogicInstance(typeof(UltimateSkill_SummonVillagers).ToString(), hero.MyGameObject.transform, 1);
            if (skill != null)
            {
                hero.MyGameObject.GetComponent<HeroSpellCaster>().SetSkill(skill);
                if (i==1)
                {
                    skill.SetTier(2);
                }
                if (i==2)
                {
                    skill.SetTier(3);
                }
            }
        }
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetSkill(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
        Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(initEnergy);
    }
}
