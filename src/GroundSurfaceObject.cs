/*
 * Base behaviour for a timed patch on the battle floor that reacts to enemies and balls entering
 * its trigger. Enabling registers a stage-finished callback and activates the patch. Activation
 * starts a life timer, and Update counts it down until the patch deactivates itself. Disabling
 * undoes any ball contact and deactivates the patch. Ball contact is counted per ball through
 * PinballGameLogic, so the group enter hook runs when the returned count is 1 and the group exit
 * hook runs when it drops to 0. Subclasses override the Affect, timer and explosion hooks, and
 * static delegates let other code observe activation, timer changes and explosions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GroundSurfaceObject : MonoBehaviour, IGroundSurface, IEventSystemHandler, IElemental, IActive
{
  public bool doAffectZombie;
  public ParticleSystem fx_bubble;
  public bool doAffectBall = true;
  public ElementType element;
  public EffectableObjectColorMod colorMod;
  public CleanOozeLevel cleanOozeLevel = CleanOozeLevel.normal;
  public float meshTransformDistance;
  public float meshTransformSize;
  public int pivotCount;
  public float baseTime = 10f;
  public float scaleMin = 1.3f;
  public float scaleMax = 1.5f;
  /// <summary>
  /// Seconds of life left. It starts at -1, so the first activation sees a non-positive value and
  /// loads baseTime through SetTime.
  /// </summary>
  protected float lifeTimer = -1f;
  protected SphereCollider sphereCollider;
  protected Animator anim;
  protected bool isActive;
  protected string surfaceID;
  /// <summary>
  /// Fraction cut from every duration passed to SetTime; 0 leaves durations unchanged.
  /// </summary>
  protected float bonusDuration;
  /// <summary>
  /// Reusable overlap buffer sized to 20 in Awake; a query that finds more colliders reports only
  /// as many as fit.
  /// </summary>
  protected Collider[] checkOverlayColliderHeap;
  /// <summary>
  /// Ball recorded as touching, so OnDisable can undo its contact if the patch is disabled while
  /// the ball is still on it.
  /// </summary>
  protected PinballPhysicalLogic ballInTouch;
  /// <summary>
  /// Captured once in Awake; activation multiplies this rather than the current scale, so repeated
  /// activations do not compound.
  /// </summary>
  protected Vector3 initScale;
  protected AudioSource m_Audio;
  public static float surfaceLayerHeight = 0.005f;
  public static Action<GroundSurfaceObject> OnGroundSurfaceSetTimer;
  public static Action<GroundSurfaceObject> OnGroundSurfaceActivated;
  public static Action<GroundSurfaceObject> OnGroundSurfaceDeactivated;
  public static Action<GameObject, ElementType, GroundSurfaceObject, CleanOozeLevel> OnAffected;

  public static event GroundSurfaceObject.GroundSurfaceEvent OnPinballEnterGroundSurfaceTrigger;

  public static event GroundSurfaceObject.GroundSurfaceEvent OnPinballExitGroundSurfaceTrigger;

  public GameObject MyGameObject => this.gameObject;

  /// <summary>
  /// Caches components and the starting scale and pins the patch to height 0. Unity runs Awake
  /// before OnEnable, so SetActive finds the animator ready.
  /// </summary>
  protected virtual void Awake()
  {
    this.anim = this.GetComponentInChildren<Animator>();
    this.checkOverlayColliderHeap = new Collider[20];
    this.initScale = this.transform.localScale;
    this.transform.position = new Vector3(this.transform.position.x, 0.0f, this.transform.position.z);
    this.m_Audio = this.GetComponent<AudioSource>();
    this.sphereCollider = this.GetComponent<SphereCollider>();
  }

  protected virtual void Update()
  {
    if (!this.isActive)
      return;
    // Counts down while positive. Once the timer has gone below zero, the next frame clamps it to
    // 0 and deactivates, so deactivation lags the timer by one frame.
    if (this.lifeTimer > 0.0)
    {
      this.lifeTimer -= Time.deltaTime;
    }
    else if (this.lifeTimer < 0.0)
    {
      this.lifeTimer = 0.0f;
      this.SetActive(false);
    }
  }

  protected virtual void OnEnable()
  {
    BattleController.OnStageFinishedCallbackList.Add(new System.Action<int>(this.GameController_OnLevelFinished));
    this.SetActive(true);
  }

  protected virtual void OnDisable()
  {
    // Removing a freshly built delegate works because delegates compare equal by target and
    // method, matching the one added in OnEnable.
    BattleController.OnStageFinishedCallbackList.Remove(new System.Action<int>(this.GameController_OnLevelFinished));
    // Zeroing the timer makes the next activation after re-enabling, for example from the pool,
    // reload baseTime in SetActive.
    this.lifeTimer = 0.0f;
    if (this.ballInTouch != null)
    {
      PinballGameLogic pinballGameLogic = this.ballInTouch.GetComponent<PinballGameLogic>();
      // Decrements the ball's surface count as OnTriggerExit would; reaching 0 means this was the
      // ball's last surface, so the group exit hook runs.
      if (pinballGameLogic != null && pinballGameLogic.RemoveGroundSurfaceObject(this) == 0)
        this.OnBallExitGroundSurfaceGroup(this.ballInTouch.gameObject);
      this.StopAffectBall(this.ballInTouch.gameObject);
    }
    this.ballInTouch = null;
    this.SetActive(false);
  }

  public int GetEnemyCollidersOnTop(Collider[] colliderHeap)
  {
    // World-space sphere matching the trigger: the center is transformed and the radius is scaled
    // by lossyScale.x alone.
    return Physics.OverlapSphereNonAlloc(this.transform.TransformPoint(this.sphereCollider.center), this.sphereCollider.radius * this.transform.lossyScale.x, colliderHeap, GlobalSettings.enemyLayer);
  }

  public virtual void OnTriggerEnter(Collider col)
  {
    if (!this.isActive)
      return;
    // Enemies are handled before the ball checks, and fever blocks only ball handling, not
    // enemies.
    if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.enemyLayer) && this.doAffectZombie)
      this.AffectZombie(col.gameObject);
    if (!CustomMethods.HasLayer(col.gameObject, GlobalSettings.ballLayer) || !this.doAffectBall || SingleInstance<BattleController>.Instance.feverManager.InFever)
      return;
    GroundSurfaceObject.GroundSurfaceEvent pinballEnterTrigger = GroundSurfaceObject.OnPinballEnterGroundSurfaceTrigger;
    if (pinballEnterTrigger != null)
      pinballEnterTrigger(this, col.gameObject);
    PinballGameLogic pinballGameLogic = col.GetComponent<PinballGameLogic>();
    if (pinballGameLogic == null)
      return;
    // The returned count is the number of surfaces the ball now touches. A value of 1 opens the
    // group, and a non-positive value skips affecting the ball.
    int surfaceCount = pinballGameLogic.AddGroundSurfaceObject(this);
    if (surfaceCount == 1)
      this.OnBallEnterGroundSurfaceGroup(col.gameObject);
    if (surfaceCount <= 0)
      return;
    this.ballInTouch = col.GetComponent<PinballPhysicalLogic>();
    this.AffectBall(col.gameObject);
  }

  public virtual void OnTriggerExit(Collider col)
  {
    // Unlike entry, there is no isActive check, so a ball leaving a patch that expired under it
    // still has its surface count decremented.
    if (!CustomMethods.HasLayer(col.gameObject, GlobalSettings.ballLayer) || !this.doAffectBall)
      return;
    GroundSurfaceObject.GroundSurfaceEvent pinballExitTrigger = GroundSurfaceObject.OnPinballExitGroundSurfaceTrigger;
    if (pinballExitTrigger != null)
      pinballExitTrigger(this, col.gameObject);
    PinballGameLogic pinballGameLogic = col.GetComponent<PinballGameLogic>();
    if (pinballGameLogic == null)
      return;
    if (pinballGameLogic.RemoveGroundSurfaceObject(this) == 0)
      this.OnBallExitGroundSurfaceGroup(col.gameObject);
    this.ballInTouch = null;
    this.StopAffectBall(col.gameObject);
  }

  public void Die()
  {
    // Hands the object back to the battle pool instead of destroying it.
    SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(this.gameObject);
  }

  /// <summary>
  /// Roughens the outline of the child mesh. Outer-ring vertices are picked, evenly spaced pivots
  /// among them are pushed in or out at random, and the vertices between neighbouring pivots are
  /// redrawn as cubic Bezier arcs, with the last arc closing back to the first pivot. Needs a
  /// pivotCount of at least 1 and a non-empty ring. MeshFilter.mesh gives this renderer its own
  /// mesh instance, so the edit does not reach other objects sharing the mesh.
  /// </summary>
  protected virtual void TransformMesh()
  {
    Mesh mesh = this.GetComponentInChildren<MeshFilter>().mesh;
    float maxDistance = 0.0f;
    Vector3[] vertices = mesh.vertices;
    for (int index = 0; index < vertices.Length; ++index)
    {
      float horizontalDistance = CustomMethods.GetHorizontalDistance(Vector3.zero, vertices[index]);
      if (horizontalDistance > maxDistance)
        maxDistance = horizontalDistance;
    }
    // Vertices farther out than max minus meshTransformDistance form the ring. For example, a max
    // of 1.0 with a distance of 0.1 keeps vertices beyond 0.9; a distance larger than the max
    // keeps every vertex beyond 0.
    float edgeDistance = Mathf.Max(maxDistance - this.meshTransformDistance, 0.0f);
    List<int> edgeIndices = new List<int>();
    for (int index = 0; index < vertices.Length; ++index)
    {
      if (CustomMethods.GetHorizontalDistance(Vector3.zero, vertices[index]) > edgeDistance)
        edgeIndices.Add(index);
    }
    // Orders the ring by a 0-360 bearing measured clockwise from +z when seen from above: (1,0,0)
    // gets 90, (0,0,-1) gets 180 and (-1,0,0) gets 270. Points with x <= 0 use 360 minus the
    // angle, so a point exactly on +z sorts last at 360.
    edgeIndices.Sort((Comparison<int>) ((a, b) => ((double) vertices[a].x <= 0.0 ? 360f - Vector3.Angle(Vector3.forward, vertices[a]) : Vector3.Angle(Vector3.forward, vertices[a])).CompareTo((double) vertices[b].x <= 0.0 ? 360f - Vector3.Angle(Vector3.forward, vertices[b]) : Vector3.Angle(Vector3.forward, vertices[b]))));
    // Integer division. For example, 26 ring vertices and 4 pivots give segments of 6, with pivots
    // at 0, 6, 12 and 18; the last segment takes the remainder.
    int segmentLength = edgeIndices.Count / this.pivotCount;
    Vector3 p1 = new Vector3();
    Vector3 p2 = new Vector3();
    // Each pivot is scaled from the mesh origin by a random factor in [1 - meshTransformSize, 1 +
    // meshTransformSize], moving it inward or outward.
    vertices[edgeIndices[0]] *= UnityEngine.Random.Range(-this.meshTransformSize, this.meshTransformSize) + 1f;
    for (int pivot = 1; pivot < this.pivotCount; ++pivot)
    {
      vertices[edgeIndices[segmentLength * pivot]] *= UnityEngine.Random.Range(-this.meshTransformSize, this.meshTransformSize) + 1f;
      // Handles are horizontal perpendiculars to the pivot positions at half their length,
      // pointing forward from the start pivot and back from the end pivot, so each arc runs along
      // the ring. The end pivot is already scaled by this point.
      p1.Set(vertices[edgeIndices[segmentLength * (pivot - 1)]].z, 0.0f, -vertices[edgeIndices[segmentLength * (pivot - 1)]].x);
      p2.Set(-vertices[edgeIndices[segmentLength * pivot]].z, 0.0f, vertices[edgeIndices[segmentLength * pivot]].x);
      for (int step = 1; step < segmentLength; ++step)
        vertices[edgeIndices[segmentLength * (pivot - 1) + step]] = BezierCurve.GetPointCubic(vertices[edgeIndices[segmentLength * (pivot - 1)]], vertices[edgeIndices[segmentLength * (pivot - 1)]] + p1 * 0.5f, vertices[edgeIndices[segmentLength * pivot]] + p2 * 0.5f, vertices[edgeIndices[segmentLength * pivot]], (float) step / (float) segmentLength);
    }
    p1.Set(vertices[edgeIndices[segmentLength * (this.pivotCount - 1)]].z, 0.0f, -vertices[edgeIndices[segmentLength * (this.pivotCount - 1)]].x);
    p2.Set(-vertices[edgeIndices[0]].z, 0.0f, vertices[edgeIndices[0]].x);
    // Closing segment from the last pivot back to pivot 0 over all leftover ring vertices; in the
    // 26/4 example it redraws indices 19 to 25 with t = step/8.
    for (int step = 1; step < edgeIndices.Count - (this.pivotCount - 1) * segmentLength; ++step)
      vertices[edgeIndices[segmentLength * (this.pivotCount - 1) + step]] = BezierCurve.GetPointCubic(vertices[edgeIndices[segmentLength * (this.pivotCount - 1)]], vertices[edgeIndices[segmentLength * (this.pivotCount - 1)]] + p1 * 0.5f, vertices[edgeIndices[0]] + p2 * 0.5f, vertices[edgeIndices[0]], (float) step / (float) (edgeIndices.Count - (this.pivotCount - 1) * segmentLength));
    // Writing the array back is required because mesh.vertices returns a copy.
    mesh.vertices = vertices;
  }

  public virtual void SetActive(bool active)
  {
    // Acts only in BattleScene and only when the state changes, so repeated calls with the same
    // value do nothing.
    if (GlobalGameController.currentScene != "BattleScene" || this.isActive == active)
      return;
    this.isActive = active;
    if (active)
    {
      // A timer already set above 0 before activation is kept; only an expired or unset timer is
      // reset to baseTime.
      if (this.lifeTimer <= 0.0)
        this.SetTime(this.baseTime);
      this.anim.Play("Expand");
      if (this.fx_bubble != null)
        this.fx_bubble.Play();
      // Random size relative to the initial scale, between 1.3 and 1.5 times with the default
      // values.
      this.transform.localScale = this.initScale * UnityEngine.Random.Range(this.scaleMin, this.scaleMax);
      if (GroundSurfaceObject.OnGroundSurfaceActivated == null)
        return;
      GroundSurfaceObject.OnGroundSurfaceActivated(this);
    }
    else
    {
      this.anim.Play("Disappear");
      if (this.fx_bubble != null)
        this.fx_bubble.Stop();
      if (GroundSurfaceObject.OnGroundSurfaceDeactivated == null)
        return;
      GroundSurfaceObject.OnGroundSurfaceDeactivated(this);
    }
  }

  public bool IsActivated => this.isActive;

  public string ID => this.surfaceID;

  public ElementType GetElement() => this.element;

  public void SetElement(ElementType _element) => this.element = _element;

  /// <summary>
  /// Applies bonusDuration as a reduction, for example 10 s with 0.2 gives 8 s, then notifies
  /// listeners.
  /// </summary>
  public virtual void SetTime(float duration)
  {
    this.lifeTimer = duration;
    this.lifeTimer *= 1f - this.bonusDuration;
    if (GroundSurfaceObject.OnGroundSurfaceSetTimer == null)
      return;
    GroundSurfaceObject.OnGroundSurfaceSetTimer(this);
  }

  /// <summary>
  /// Scales what is left, so 0.5 turns 6 s remaining into 3 s; no event is raised.
  /// </summary>
  public virtual void SetTimerByPercentage(float p) => this.lifeTimer *= p;

  public virtual void OnBallEnterGroundSurfaceGroup(GameObject ball)
  {
  }

  public virtual void OnBallExitGroundSurfaceGroup(GameObject ball)
  {
    // The tint is removed by colorMod name only on group exit, so a ball moving between
    // overlapping patches keeps it until it leaves the last one.
    if (string.IsNullOrEmpty(this.colorMod.name) || !(ball != null))
      return;
    ball.GetComponent<ChangeColorLogic>()?.RemoveColorChange(this.colorMod.name);
  }

  public virtual void AffectBall(GameObject ball)
  {
    if (string.IsNullOrEmpty(this.colorMod.name))
      return;
    // Pushes the color mod to every IChangeColorMod handler on the ball object; an empty name
    // turns tinting off for this surface.
    ExecuteEvents.Execute<IChangeColorMod>(ball, null, (x, y) => x.PushColorChange(this.colorMod));
  }

  public virtual void StopAffectBall(GameObject ball)
  {
  }

  public virtual void AffectZombie(GameObject zombie)
  {
  }

  public virtual void OnAffectedByExplosion(GameObject explosion, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
  {
    // Both overloads only forward to the static OnAffected: this one passes the explosion with
    // ElementType.None, the other passes no object but an element.
    if (GroundSurfaceObject.OnAffected == null)
      return;
    GroundSurfaceObject.OnAffected(explosion, ElementType.None, this, cleanLevel);
  }

  public virtual void OnAffectedByExplosion(ElementType elementType, CleanOozeLevel cleanLevel = CleanOozeLevel.normal)
  {
    if (GroundSurfaceObject.OnAffected == null)
      return;
    GroundSurfaceObject.OnAffected(null, elementType, this, cleanLevel);
  }

  /// <summary>
  /// Deactivates the patch when a stage ends, while the object stays enabled.
  /// </summary>
  private void GameController_OnLevelFinished(int stageId) => this.SetActive(false);

  /// <summary>
  /// Signature for the pinball enter and exit trigger events, carrying the surface and the ball
  /// object.
  /// </summary>
  public delegate void GroundSurfaceEvent(IGroundSurface surface, GameObject pinball);
}
