/*
 * Poison variant: applies poisoned plus a research-based slow, and research extends its lifetime.
 * Fire detonates it through the handler's explosion and fades every cloud; electricity turns it
 * static.
 */
using UnityEngine;

public class CloudLogic_Poison : CloudLogic
{
    private void OnEnable()
    {
        base.OnEnable();
        // Each enable counts one use toward the poison cloud research; a fire detonation counts
        // another.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find((rdata) =>
        {
            return rdata.rType == researchType.prop_poisoncloud;
        }).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_poisoncloud));
        
        // Extended after base.OnEnable, e.g. lifetime 10 with a research value of 20 becomes 12,
        // while startLifetime keeps 10.
        lifetime = (lifetime * (100 + Singleton<ResearchPool>.Instance.getFloat(researchType.prop_poisoncloud,
            upgradeType.poisoncloud_durationdamage)) / 100 );
        slowPercentage = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_poisoncloud, upgradeType.poisoncloud_movementspeed);
        additionalEffect = BattleEffectName.poisoned;
    }

    public override void OnReceiveElementalStimulus(ElementType elementType)
    {
        if (lifetime < deathTime)
            return;

        if (elementType == ElementType.Fire)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find((rdata) =>
            {
                return rdata.rType == researchType.prop_poisoncloud;
            }).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_poisoncloud));
            // The handler is destroyed once the faded clouds expire about three seconds later,
            // which also ends its explosion ticks.
            base.GetComponentInParent<CloudHandlerLogic>().playExplosion();
            base.GetComponentInParent<CloudHandlerLogic>().disableAllClouds();
        }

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
