/*
 * Poison ooze patch tied to a zombie owner. A ball touching it gets the base tint, and the ball's
 * owner gets the dimish effect, stacked if already present. A research percentage set in Awake
 * shortens its life. Explosions whose cleaning level is at least the patch's cleanOozeLevel remove
 * it, adding research progress if it was active.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GroundSurfaceOozePoison : GroundSurfaceObject, IHasOwner<Zombie>, IEventSystemHandler
{
  public BattleEffect.BasicParam param;
  private Zombie owner;

  protected override void Awake()
  {
    base.Awake();
    this.surfaceID = "oozePoison";
    // Set after base.Awake and before OnEnable's first SetTime, so the reduction applies from the
    // first activation; 25 percent becomes 0.25 and cuts 10 s to 7.5 s.
    this.bonusDuration = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_ooze_poison, upgradeType.ooze_poison_duration) / 100f;
  }

  public override void AffectBall(GameObject ball)
  {
    base.AffectBall(ball);
    Character ballOwner = ball.GetComponent<PinballGameLogic>().GetOwner();
    if (ballOwner == null || ballOwner.MyGameObject == null)
      return;
    IEffectable ballOwnerEffects = ballOwner.MyGameObject.GetComponent<IEffectable>();
    if (ballOwnerEffects == null)
      return;
    // An existing effect gains one stack and also tracks this ball, so several balls and patches
    // share one effect on the owner.
    if (ballOwnerEffects.ContainsEffect(BattleEffectName.dimish))
    {
      BattleEffect effect = ballOwnerEffects.GetEffect(BattleEffectName.dimish);
      effect.AddStack(1);
      ((BattleEffectDimish) effect).AddBall(ball.GetComponent<PinballPhysicalLogic>());
    }
    else
    {
      // A new effect comes from the pool with this patch's param and stored owner; if the pool
      // returns null, the ball keeps only its tint.
      BattleEffect _buff = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.dimish, this.param, this.owner);
      if (_buff == null)
        return;
      ExecuteEvents.Execute<IEffectable>(ballOwner.MyGameObject, null, (x, y) => x.Add(_buff, false));
      ((BattleEffectDimish) _buff).AddBall(ball.GetComponent<PinballPhysicalLogic>());
    }
  }

  public override void OnAffectedByExplosion(GameObject explosion, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
  {
    // Explosions below this patch's cleanOozeLevel, by enum order, leave it in place and raise no
    // OnAffected.
    if (cleanLevel < this.cleanOozeLevel)
      return;
    // Progress counts only while the patch is active, so cleaning an expired patch adds nothing.
    if (this.isActive)
      Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_ooze_poison).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_ooze_poison));
    this.SetActive(false);
    base.OnAffectedByExplosion(explosion, cleanLevel);
  }

  public override void OnAffectedByExplosion(ElementType elementType, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
  {
    if (cleanLevel < this.cleanOozeLevel)
      return;
    if (this.isActive)
      Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_ooze_poison).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_ooze_poison));
    this.SetActive(false);
    base.OnAffectedByExplosion(elementType, cleanLevel);
  }

  /// <summary>
  /// The stored owner is passed to new dimish effects created in AffectBall.
  /// </summary>
  public void SetOwner(Zombie _owner) => this.owner = _owner;

  public Zombie GetOwner() => this.owner;
}
