using UnityEngine;

/// <summary>
/// Special mode where heroes trade all health for huge attack and crit chance.
/// </summary>
public class LevelChallengeOnePunchMan : LevelChallengeSpecialMode
{
    int attackModValue = 30;
    float critChanceModValue = 0.5f;

    public LevelChallengeOnePunchMan()
    {
        type = Type.onePunchMan;
    }
    public override void StartTracking()
    {
        base.StartTracking();

        // Every hero's health attribute is pinned to 1 and the health max is synced from it, so heroes
        // die in one hit while attack is multiplied by 30 and crit chance gains 0.5.
        AttributeModifier baseValMod = new AttributeModifier(1, AttributeModifierAlgorithmType.Equal);
        AttributeModifier attackMod = new AttributeModifier(attackModValue, AttributeModifierAlgorithmType.LinearMultiplication);
        AttributeModifier critChanceMod = new AttributeModifier(critChanceModValue, AttributeModifierAlgorithmType.Addition);

        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            hero.GetAttribute(CharacterAttributeName.Health).AddModifier(baseValMod);
            hero.GetAttribute(CharacterAttributeName.Attack).AddModifier(attackMod);
            hero.GetAttribute(CharacterAttributeName.CritChance).AddModifier(critChanceMod);
            // MaxHP is copied once here, after the modifier is added; it does not follow later
            // changes to the health attribute.
            hero.MyGameObject.GetComponent<IHealth>().MaxHP = (int)hero.GetAttribute(CharacterAttributeName.Health).CurrentValue;
        }
    }
}
