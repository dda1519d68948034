/*
 * Applies one attribute modifier, described by attributeModifierData, to every hero once the
 * battle has begun and to each hero added later, and takes it off all heroes on disable. OnEnable
 * starts the delayed activation and subscribes to hero additions. AddBuffToHero is the one place a
 * hero gets the buff, and subclasses change the amount through ModifierValue. For health
 * attributes, the hero's maximum HP is kept in step with the attribute.
 */
using System.Collections;
using UnityEngine;


public class PassiveSkill_BoostAttribute : PassiveSkill
{
    public CharacterAttributeModifier attributeModifierData;
    public GameObject fx_buff;

    /// <summary>
    /// One modifier shared by all heroes and set in DelayActivate; its value is rewritten from
    /// ModifierValue each time a hero gets the buff.
    /// </summary>
    protected AttributeModifier attributeModifier;
    /// <summary>
    /// Kept so that a disable before the battle begins stops the pending activation.
    /// </summary>
    private Coroutine delayActivateRoutine;

    protected virtual float ModifierValue { get { return attributeModifierData.attributeModValue; } }

    protected virtual void OnEnable()
    {
        HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
        delayActivateRoutine = StartCoroutine(DelayActivate());
    }

    protected virtual IEnumerator DelayActivate()
    {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);

        attributeModifier = attributeModifierData.Mod;
        HeroSequence heroSeq = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        for (int i = 0; i < heroSeq.heros.Count; i++)
        {
            Hero hero = heroSeq.heros[i];
            this.AddBuffToHero(hero);
        }
    }

    protected virtual void AddBuffToHero(Hero hero)
    {
        attributeModifier.value = this.ModifierValue;
        hero.GetAttribute((int)attributeModifierData.attributeName).AddModifier(attributeModifier);
        // if this is hp buff, does ship own the buff?no.and skill description only mention hero can get the buff (foe now, I dont find anything about ship)
        if (attributeModifierData.attributeName == CharacterAttributeName.Health || attributeModifierData.attributeName == CharacterAttributeName.HighLevelHealth)
        {
            // Maximum HP takes the attribute's value cut to an int, so 152.7 becomes 152.
            hero.MyGameObject.GetComponent<IHealth>().MaxHP = (int)hero.GetAttribute((int)attributeModifierData.attributeName).CurrentValue;
        }

        if (fx_buff != null)
        {
            GameObject fx = Instantiate<GameObject>(this.fx_buff);
            hero.MyGameObject.GetComponent<HeroLogic>().AddBuffFx(fx);
        }
    }

    protected virtual void OnDisable()
    {
        HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
        if (delayActivateRoutine != null)
        {
            StopCoroutine(delayActivateRoutine);
            delayActivateRoutine = null;
        }
        HeroSequence heroSeq = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        for (int i = 0; i < heroSeq.heros.Count; i++)
        {
            Hero hero = heroSeq.heros[i];
            // After the removal, the health attribute's new value is synced to maximum HP the same
            // way.
            hero.GetAttribute((int)attributeModifierData.attributeName).RemoveModifier(attributeModifier);
            // if this is hp buff, does ship own the buff?no.and skill description only mention hero can get the buff (foe now, I dont find anything about ship)
            if (attributeModifierData.attributeName == CharacterAttributeName.Health || attributeModifierData.attributeName == CharacterAttributeName.HighLevelHealth)
            {
                hero.MyGameObject.GetComponent<IHealth>().MaxHP = (int)hero.GetAttribute((int)attributeModifierData.attributeName).CurrentValue;
            }

            if (fx_buff != null)
            {
                // Effects are removed by the prefab's name.
                hero.MyGameObject.GetComponent<HeroLogic>().RemoveBuffFx(this.fx_buff.name);
            }
        }
    }

    private void HeroSequence_OnHeroAddedInBattle(Hero hero)
    {
        this.AddBuffToHero(hero);
    }


}
