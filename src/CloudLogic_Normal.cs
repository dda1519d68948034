/*
 * Plain variant that only deals damage, since its effect is none; electricity turns it static and
 * nature, such as a poisoned effect from a neighbouring cloud, turns it poisonous.
 */
using UnityEngine;

public class CloudLogic_Normal : CloudLogic
{
    private void OnEnable()
    {
        base.OnEnable();
        additionalEffect = BattleEffectName.none;
    }

    public override void OnReceiveElementalStimulus(ElementType elementType)
    {
        if (lifetime < deathTime)
            return;

        if (elementType == ElementType.Electricity)
        {
            base.GetComponentInParent<CloudHandlerLogic>().changeCloudIntoStatic();
        }

        if (elementType == ElementType.Nature)
        {
            base.GetComponentInParent<CloudHandlerLogic>().changeCloudIntoPoison();
        }
    }
}
