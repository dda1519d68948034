/*
 * Turns an ooze patch into a trigger that gives a zombie one pooled battle effect, chosen in the
 * Inspector, and skips zombies that already carry it. A ball deactivated while touching is
 * released in FixedUpdate. An explosion at least as strong as the patch's clean level credits
 * research progress once while the patch is active, then switches the patch off.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GroundSurfaceOozeVoid : GroundSurfaceObject
{
	public BattleEffectName battleEffect;
	public BattleEffect.BasicParam effectParam;

	protected override void Awake()
	{
		base.Awake();
		surfaceID = "oozeVoid";
	}

	void FixedUpdate()
	{
		// Runs the exit handler for a ball deactivated while touching, then clears ballInTouch so
		// the patch no longer holds it.
		if (ballInTouch != null && ballInTouch.gameObject != null && ballInTouch.gameObject.activeSelf == false)
		{
			Collider col = ballInTouch.GetComponent<Collider>();
			if (col != null)
				OnTriggerExit(col);
			ballInTouch = null;
			return;
		}
	}

	public override void AffectZombie(GameObject zombie)
	{
		// Only objects tagged as zombies that handle IEffectable qualify. The pool may return
		// null, and then nothing is added.
		if (ExecuteEvents.CanHandleEvent<IEffectable>(zombie) && zombie.CompareTag(GlobalSettings.tag_zombie))
		{
			if (!zombie.GetComponent<IEffectable>().ContainsEffect(battleEffect))
			{
				BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(battleEffect, effectParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
				if (effect != null)
					ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(effect, false));
			}
		}
	}

    public override void OnAffectedByExplosion(GameObject explosion, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
    {
        // Cleaning weaker than cleanOozeLevel returns before the research credit, the switch-off
        // and the base handler.
        if(cleanLevel < cleanOozeLevel)
        {
            return;
        }

		if (isActive)
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_ooze_slow).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_ooze_slow));
		
        SetActive(false);

        base.OnAffectedByExplosion(explosion, cleanLevel);
    }

    public override void OnAffectedByExplosion(ElementType elementType, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
    {
        if(cleanLevel < cleanOozeLevel)
        {
            return;
        }

		if (isActive)
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_ooze_slow).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_ooze_slow));
		
        SetActive(false);

        base.OnAffectedByExplosion(elementType, cleanLevel);
    }
}
