/*
 * Oil patch that applies a pooled oil effect to enemies and can catch fire. It ignites when an
 * already burning enemy walks in, when a ball touches it while the hero's element is Fire, or when
 * a Fire explosion hits it. Ignition shows the fire particles, loops a burning sound and starts a
 * loop that burns and damages enemies inside the patch at fixed intervals. Burning lasts a tenth
 * of the duration given to SetTime, and ending it also deactivates the patch. Start deforms the
 * mesh, reads research percentages as damage and slow bonuses and, outside debug builds, adds
 * research progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class GroundSurfaceOil : GroundSurfaceObject
{
  public BattleEffect.BasicParam zombieBurn;
  public ParticleSystem larva;
  public ParticleSystem larvaSurFx;
  public AudioClip sfx_burning;
  public float directDamageMultiplier = 0.5f;
  public float checkTriggerInterval = 1f;
  private bool isBurning;
  private float burningDuration;
  /// <summary>
  /// Handle of the running damage loop, kept so a new ignition stops the old loop before starting
  /// another.
  /// </summary>
  private Coroutine checkOverlappedColliderCoroutine;
  private CalculatedDamageData damageData;
  /// <summary>
  /// Research values read in Start as percentages divided by 100, so 20 becomes 0.2.
  /// </summary>
  private float bonusDamageMultiplier;
  private float bonusSlowMultiplier;
  /// <summary>
  /// Share of each SetTime duration spent burning.
  /// </summary>
  private float burningDurationMultiplier = 0.1f;

  protected override void OnEnable()
  {
    base.OnEnable();
    this.SetActive(true);
  }

  public override void SetActive(bool active)
  {
    // Deactivating stops any fire first. StopBurning then calls SetActive(false) itself while the
    // patch is still active, so base.SetActive below finds the state already changed and returns.
    if (!active)
    {
      this.StopBurning();
      this.larva.gameObject.SetActive(false);
    }
    base.SetActive(active);
  }

  private void Start()
  {
    // Start runs once per component, so the mesh is deformed once and a pooled patch keeps its
    // shape across reuse.
    this.TransformMesh();
    if (GlobalGameController.currentScene.Equals("BattleScene"))
      Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.oil, 20);
    this.bonusDamageMultiplier = (float) Singleton<ResearchPool>.Instance.getFloat(researchType.prop_surface_oil, upgradeType.surface_oil_damage) / 100f;
    this.bonusSlowMultiplier = (float) Singleton<ResearchPool>.Instance.getFloat(researchType.prop_surface_oil, upgradeType.surface_oil_slow) / 100f;
    if (Debug.isDebugBuild)
      return;
    // Outside debug builds, each Start adds 1 to the oil research progress record.
    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_surface_oil).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_surface_oil));
  }

  public override void OnTriggerEnter(Collider col)
  {
    if (!this.isActive)
      return;
    if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.enemyLayer) && this.doAffectZombie)
      this.AffectZombie(col.gameObject);
    // Replaces the base entry logic: there is no fever check, no per-ball surface counting and no
    // pinball enter event, just recording the ball and calling AffectBall.
    if (!CustomMethods.HasLayer(col.gameObject, GlobalSettings.ballLayer) || !this.doAffectBall)
      return;
    this.ballInTouch = col.GetComponent<PinballPhysicalLogic>();
    this.AffectBall(col.gameObject);
  }

  private IEnumerator CheckOverlappedCollider(float _interval)
  {
    WaitForSeconds waitForInterval = new WaitForSeconds(_interval);
    // Damage is fixed when the loop starts: round(directDamageMultiplier x hero attack x (1 +
    // bonus)), for example 0.5 x 40 x 1.2 = 24.
    this.damageData.damage = Mathf.RoundToInt(this.directDamageMultiplier * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.GetAttribute(CharacterAttributeName.Attack).CurrentValue * (1f + this.bonusDamageMultiplier));
    this.damageData.elementDamage = this.damageData.damage;
    this.damageData.elementType = ElementType.Fire;
    while (this.isBurning)
    {
      // Waits before each round, so the first hit lands one interval after ignition. The while
      // condition is checked only after a round, so a round already waiting when burning stops
      // still runs.
      yield return waitForInterval;
      int numObstacles = Physics.OverlapSphereNonAlloc(this.transform.TransformPoint(this.sphereCollider.center), this.sphereCollider.radius * this.transform.lossyScale.x, this.checkOverlayColliderHeap, GlobalSettings.enemyLayer);
      for (int i = 0; i < numObstacles; ++i)
      {
        GameObject hitObject = this.checkOverlayColliderHeap[i].gameObject;
        if (this.doAffectZombie)
        {
          // A burn effect carrying zombieBurn is drawn from the pool per enemy per round; if the
          // pool returns none, the damage still applies.
          BattleEffect _beBurning = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
          if (_beBurning != null)
          {
            _beBurning.param = this.zombieBurn;
            ExecuteEvents.Execute<IEffectable>(hitObject, null, (x, y) => x.Add(_beBurning, false));
          }
          ExecuteEvents.Execute<IOnAppyDamage>(hitObject, null, (x, y) => x.OnApplyDamage(this.damageData, true));
        }
      }
    }
  }

  public override void OnTriggerExit(Collider col)
  {
    // Mirrors the simpler entry: no counting and no exit event, just clearing the ball and calling
    // StopAffectBall.
    if (!CustomMethods.HasLayer(col.gameObject, GlobalSettings.ballLayer) || !this.doAffectBall)
      return;
    this.ballInTouch = null;
    this.StopAffectBall(col.gameObject);
  }

  public override void AffectZombie(GameObject zombie)
  {
    if (!ExecuteEvents.CanHandleEvent<IEffectable>(zombie) || !zombie.CompareTag(GlobalSettings.tag_zombie))
      return;
    // An enemy that already burns ignites the oil; the isBurning check blocks a second ignition
    // while the fire runs.
    if (zombie.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.burn) && !this.isBurning)
    {
      this.larva.Play();
      this.isBurning = true;
      this.StartCoroutine(this.Burning());
    }
    BattleEffect _beOil = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.oil, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
    if (_beOil == null)
      return;
    // initDegree is scaled by 1 - bonusSlowMultiplier, so 0.5 with a bonus of 0.2 becomes 0.4.
    _beOil.param.initDegree *= 1f - this.bonusSlowMultiplier;
    ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(_beOil, false));
  }

  public override void AffectBall(GameObject ball)
  {
    // Balls ignite the oil only while the hero's element is Fire. Base AffectBall is not called,
    // so oil pushes no color mod.
    if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element != ElementType.Fire || this.isBurning)
      return;
    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_surface_oil).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_surface_oil));
    this.StartCoroutine(this.Burning());
  }

  public override void OnAffectedByExplosion(GameObject explosion, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
  {
    // An elemental explosion goes through the element overload first, then base raises OnAffected
    // again. OnAffected is therefore raised twice: once with the element and once with the
    // explosion.
    IElemental elemental = explosion.GetComponent<IElemental>();
    if (elemental != null)
      this.OnAffectedByExplosion(elemental.GetElement(), cleanLevel);
    base.OnAffectedByExplosion(explosion, cleanLevel);
  }

  public override void OnAffectedByExplosion(ElementType elementType, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
  {
    if (elementType == ElementType.Fire && !this.isBurning)
      this.StartCoroutine(this.Burning());
    base.OnAffectedByExplosion(elementType, cleanLevel);
  }

  private IEnumerator Burning()
  {
    this.larva.gameObject.SetActive(true);
    this.larva.Play();
    this.isBurning = true;
    // Only one damage loop runs at a time: an earlier loop is stopped before the new one starts.
    if (this.checkOverlappedColliderCoroutine != null)
      this.StopCoroutine(this.checkOverlappedColliderCoroutine);
    this.checkOverlappedColliderCoroutine = this.StartCoroutine(this.CheckOverlappedCollider(this.checkTriggerInterval));
    AudioManager.PlayAudio(this.m_Audio, this.sfx_burning, true);
    // The wait length is fixed here. Afterwards StopBurning ends the fire and deactivates the
    // patch if it is still active, or returns at once if burning was already stopped.
    yield return new WaitForSeconds(this.burningDuration);
    this.StopBurning();
  }

  private void StopBurning()
  {
    if (!this.isBurning)
      return;
    AudioManager.Stop(this.m_Audio);
    // Cleared before the SetActive call below, so the nested StopBurning reached through SetActive
    // returns immediately.
    this.isBurning = false;
    this.larva.Stop();
    if (!this.isActive)
      return;
    this.SetActive(false);
  }

  protected override void TransformMesh()
  {
    base.TransformMesh();
    Mesh mesh = this.GetComponentInChildren<MeshFilter>().mesh;
    // The fire surface particles render with the same deformed mesh instance.
    this.larvaSurFx.gameObject.GetComponent<ParticleSystemRenderer>().mesh = mesh;
  }

  public override void SetTime(float duration)
  {
    // Computed from the raw duration before base applies bonusDuration; 10 s gives 1 s of burning.
    this.burningDuration = duration * this.burningDurationMultiplier;
    base.SetTime(duration);
  }

  public override void SetTimerByPercentage(float p)
  {
    base.SetTimerByPercentage(p);
    // Scales the stored burn time, which affects only ignitions that start afterwards, because a
    // running Burning wait was fixed when it began.
    this.burningDuration *= p;
  }
}
