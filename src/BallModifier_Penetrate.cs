/*
 * Counts ground hits and, once enough land, or a crit roll succeeds on a direct shot at high
 * level, puts the ball into a timed penetrate mode. Entering the mode swaps the ball's layer,
 * tints its trail, fixes the extra element multiplier and, from Level 2, starts a dance in which
 * Update moves the kinematic ball. While the mode lasts, enemies the ball enters are damaged,
 * staggered and counted as combo and may trigger projectiles, and DecorateDamageToTarget adds
 * element damage to each hit. Timeout or disabling ends the mode and restores layer, trail and
 * physics.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Penetrate : BallModifier
{
    #region Parameter

    [Header("Penetrate")] 
    public Color overrideTailColor = new Color(0.6f, 0.1f, 0.6f);
    public int penerateHitNum = 5;
    public float penerateTime = 4f;
    public float baseElementDamageMultiplier = 0.5f;
    public float elementDamageIncrement = 0.1f;
    /// <summary>
    /// Counts qualifying ground hits outside penetrate mode; it is reset to zero both on entering
    /// and on leaving the mode.
    /// </summary>
    private int penerateHitCounter;
    private float lastPenerateTime;
    private bool isPenerating;
    public DamageCalculator.Param elementDamageParam;

    private TrailRenderer trail;
    private Color initTrailColor;

    [Header("Dance")] 
    public float danceDuration = 2f;
    private float lastDanceTime;
    private float curDanceRadius;
    private bool isDancing;
    private Vector3 danceCenter;

    [Header("Dance Circle")] 
    public int spinSpeed = 720;
    public float spinRadius = 2.5f;

    [Header("Dance Eight")] 
    public float eightPeriod = 0.5f;
    public float eightRadius = 2f;
    public float eightCenterDistance = 2f;
    public SkillGrowableValue_Float dance_damageMul_tier2;

    [Header("Bullseye")] 
    public int bullseye_level = 10;
    public float bullseye_criticalChanceToPenetration = 0.5f;

    [Header("Faster Dance")] 
    public int biggerDance_level = 10;
    public float biggerDance_overrideDancePerioud = 0.35f;
    public float biggerDance_overrideDanceDuration = 2.25f;

    [Header("More Combo")] 
    public int moreCombo_level = 10;
    public int moreCombo_amount = 2;

    [Header("Projectile")] 
    public int projectile_level = 8;
    public SkillGrowableValue_Int projectile_amount;
    public SkillGrowableValue_Int projectile_chance;
    public GameObject projectile_prefab;
    
    private enum BallDanceType
    {
        none,
        circle,
        eight
    }

    public AudioClip audio_enterPenetrate;
    public AudioClip[] audio_penetrate;
    public AudioClip[] audio_penetrate2;

    #endregion

    #region Attribute

    public override int Level
    {
        get { return base.Level; }
        set
        {
            base.Level = value;
            // From biggerDance_level, the serialized dance duration and figure-eight period are
            // overwritten in place when Level is assigned.
            if (level >= biggerDance_level)
            {
                danceDuration = biggerDance_overrideDanceDuration;
                eightPeriod = biggerDance_overrideDancePerioud;
            }
        }
    }

    private BallDanceType danceType
    {
        // Levels below 2 have no dance, Levels 2 and 3 spin in a circle, and Level 4 and above
        // trace a figure eight.
        get
        {
            if (level < 2)
            {
                return BallDanceType.none;
            }
            else if (level < 4)
            {
                return BallDanceType.circle;
            }
            else
            {
                return BallDanceType.eight;
            }
        }
    }

    private float PenetrateTime
    {
        // level / 2 is already integer division, so the bonus grows by one second every two
        // levels; with the default 4 seconds, Level 5 gives 4 + 2 = 6.
        get { return this.penerateTime + Mathf.FloorToInt(level / 2); }
    }

    private float ElementDamageMultiplier
    {
        // Read once when the mode is entered. Example with the defaults at Level 3: 0.5 + 2 * 0.1
        // = 0.7, plus whatever dance_damageMul_tier2 gives for that level.
        get
        {
            return this.baseElementDamageMultiplier + (level - 1) * elementDamageIncrement +
                   dance_damageMul_tier2.finalValue(level);
        }
    }

    #endregion

    #region UnityEvent

    protected override void Awake()
    {
        base.Awake();
        // The trail is found among the parent's children, and its starting _TintColor is kept so
        // that leaving the mode can restore it.
        trail = transform.parent.GetComponentInChildren<TrailRenderer>();

        initTrailColor = trail.material.GetColor("_TintColor");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        isDancing = false;
        PinballGameLogic.OnBallRetrieved += PinballGameLogic_OnBallRetrieved;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Leaving penetrate mode here restores layer, trail and rigidbody if the modifier is
        // switched off during the mode.
        ExitPenerateMode();
        PinballGameLogic.OnBallRetrieved -= PinballGameLogic_OnBallRetrieved;
    }

    protected override void Update()
    {
        base.Update();
        if (isPenerating)
        {
            if (isDancing)
            {
                // Motion is applied only while the dance timer runs and the ball is on the ground;
                // after danceDuration, StopDance hands the ball back to physics.
                if (Time.time - lastDanceTime < danceDuration)
                {
                    if (danceType == BallDanceType.circle)
                    {
                        // Orbits danceCenter at spinSpeed degrees per second; EnterDance placed
                        // the center one radius to the side, so the ball starts on the circle.
                        if (pinballPhysicLogic.IsOnGround)
                        {
                            pinballPhysicLogic.transform.RotateAround(danceCenter, Vector3.up,
                                spinSpeed * Time.deltaTime);
                        }
                    }
                    else if (danceType == BallDanceType.eight)
                    {
                        // mul flips sign every eightPeriod, so the ball alternates between a
                        // circle centred one radius to the right and one to the left, both passing
                        // through danceCenter. Example with mul 1: at phase 0 the offset (r,0,0)
                        // and the chasing vector (-r,0,0) cancel, putting the ball at danceCenter;
                        // a quarter period later the chasing vector is (0,0,r), giving danceCenter
                        // + (r,0,r).
                        float curTime = Time.time - lastDanceTime;
                        float deltaTime = curTime % eightPeriod;
                        int mul = CustomMethods.IsEven(Mathf.FloorToInt(curTime / eightPeriod)) ? 1 : -1;

                        Vector3 centerOffset = Vector3.right * mul * curDanceRadius;
                        float deltaRadian = ((deltaTime / eightPeriod) * 360 * Mathf.Deg2Rad);
                        Vector3 chasingVector = new Vector3(
                            -curDanceRadius * Mathf.Cos(deltaRadian) * mul, 0,
                            curDanceRadius * Mathf.Sin(deltaRadian));

                        if (pinballPhysicLogic.IsOnGround)
                        {
                            pinballPhysicLogic.transform.position = danceCenter + centerOffset + chasingVector;
                        }
                    }
                }
                else //Exit dance mode
                {
                    StopDance();
                }
            }

            // The timeout runs whether or not a dance is active, counted from the moment the mode
            // was entered.
            if (Time.time - lastPenerateTime > PenetrateTime)
            {
                ExitPenerateMode();
            }
        }
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);
        // Hits count only on the ground and only while the ball is more than 8 units behind the
        // stage along z; hits during penetrate mode do not count.
        if (target.HasLayer(this.hitLayer.value) && pinballPhysicLogic.IsOnGround)
        {
        
            Vector3 stagePosition = BattleController.Instance.CurrentStage.transform.position;
            if (stagePosition.z - transform.position.z > 8f && !isPenerating)
            {
                penerateHitCounter++;
                bool counterPass = false;

                // At bullseye_level a direct shot can enter the mode at once when a uniform roll
                // in [0,1] is at or below the owner's current crit chance; otherwise the counter
                // must reach penerateHitNum.
                if (level >= bullseye_level && pinballGameLogic.IsDirectShoot)
                {
                    float criticalChance = this.owner.GetAttribute(CharacterAttributeName.CritChance).CurrentValue;
                    float _random = Random.Range(0f, 1f);
                    if (_random <= criticalChance)
                    {
                        counterPass = true;
                    }
                }

                if (!counterPass)
                {
                    counterPass = penerateHitCounter >= this.penerateHitNum;
                }

                if (counterPass)
                {
                    EnterPenerateMode();
                }
            }
        }
    }

    #endregion

    #region StateMachine

    private void EnterDance()
    {
        // Needs a dance type, no dance already running and ground contact. The rigidbody is made
        // kinematic so that Update's direct transform writes are not overridden by physics.
        if (danceType != BallDanceType.none && !isDancing && pinballPhysicLogic.IsOnGround)
        {
            isDancing = true;
            lastDanceTime = Time.time;

            if (danceType == BallDanceType.circle)
            {
                curDanceRadius = spinRadius;
                danceCenter = transform.position +
                              new Vector3(CustomMethods.RandomSignValue() * curDanceRadius, 0, 0);
            }
            else
            {
                curDanceRadius = eightRadius;
                danceCenter = transform.position;
            }

            pinballPhysicLogic.MyRigidBody.isKinematic = true;
        }
    }

    private void StopDance()
    {
        if (isDancing)
        {
            isDancing = false;
            // Physics is handed back only when the ball is on the ground; otherwise isKinematic is
            // left as it is.
            if (pinballPhysicLogic.MyRigidBody.isKinematic && pinballPhysicLogic.IsOnGround)
            {
                pinballPhysicLogic.MyRigidBody.isKinematic = false;
            }
        }
    }

    private void EnterPenerateMode()
    {
        if (!isPenerating)
        {
            isPenerating = true;
            this.penerateHitCounter = 0;
            lastPenerateTime = Time.time;
            playAudio(audio_enterPenetrate);

            // ExitPenerateMode undoes this by setting ballLayer again, and the trail material is
            // read, tinted and reassigned the same way there.
            pinballGameLogic.gameObject.layer = this.ingoreZombieBallLayer;
            if (trail != null)
            {
                var curMaterial = trail.material;
                curMaterial.SetColor("_TintColor", this.overrideTailColor);
                trail.material = curMaterial;
            }

            
            // Stored in the param that DecorateDamageToTarget uses, so the multiplier stays fixed
            // for the whole mode even if Level changes.
            elementDamageParam.elementMultiplier = ElementDamageMultiplier;

            EnterDance();
        }
    }

    private void ExitPenerateMode()
    {
        if (isPenerating)
        {
            isPenerating = false;
            this.penerateHitCounter = 0;

            pinballGameLogic.gameObject.layer = this.ballLayer;
            if (trail != null)
            {
                var curMaterial = trail.material;
                curMaterial.SetColor("_TintColor", this.initTrailColor);
                trail.material = curMaterial;
            }

            StopDance();
        }
    }

    public override void DecorateDamageToTarget(ref CalculatedDamageData damageData, GameObject target)
    {
        base.DecorateDamageToTarget(ref damageData, target);
        if (isPenerating)
        {
            // The extra damage is computed for the owner with an attack multiplier of 1 plus the
            // combo manager's current extra multiplier, and its three damage parts are added to
            // the incoming hit.
            var extraAttackMultiplier = BattleController.Instance.comboManager.ExtraAttackMultiplier.CurrentValue;
            var elementDmg = DamageCalculator.Calculate(
                this.owner,
                null,
                1f + extraAttackMultiplier,
                this.gameObject,
                elementDamageParam);
            damageData.damage += elementDmg.damage;
            damageData.elementDamage += elementDmg.elementDamage;
            damageData.physicalDamage += elementDmg.physicalDamage;
        }
    }

    private void ShootProjectile(Vector3 targetPosition)
    {
        // Nothing spawns below projectile_level or without a prefab; the chance is a percentage
        // compared against a roll from 0 to 99.
        if (level < projectile_level || projectile_prefab == null)
        {
            return;
        }

        if (Random.Range(0, 100) < (projectile_chance.finalValue(level)))
        {
            try
            {
                int amount = (int)this.projectile_amount.finalValue(level);
                // Projectiles are spread evenly on the ground plane and each is sent 30 units
                // outward; integer division makes 3 projectiles 120 degrees apart and 7
                // projectiles 51 degrees apart. Any exception in the loop is swallowed and stops
                // the remaining spawns.
                int degreeSep = 360 / amount;
                for (int i = 0; i < amount; i++)
                {
                    var ammo = BattleController.Instance.gameObjectPool.Spawn(this.projectile_prefab, this.transform.position);
                    
                    GenericAmmo ga = ammo.GetComponent<GenericAmmo>();
                    Vector3 dir = Quaternion.Euler(0f, degreeSep*i, 0f)* Vector3.forward;
                    dir.y = 0f;
                    dir.Normalize();

                    ga.SetOwner(owner);
                    ga.SetActive(true);
                    ga.MoveTo(transform.position + dir * 30f, 10, 10);
                }
            }
            catch
            {
            }
        }
    }
    #endregion

    #region Method

    private void OnTriggerEnter(Collider other)
    {
        // Only while penetrating: each enemy the ball enters is damaged, adds combo
        // (moreCombo_amount from moreCombo_level, otherwise 1), is staggered, and may trigger
        // projectiles.
        if (isPenerating)
        {
            if (other.gameObject.HasLayer(GlobalSettings.enemyLayer))
            {
                playAudio(audio_penetrate);
                playAudio(audio_penetrate2);
                
                pinballGameLogic.ApplyDamageToTarget(other.gameObject);

                pinballGameLogic.ConsumeDirectShoot(2);

                int comboAmount = 1;
                if (level >= moreCombo_level)
                {
                    comboAmount = this.moreCombo_amount;
                }

                BattleController.Instance.comboManager.AddCombo(comboAmount);

                ExecuteEvents.Execute<IFaintable>(other.gameObject, null,
                    (x, y) => x.EnterHitRecovery(1f, HitDegree.mid, HitAnimWay.normal));
                
                ShootProjectile(other.transform.position);
            }
        }
    }

    private void PinballGameLogic_OnBallRetrieved(PinballGameLogic _pinball)
    {
        // The retrieval event is static, so it is filtered to this ball before the dance is
        // stopped.
        if (_pinball == this.pinballGameLogic)
        {
            StopDance();
        }
    }
    #endregion
}
