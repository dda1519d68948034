/*
 * Blind variant: targets receive the blind effect, and an electricity stimulus turns the cloud
 * static unless it is already fading.
 */
using UnityEngine;

public class CloudLogic_Blind : CloudLogic
{
    private void OnEnable()
    {
        base.OnEnable();
        additionalEffect = BattleEffectName.blind;
    }

    public override void OnReceiveElementalStimulus(ElementType elementType)
    {
        if (lifetime < deathTime)
            return;

        if (elementType == ElementType.Electricity)
        {
            base.GetComponentInParent<CloudHandlerLogic>().changeCloudIntoStatic();
        }
    }

    public virtual void OnReceiveBattleEffectStimulus(BattleEffectName effName)
    {
        if (lifetime < deathTime)
            return;
    }
}
