/*
 * Upgrades the knock-down ball into a heavier, larger ball that can jump and smash the ground
 * around it. Each landing adds radius, density and attack modifiers. Retrieval or disabling
 * removes them. From smashLevel, every smashThreshold enemy hits made on the ground trigger Jump.
 * From controlledJump_level, the player can also trigger Jump by pressing both flippers in almost
 * the same frame, which costs energy. Jump sets a flag that FixedUpdate uses to drive the arc. The
 * next landing event calls Smash, which damages and launches every enemy within smashRadius.
 * Touching a flipper or retrieving the ball resets the growing energy cost of controlled jumps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class BallModifier_MegaBall : BallModifier_KnockDown
{
    [Header("Mega Metal")] 
    public float radiusMod = 3.0f;
    public float densityMod = 3.0f;
    public float baseAtkMod = 2.0f;
    
    public float attackIncrement = 0.3f;
    public SkillGrowableValue_Float attackIncrement_tier2;

    /// <summary>
    /// Example: level 3 gives 2 + 0.3 × 2 = 2.6, plus whatever the tier-two value yields for that
    /// level.
    /// </summary>
    public float AttackMod
    {
        get { return this.baseAtkMod + this.attackIncrement * (this.level - 1) + this.attackIncrement_tier2.finalValue(this.level); }
    }
    

    /// <summary>
    /// Applied each physics step while the ball is grounded, beyond furthestDistance and moving
    /// toward negative z.
    /// </summary>
    public float zAxisSpeedDamp = 0.92f;

    public float xAxisSpeedDamp = 0.98f;
    
    public float furthestDistance = 7.0f;
    
    [Header("Jump and smash")]
    public int smashLevel = 4;
    public int smashThreshold = 15;
    public float smashRadius = 4.0f;
    public float smashFaintDuration = 4.0f;
    
    public AudioClip[] audio_impact;
    public AudioClip audio_jump;
    public AudioClip audio_jump2;
    public AudioClip audio_smash;
    public AudioClip audio_smash2;

    public SkillGrowableValue_Int smashDamageMultiplier;
    public SkillGrowableValue_Float smashDamageMultiplier_tier2;
    public float SmashDamageMultiplier
    {
        get { return this.smashDamageMultiplier.finalValue(this.level) + smashDamageMultiplier_tier2.finalValue(this.level); }
    }
    
    public DamageCalculator.Param smashDamageParam;
    
    public float jumpVelocity = 3.0f;
    public float jumpTime = 0.5f;
    public float dropForceMultiplier = 3.0f;
    public float smashZombieForce = 1000000.0f;
    public float smashZombieForce_mulAtEdge = 0.3f;

    public GameObject fx_smash_explosion;

    /// <summary>
    /// Counts enemy hits made on the ground since the last jump. It is reset to zero when a jump
    /// starts.
    /// </summary>
    private int hitCount = 0;
    /// <summary>
    /// True from Jump until Smash runs on landing. Retrieval, disabling, or a kinematic rigidbody
    /// also clears it.
    /// </summary>
    private bool isJumpingAndSmashing = false;
    /// <summary>
    /// Fixed buffer for the overlap query, so a smash affects at most 10 colliders.
    /// </summary>
    private Collider[] smashHeap;

    private float jumpTimer = 0.0f;
    
    private int lastJumpFrame = 0;
    private int lastSmashFrame = 0;

    private Vector3 tempVelocity;
    
    private AttributeModifier radiusModifier;
    private AttributeModifier densityModifier;
    private AttributeModifier attackModifier;

    [Header("Controlled Jump")]
    public int controlledJump_level = 10;
    public int controlledJump_energyCost = 10;
    public int controlledJump_extraEnergyCostPerJump = 2;
    public ParticleSystem controlledJump_vfx;
    public Sprite controlledJump_energyIcon;
    private InfoQueue controlledJump_infoQueue;
    private BattleInfo controlledJump_reduceEnergyInfo;
    private StringBuilder controlledJump_energyTextStringBuilder;
    public int controlledJump_maxToleranceOfFrameForPressingBothFlippers = 2;
    private int controlledJump_lastLeftFlipperFrame;
    private int controlledJump_lastRightFlipperFrame;
    private FlipperPhysicalLogic leftFlipper;
    private FlipperPhysicalLogic rightFlipper;
    /// <summary>
    /// Grows by controlledJump_extraEnergyCostPerJump on every jump, automatic ones included. It
    /// returns to zero when the ball touches a flipper or is retrieved.
    /// </summary>
    private int controlledJump_extraEnergyCost;
    private int ControlledJump_TotalEnergyCost
    {
        get { return this.controlledJump_energyCost + this.controlledJump_extraEnergyCost; }
    }

    [Header("Stronger Smash")] 
    public int smash_breakDefense_level = 10;
    public BattleEffect.BasicParam smash_reduceDefenseEffectParam;

    /// <summary>
    /// Keeps the attack modifier in step with level changes. This relies on Awake having already
    /// created attackModifier.
    /// </summary>
    public override int Level
    {
        get => base.Level;
        set
        {
            base.Level = value;
            this.attackModifier.value = this.AttackMod;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        this.radiusModifier = new AttributeModifier(this.radiusMod, AttributeModifierAlgorithmType.Equal);
        this.densityModifier = new AttributeModifier(this.densityMod, AttributeModifierAlgorithmType.Equal);
        // Radius and density replace the ball's values outright, while attack scales the owner's
        // ElementAttack multiplicatively.
        this.attackModifier = new AttributeModifier(this.AttackMod, AttributeModifierAlgorithmType.LinearMultiplication);

        this.smashHeap = new Collider[10];

        this.controlledJump_infoQueue = this.GetComponent<InfoQueue>();
        this.controlledJump_energyTextStringBuilder = new StringBuilder(3);
    }

    protected override void OnEnable() {
        base.OnEnable();

        PinballPhysicalLogic.OnLandOnground += this.PinballPhysicalLogic_OnLandOnground;
        PinballGameLogic.OnBallRetrieved += this.PinballGameLogic_OnBallRetrieved;
        FlipperPhysicalLogic.OnFlipperTouchBall += this.FlipperPhysicalLogic_OnFlipperTouchBall;
        this.StartCoroutine(this.DelayInitializeFlippers());
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        PinballPhysicalLogic.OnLandOnground -= this.PinballPhysicalLogic_OnLandOnground;
        PinballGameLogic.OnBallRetrieved -= this.PinballGameLogic_OnBallRetrieved;
        FlipperPhysicalLogic.OnFlipperTouchBall -= this.FlipperPhysicalLogic_OnFlipperTouchBall;
        
        if (this.pinballPhysicLogic != null)
        {
            this.pinballPhysicLogic.RadiusAttribute.RemoveModifier(this.radiusModifier);
            this.pinballPhysicLogic.DensityAttribute.RemoveModifier(this.densityModifier);
            if(this.owner != null)
                this.owner.GetAttribute(CharacterAttributeName.ElementAttack).RemoveModifier(this.attackModifier);
        }

        this.isJumpingAndSmashing = false;
    }

    /// <summary>
    /// The flipper references stay null until the battle controller exists and reports that the
    /// battle has begun.
    /// </summary>
    IEnumerator DelayInitializeFlippers()
    {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.IsBattleBegan);
        this.leftFlipper = SingleInstance<BattleController>.Instance.Ship.leftFlipper;
        this.rightFlipper = SingleInstance<BattleController>.Instance.Ship.rightFlipper;
    }

    /// <summary>
    /// Only counts toward the automatic jump when the level allows smashing, no jump is under way,
    /// and the ball is on the ground. With the default threshold, the 15th such hit starts a jump.
    /// </summary>
    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) {
            this.playAudio(this.audio_impact);
            
            if(this.level >= this.smashLevel && !this.isJumpingAndSmashing && this.pinballPhysicLogic.IsOnGround)
            {
                this.hitCount++;
                if(this.hitCount >= this.smashThreshold)
                {
                    this.hitCount = 0;
                    this.Jump();
                }
            }
        }
    }

    /// <summary>
    /// Clears the ball's velocity and marks it airborne. FixedUpdate then lifts it using jumpTimer.
    /// Each jump raises the next controlled-jump cost.
    /// </summary>
    void Jump()
    {
        this.playAudio(this.audio_jump);
        this.playAudio(this.audio_jump2);
        
        this.isJumpingAndSmashing = true;
        this.jumpTimer = this.jumpTime;
        this.lastJumpFrame = Time.frameCount;
        
        this.pinballPhysicLogic.LeaveGround();
        this.pinballPhysicLogic.MyRigidBody.velocity = Vector3.zero;

        this.controlledJump_extraEnergyCost += this.controlledJump_extraEnergyCostPerJump;
    }

    /// <summary>
    /// Damage is calculated once, against the character found on the first overlapped collider, and
    /// the same value is applied to every enemy in range.
    /// </summary>
    void Smash()
    {
        this.playAudio(this.audio_smash);
        this.playAudio(this.audio_smash2);

        this.isJumpingAndSmashing = false;
        this.lastSmashFrame = Time.frameCount;
        
        // Overlaps are measured against colliders. A hit enemy's centre can therefore lie beyond
        // smashRadius, and Mathf.Lerp below clamps the ratio at 1.
        var heapCount = Physics.OverlapSphereNonAlloc(this.transform.position, this.smashRadius, this.smashHeap, GlobalSettings.enemyLayer);

        var smashDamageData = CalculatedDamageData.One;
        var smashParamExecuted = false;
        this.smashDamageParam.attackMultiplier = this.SmashDamageMultiplier;

        for(int i = 0; i < heapCount; i++)
        {
            var cur = this.smashHeap[i].gameObject;
            var blowedZombie = false;
            if (!smashParamExecuted)
            {
                smashParamExecuted = true;
                Character attackedCharacter = null;
                var attributeContainerReference = cur.GetComponent<IAttributeContainerReference<Character>>();
                if (attributeContainerReference != null)
                {
                    attackedCharacter = attributeContainerReference.GetClassInstance();
                }

                smashDamageData = DamageCalculator.Calculate(this.owner, attackedCharacter, 1, this.gameObject,
                    this.smashDamageParam);
            }
            
            // Only enemies that report a successful BlowIntoAir get the upward launch force.
            ExecuteEvents.Execute<IFaintable>(cur, null, (x, y) => blowedZombie = x.BlowIntoAir(this.smashFaintDuration));
            if(blowedZombie)
            {
                var rb = cur.GetComponent<Rigidbody>();
                var horizontalDistance = CustomMethods.GetHorizontalDistance(this.transform.position, cur.transform.position);
                // Force fades from the full value at the centre to 30% at the edge. With the
                // defaults, a distance of 2 out of 4 gives 650,000, which is then scaled by a
                // random factor from 1 to 1.3.
                var force = Mathf.Lerp(this.smashZombieForce, this.smashZombieForce * this.smashZombieForce_mulAtEdge, horizontalDistance / this.smashRadius);
                rb.AddForce(Vector3.up * force * Random.Range(1, 1.3f));
            }

            ExecuteEvents.Execute<IOnAppyDamage>(cur, null, (x, y) => x.OnApplyDamage(smashDamageData, true));

            // At smash_breakDefense_level and above, each hit enemy that can take effects also
            // receives a pooled defense-reduction effect.
            if (this.level >= this.smash_breakDefense_level)
            {
                var effectable = cur.GetComponent<IEffectable>();
                if (effectable != null)
                {
                    var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.reduceDefense,
                        this.smash_reduceDefenseEffectParam, this.owner);
                    effectable.Add(effect);
                }
            }
        }
        
        SingleInstance<PinballUtility>.Instance.CameraShakeStopPrevious(offsetScale: 0.6f, frequency: 2, damperMode: 1);
        
        var vfxPos = this.transform.position;
        // Keeps the explosion effect just above the ground plane, whatever the ball's height at
        // landing.
        vfxPos.y = 0.01f;
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.fx_smash_explosion, vfxPos, this.fx_smash_explosion.transform.rotation);
    }

    /// <summary>
    /// Controlled jumps require all of the following: enough level, no jump under way, more than 10
    /// frames since the last smash, a grounded non-kinematic ball, no ball centred on either
    /// flipper, and enough player energy. While these hold, the effect plays; once they fail, it
    /// stops.
    /// </summary>
    protected override void Update()
    {
        if (this.level >= this.controlledJump_level && !this.isJumpingAndSmashing && Time.frameCount - this.lastSmashFrame > 10
            && this.pinballPhysicLogic != null && this.pinballPhysicLogic.IsOnGround && !this.pinballPhysicLogic.MyRigidBody.isKinematic
            && !this.leftFlipper.IsBallAtCenter && !this.rightFlipper.IsBallAtCenter
            && Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy >= this.ControlledJump_TotalEnergyCost)
        {
            if (this.controlledJump_vfx != null && !this.controlledJump_vfx.isPlaying)
            {
                this.controlledJump_vfx.Play();
            }

            if (SingleInstance<InputController>.Instance.IsPressingLeftDown)
            {
                this.controlledJump_lastLeftFlipperFrame = Time.frameCount;
            }

            if (SingleInstance<InputController>.Instance.IsPressingRightDown)
            {
                this.controlledJump_lastRightFlipperFrame = Time.frameCount;
            }

            // Sum of both press frames minus twice the current frame. Both pressed now gives 0,
            // and left one frame earlier gives 1; both are under the default tolerance of 2. A
            // two-frame gap gives 2 and does not jump.
            if (Mathf.Abs(this.controlledJump_lastLeftFlipperFrame + this.controlledJump_lastRightFlipperFrame - Time.frameCount * 2)
                < this.controlledJump_maxToleranceOfFrameForPressingBothFlippers)
            {
                // The cost is read before Jump, because Jump raises the extra cost for the next
                // jump. With the defaults, the first controlled jump costs 10, the next 12, and so
                // on.
                var cost = this.ControlledJump_TotalEnergyCost;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.LoseEnergy(cost);
                this.hitCount = 0;
                this.Jump();
                
                // Any failure while filling or queueing the energy popup is caught. It is logged
                // only when the gameplay log level allows it, and the jump still happens.
                try
                {
                    this.controlledJump_energyTextStringBuilder.Remove(0, this.controlledJump_energyTextStringBuilder.Length);
                    this.controlledJump_energyTextStringBuilder.AppendFormat("-{0}", cost);
                    this.controlledJump_reduceEnergyInfo.text = this.controlledJump_energyTextStringBuilder.ToString();
                    this.controlledJump_reduceEnergyInfo.icon = this.controlledJump_energyIcon;
                    this.controlledJump_reduceEnergyInfo.size = 55;
                    this.controlledJump_reduceEnergyInfo.color = Color.white;
                    this.controlledJump_infoQueue.Enqueue(this.controlledJump_reduceEnergyInfo);
                }
                catch
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                    {
                        Debug.LogErrorFormat("Failed to show reducing energy info in skill {0}.", this.name);
                    }
                }
            }
        }
        else if(this.level >= this.controlledJump_level && this.controlledJump_vfx != null && this.controlledJump_vfx.isPlaying)
        {
            this.controlledJump_vfx.Stop();
        }
    }

    /// <summary>
    /// Runs two independent physics adjustments: damping a grounded ball far from the ship, and
    /// driving the jump arc.
    /// </summary>
    void FixedUpdate()
    {
        if(this.pinballPhysicLogic != null)
        {
            if (this.pinballPhysicLogic.IsOnGround)
            {
                float distance;
                {
                    var curZPosition = this.pinballPhysicLogic.transform.position.z;
                    // Distance is measured only along z, between the ball and the ship.
                    distance = Mathf.Abs(curZPosition - SingleInstance<BattleController>.Instance.Ship.transform.position.z);
                }
                
                if(distance > this.furthestDistance)
                {
                    if (this.pinballPhysicLogic.MyRigidBody.velocity.z < 0)
                    {
                        tempVelocity = this.pinballPhysicLogic.MyRigidBody.velocity;
                        tempVelocity.z *= this.zAxisSpeedDamp;
                        tempVelocity.x *= this.xAxisSpeedDamp;
                        this.pinballPhysicLogic.MyRigidBody.velocity = tempVelocity;
                    }
                }
            }
            
            if(this.isJumpingAndSmashing)
            {
                if (this.pinballPhysicLogic.MyRigidBody.isKinematic)
                {
                    this.isJumpingAndSmashing = false;
                }
                
                var vel = this.pinballPhysicLogic.MyRigidBody.velocity;
                if(this.jumpTimer > 0.0f)
                {
                    // Vertical speed starts at jumpVelocity and falls linearly to zero as
                    // jumpTimer runs out. With jumpTime at 0.5 and a 0.02 physics step, that takes
                    // 25 steps.
                    vel.y = Mathf.Lerp(0.0f, this.jumpVelocity, this.jumpTimer / this.jumpTime);
                    this.pinballPhysicLogic.MyRigidBody.velocity = vel;
                    this.jumpTimer -= Time.fixedDeltaTime;
                }
                else
                {
                    // After the rise, extra gravity (three times by default) pulls the ball down
                    // until the landing event calls Smash.
                    this.pinballPhysicLogic.MyRigidBody.AddForce(Physics.gravity * this.dropForceMultiplier, ForceMode.Acceleration);
                }
            }
        }
    }

    /// <summary>
    /// Ignored while paused. On this ball's own landing it first resolves a pending smash, then
    /// applies the size, density and attack modifiers and refreshes the physical attributes.
    /// </summary>
    void PinballPhysicalLogic_OnLandOnground(PinballPhysicalLogic pinball)
    {
        if (this.isPaused)
        {
            return;
        }
        
        if (pinball == this.pinballPhysicLogic)
        {
            if(this.isJumpingAndSmashing)
                this.Smash();
            
            pinball.RadiusAttribute.AddModifier(this.radiusModifier);
            pinball.DensityAttribute.AddModifier(this.densityModifier);
            this.pinballPhysicLogic.ApplyBallPhysicalAttributes();
            if(this.owner != null)
                this.owner.GetAttribute(CharacterAttributeName.ElementAttack).AddModifier(this.attackModifier);
        }
    }

    /// <summary>
    /// Retrieval cancels any jump, strips the modifiers added on landing, and resets the
    /// controlled-jump cost escalation.
    /// </summary>
    void PinballGameLogic_OnBallRetrieved(PinballGameLogic pinballGame)
    {
        if (pinballGame == this.pinballGameLogic)
        {
            this.isJumpingAndSmashing = false;
            if (this.pinballPhysicLogic != null)
            {
                this.pinballPhysicLogic.RadiusAttribute.RemoveModifier(this.radiusModifier);
                this.pinballPhysicLogic.DensityAttribute.RemoveModifier(this.densityModifier);
                if(this.owner != null)
                    this.owner.GetAttribute(CharacterAttributeName.ElementAttack).RemoveModifier(this.attackModifier);
            }

            this.controlledJump_extraEnergyCost = 0;
        }
    }

    private void FlipperPhysicalLogic_OnFlipperTouchBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        if (ball == this.pinballPhysicLogic)
        {
            this.controlledJump_extraEnergyCost = 0;
        }
    }
}
