/*
 * Static variant: targets receive shock, and the override makes the cloud change in response to no
 * element.
 */
using UnityEngine;

public class CloudLogic_Static : CloudLogic
{
    private void OnEnable()
    {
        base.OnEnable();
        additionalEffect = BattleEffectName.shock;
    }

    public override void OnReceiveElementalStimulus(ElementType elementType)
    {
        if (lifetime < deathTime)
            return;
    }

    public virtual void OnReceiveBattleEffectStimulus(BattleEffectName effName)
    {
        if (lifetime < deathTime)
            return;
    }
}
