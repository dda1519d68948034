/*
 * Turns the ball into a charged battering ram that knocks enemies down after a flipper strike.
 * Touching a flipper or leaving fever switches the ball to charged mode. That moves the ball onto
 * a separate layer and fills a rolling-energy budget. Each charged hit on an enemy spends one
 * unit, and each kill refunds one. Retrieving the ball, enabling or disabling the component, or
 * running out of energy returns it to the uncharged layer with zero energy. Hits arrive through
 * trigger contacts, which call HitTarget.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_KnockDown: BallModifier
{
    public enum Mode
    {
        notCharged,
        charged
    }

    public GameObject fx_ballHit_prefab;
    
    [Header("KnockDown")]
    public int baseMaxRollingEnergy = 3;
    public int maxRollingIncrement = 1;
    public int extraRollingEnergyPerKill = 1;
    public float baseFaintDuration = 4.0f;
    public float faintDurationIncrement = 0.5f;
    public float maxFaintDuration = 8.0f;
    public float hitForce = 2500.0f;
    
    protected int lastKnockDownZombieFrame = 0;
    /// <summary>
    /// Grows by maxRollingIncrement per level above one: with the defaults, level 1 gives 3 and
    /// level 3 gives 5.
    /// </summary>
    protected int MaxRollingEnergy
    {
        get { return this.baseMaxRollingEnergy + (this.level - 1) * this.maxRollingIncrement; }
    }
    protected int curRollingEnergy = 0;
    /// <summary>
    /// Clamped to maxFaintDuration: with the defaults, level 5 gives 4 + 4 × 0.5 = 6 seconds, and
    /// level 10 would give 8.5 but is capped to 8.
    /// </summary>
    public float faintDuration
    {
        get { return Mathf.Min(this.baseFaintDuration + (this.level - 1) * this.faintDurationIncrement, this.maxFaintDuration); }
    }

    protected Mode mode = Mode.notCharged;
    protected Collider pinballCollider;

    protected override void Awake()
    {
        base.Awake();
        
        this.pinballCollider = this.pinballGameLogic.GetComponent<Collider>();
    }

    protected override void OnEnable() {
        base.OnEnable();

        FlipperPhysicalLogic.OnFlipperTouchBall += this.FlipperPhysicalLogic_OnFlipperTouchBall;
        this.pinballGameLogic.delegateOnBallRetrieved += this.OnPinballRetrieved;

        this.ChangeMode(Mode.notCharged);
    }

    protected override void OnDisable() {
        base.OnDisable();

        FlipperPhysicalLogic.OnFlipperTouchBall -= this.FlipperPhysicalLogic_OnFlipperTouchBall;
        if(this.pinballGameLogic != null)
        {
            this.pinballGameLogic.delegateOnBallRetrieved -= this.OnPinballRetrieved;
        }

        this.ChangeMode(Mode.notCharged);
    }

    void OnPinballRetrieved(PinballGameLogic _pinballGameLogic) {
        this.ChangeMode(Mode.notCharged);
    }

    /// <summary>
    /// Uncharged mode restores the ordinary ball layer and empties the energy; charged mode
    /// switches to the alternate layer and refills the energy to MaxRollingEnergy.
    /// </summary>
    protected virtual void ChangeMode(Mode _mode) {
        this.mode = _mode;
        if(this.mode == Mode.notCharged) {
            this.pinballGameLogic.gameObject.layer = this.ballLayer;
            this.curRollingEnergy = 0;
        } else if(this.mode == Mode.charged) {
            this.pinballGameLogic.gameObject.layer = this.ingoreZombieBallLayer;
            this.curRollingEnergy = this.MaxRollingEnergy;
        }
    }

    public override void ExitFever()
    {
        base.ExitFever();
        
        this.ChangeMode(Mode.charged);
    }

    /// <summary>
    /// Acts only in charged mode, on enemy-layer targets that carry NormalBounceLogic and pass its
    /// hit check (unless ignoreNormalBounceBallHitModifier is set). Standing targets are knocked
    /// down or staggered, and each knock-down or stagger costs one energy.
    /// </summary>
    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        
        if(this.mode == Mode.charged) {
            // sqrMagnitude below 9 means the ball moves slower than 3 units per second, which is
            // too slow to count as a knock-down hit.
            if(target == null || this.pinballPhysicLogic.MyRigidBody.velocity.sqrMagnitude < 9.0f)
                return;
            
            if(CustomMethods.HasLayer(1 << target.layer, GlobalSettings.enemyLayer)) {
                this.pinballGameLogic.ConsumeDirectShoot(1);
                var bounceObstacle = (target.gameObject).GetComponent<NormalBounceLogic>();
                if (bounceObstacle != null)
                {
                    if (this.ignoreNormalBounceBallHitModifier || bounceObstacle.CheckBallHitModifier(this.pinballCollider, this.pinballGameLogic.transform.position))
                    {
                        var fallDownable = target.GetComponent<IFaintable>();
                        if(fallDownable != null && !fallDownable.IsFallDown)
                        {
                            if (fallDownable.CanAffectPhysicalEffect)
                            {
                                // Pushes the target horizontally away from the ball's
                                // previous-frame position, with the vertical component removed
                                // before normalizing.
                                var dir = target.transform.position - this.pinballPhysicLogic.LastestPastFrame;
                                dir.y = 0;
                                dir.Normalize();
                                var zombieNormalZPos =
                                    SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z;
                                // The extra push is applied only when the target is more than 10
                                // units from the stage origin along z.
                                if (Mathf.Abs(target.transform.position.z - zombieNormalZPos) > 10)
                                    target.GetComponent<Rigidbody>().AddForce(dir * this.hitForce, ForceMode.Acceleration);
                                
                                FallDownAnimWay way = FallDownAnimWay.random;
                                // Example: ball at z = 3 and target at z = 2 give diffZ = 1, so
                                // the target falls back. Within ±0.5 the direction stays random.
                                var diffZ = this.pinballPhysicLogic.LastestPastFrame.z - target.transform.position.z;
                                if(diffZ > 0.5f)
                                    way = FallDownAnimWay.back;
                                else if(diffZ < -0.5f)
                                    way = FallDownAnimWay.front;
                                fallDownable.FallDown(this.faintDuration, false, true, way);
                                
                                this.lastKnockDownZombieFrame = Time.frameCount;
                                this.curRollingEnergy--;
                            }
                            else
                            {
                                this.curRollingEnergy--;
                                fallDownable.EnterHitRecovery(2.0f,HitDegree.heavy, HitAnimWay.longer, false);
                            }
                        }
                        
                        var health = target.GetComponent<IHealth>();
                        if(health != null)
                        {
                            this.pinballGameLogic.ApplyDamageToTarget(target);
                            SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
                            
                            // A kill refunds one energy, but never above MaxRollingEnergy.
                            if(health.IsDead)
                                this.curRollingEnergy = Mathf.Min(this.curRollingEnergy + 1, this.MaxRollingEnergy);
                            
                            // The return to uncharged mode is checked only inside this health
                            // branch, after the refund.
                            if(this.curRollingEnergy <= 0) {
                                this.ChangeMode(Mode.notCharged);
                            }
                        }
                        
                        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.fx_ballHit_prefab, target.transform.position, this.fx_ballHit_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
                    }
                }
            }
        }
    }

    private void FlipperPhysicalLogic_OnFlipperTouchBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        if(ball != null && ball.gameObject == this.pinballGameLogic.gameObject)
        {
            if (this.mode != Mode.charged)
                this.ChangeMode(Mode.charged);
        }
    }

    /// <summary>
    /// Hit-layer contacts go through HitTarget and raise the hit event at the midpoint between ball
    /// and target. Zombie-tagged objects on the block-ball layer only receive a unit damage event.
    /// </summary>
    void OnTriggerEnter(Collider other) {
        if (this.mode == Mode.charged)
        {
            if (CustomMethods.HasLayer(other.gameObject, this.hitLayer.value))
            {
                this.HitTarget(other.gameObject);
                this.pinballGameLogic.FireOnBallHitObjectEvent(other.gameObject, (base.transform.position + other.transform.position) / 2);
            }
            else if(CustomMethods.HasLayer(other.gameObject, GlobalSettings.blockBallLayer))
            {
                if (other.gameObject.CompareTag(GlobalSettings.tag_zombie))
                {
                    ExecuteEvents.Execute<IOnAppyDamage>(
                        other.gameObject,
                        null,
                        (x, y) => x.OnApplyDamage(CalculatedDamageData.One, true));
                }
            }
        }
    }
}
