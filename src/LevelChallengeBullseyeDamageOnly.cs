/*
 * While tracking, cancels ball damage to zombies that is not a bullseye and adds a level-scaled
 * bonus to the bullseye damage multiplier. StartTracking registers the pre-damage callback and
 * StopTracking removes it, while the multiplier modifier is added once per StartTracking.
 */
using System.Collections.Generic; 
using UnityEngine;

public class LevelChallengeBullseyeDamageOnly : LevelChallengeMod
{

    float directHitDamageMultiplier
    {
        get
        {
            // Level 0 gives 8 and level 1 gives 4; GetCondition multiplies it by 100, so it shows
            // 800 or 400.
            return 8 - 4 * level;
        }
    }

    public LevelChallengeBullseyeDamageOnly ()
    {
        type = Type.bullseyeDamageOnly;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, directHitDamageMultiplier * 100);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking ()
    {
        base.StartTracking();

        DamagableZombieLogic.beforeZombieDamagedCallbackList.Add(BeforeZombieDamagedDelegate);
        SingleInstance<BattleController>.Instance.BullsEyeDamageMultiplier.AddModifier(new AttributeModifier(directHitDamageMultiplier, AttributeModifierAlgorithmType.Addition));
    }

    public override void StopTracking ()
    {
        base.StopTracking();

        DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(BeforeZombieDamagedDelegate);
    }

    void BeforeZombieDamagedDelegate (DamagableZombieLogic zombie, ref CalculatedDamageData damageData)
    {
        // Only damage whose source object is on the ball layer is zeroed; bullseye hits and damage
        // with no source pass through unchanged.
        if
            (
                !damageData.isBullseye &&
                damageData.source != null &&
                CustomMethods.HasLayer(damageData.source, GlobalSettings.ballLayer)
            )
        {
            damageData.damage = 0;
        }
    }

}
