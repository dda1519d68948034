/*
 * A heavy ball that waits startExplostionDelay seconds after being enabled, then pulses its tint
 * and scale at shrinking intervals for about explosionDelay seconds, and then explodes. The blast
 * damages enemies, unwalkable objects and at most one hero within explosionParam.radius, and
 * afterwards the ball deactivates. Awake precomputes two damage packets from the base damage, and
 * the one for the enemy layer is multiplied. Collisions speed up enemies the ball touches, push
 * the ball away when another ball strikes it from the front, and trigger bounce objects when the
 * ball is low. Leaving bounds or entering a bonus level simply deactivates it, and OnDisable
 * restores scale and tint if a countdown was in progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class PinballHeavyZGameLogic : PinballGameLogic
{
    [Header("Heavyz Pinball")]
    public int retrieveBallForce = 1000;
    public int startExplostionDelay = 10;
    public int explosionDelay = 3;
    public float explosionShineInterval = 0.4f;
    public float explosionShineIntervalDecayMultiplier = 0.9f;
    public float minAttackInterval = 0.5f;
    public float explosionSizeDiff = 0.1f;
    public ExplosionParameter explosionParam;
    public ExplosionPhysicsParameter explosionPhysicParam;
    private CalculatedDamageData explosionDamageData_normal;
    private CalculatedDamageData explosionDamageData_zombie;
    public float explosionDamageToZombieMultiplier = 2.5f;

    [Header("Prefabs")]
    public GameObject explodeFxPrefab;
    public EffectableObjectColorMod explosionTintColorMod;
    public BattleEffect.BasicParam battleEffectAccelerate_param;

    // private
    bool isInExplosionCountdown = false;
    Vector3 countdownBaseScale = Vector3.one;

    public override bool IsBallOutOfBound {
        get {
            // The ball is out of bounds when it is above 25 or below borderY, or when it is near
            // the floor and outside the X/Z borders. With localScale.y 2, the border test applies
            // only at y ≤ 1.1.
            if (transform.position.y > 25.0F || transform.position.y < borderY || (transform.position.y <= transform.localScale.y * 0.55f && (transform.position.z > BorderZMax || transform.position.z < BorderZMin || transform.position.x < -BorderX || transform.position.x > BorderX))) // out of screen bound
            {
                return true;
            }
            return false;
        }
    }

    protected override void Awake() {
        base.Awake();
        explosionDamageData_normal = CalculatedDamageData.One;
        explosionDamageData_normal.damage = (int)damageParam.baseDamage;
        explosionDamageData_normal.source = this.gameObject;

        explosionDamageData_zombie = CalculatedDamageData.One;
        // With baseDamage 40 and the default multiplier 2.5, enemies take 100 and other targets
        // take 40; both values are truncated to int.
        explosionDamageData_zombie.damage = (int)(damageParam.baseDamage * explosionDamageToZombieMultiplier) ;
        explosionDamageData_zombie.source = this.gameObject;
    }
    
    protected override void OnEnable() {
        // Hides the ball's sub-trigger child, and the search includes inactive children.
        GenericSubTrigger subTrigger = GetComponentInChildren<GenericSubTrigger>(true);
        if (subTrigger != null)  subTrigger.gameObject.SetActive(false);
        // Each enable starts a fresh countdown; Unity stops the coroutine when the object is
        // deactivated.
        StartCoroutine(ExplosionCountDown());
        
        // The handler is subscribed here and removed in OnDisable, so a pooled ball holds at most
        // one subscription.
        SurvivalModeStageController.OnEnterBonusLevel += SurvivalModeStageController_OnEnterBonusLevel;
    }

    protected override void OnDisable() {
        base.OnDisable();

        // The flag is set only after the start delay, so a ball disabled earlier never had its
        // scale or tint changed and needs no restore.
        if (isInExplosionCountdown) {
            GetComponent<IChangeColorMod>().RemoveColorChange(explosionTintColorMod.name);
            transform.localScale = countdownBaseScale;
        }
        isInExplosionCountdown = false;
        SurvivalModeStageController.OnEnterBonusLevel -= SurvivalModeStageController_OnEnterBonusLevel;
    }

    public override void OnBallOutOfBound(bool doDamage = true) {        
        OnDisappear();
    }

    public override void OnDisappear ()
    {
        gameObject.SetActive(false);
    }

    protected override void OnCollisionEnter(Collision other) {

        // Apply the accelerate effect to any unit it collides with
        if ( other.gameObject.HasLayer(GlobalSettings.enemyLayer) ) {
            // Every enemy hit gets a fresh accelerate effect from the pool, owned by m_Owner and
            // configured with the inspector parameters.
            BattleEffect effect_accelration = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, m_Owner);
            effect_accelration.param = battleEffectAccelerate_param;
            ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x,y) => {
                x.Add(effect_accelration);
            });
        }

        // ('Retrieving ball when hitting from in front of the flipper')    
        if ( other.gameObject.HasLayer( GlobalSettings.ballLayer ) ) {
            Vector3 queryNormal = other.contacts[0].normal;
            // Only contacts whose normal points toward −z push this ball. The force is scaled by
            // the other ball's speed over 30, clamped to 0.2–1. For example, a speed of 15 gives
            // the flattened normal × 1000 × 0.5 × that ball's mass.
            if ( queryNormal.z < 0 ) {
                                
                Rigidbody other_rigidbody = other.gameObject.GetComponent<Rigidbody>();                
                Vector3 pushDirection = other.contacts[0].normal;
                // Zeroing y keeps the push horizontal.
                pushDirection.y = 0;
                m_Rigidbody.AddForce( pushDirection * retrieveBallForce * Mathf.Clamp(other_rigidbody.velocity.magnitude / 30f, 0.2f, 1f) * other_rigidbody.mass);
            }        
        }

        // ('Trigger event: bouncing only when ball reach certain point')
        NormalBounceLogic normalBounceLogic = other.gameObject.GetComponent<NormalBounceLogic>();
        if ( normalBounceLogic != null ) {
            // Bounces register only while the ball's centre is at most 0.6 of its world height
            // scale above zero.
            if ( transform.position.y <= transform.lossyScale.y * 0.6f ) {
                ExecuteEvents.Execute<IBallHit>(other.gameObject, null, (x,y) => {
		            x.OnBallHit(m_Collider, other.contacts[0].point);
	            });

                // The layer index is turned into a single-bit mask for the effect lookup.
                GameObject fxPrefab = GetBounceFxOfLayer(1 << other.gameObject.layer);
                if ( fxPrefab != null ) {
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn( fxPrefab, transform.position, Quaternion.identity, null );
                }
            }
        }
    }
    /// <summary>
    /// The empty body means no contact-stay handling runs for this ball.
    /// </summary>
    protected override void OnCollisionStay(Collision col) {        
    }

    private IEnumerator ExplosionCountDown() {
        yield return new WaitForSeconds(startExplostionDelay);
        isInExplosionCountdown = true;


        bool showTint = false;
        // Each pulse subtracts the current interval from remainingTime. With the defaults 3, 0.4
        // and 0.9, the intervals run 0.4, 0.36, 0.324 and so on, giving 14 pulses that total just
        // over 3 seconds.
        float remainingTime = explosionDelay;

        IChangeColorMod changeColorMod = GetComponent<IChangeColorMod>();
        float shineInterval = explosionShineInterval;
        float initSize = transform.localScale.x;
        countdownBaseScale = transform.localScale;
        Vector3 targetSize = Vector3.one;

        BattleController battleController = SingleInstance<BattleController>.Instance;

        while (remainingTime > 0f) 
        {
            if (showTint) {
                changeColorMod.PushColorChange(explosionTintColorMod);
                // The first pulse has showTint false, so the ball first shrinks toward 0.9 of its
                // base size and then alternates with tinted growth toward 1.1.
                targetSize = Vector3.one * (initSize * (1f + explosionSizeDiff));
            } else  {
                changeColorMod.RemoveColorChange(explosionTintColorMod.name);
                targetSize = Vector3.one * (initSize * (1f - explosionSizeDiff));
            }

            remainingTime -= shineInterval;
            float shineIntervalTimer = shineInterval;

            // The timer and the scale lerp advance only while the battle is in the inStage state,
            // so any other state freezes the countdown. At 60 fps, the lerp closes about 42% of
            // the size gap each frame.
            yield return new WaitUntil(() => {
                if (shineIntervalTimer <= 0) return true;
                
                if (battleController != null && battleController.CurrentBattleState == BattleController.State.inStage)
                {
                    shineIntervalTimer -= Time.deltaTime;
                    transform.localScale = Vector3.Lerp(transform.localScale, targetSize, (25f * Time.deltaTime));

                }

                return false;
            });

            shineInterval *= explosionShineIntervalDecayMultiplier; 
            // The interval never drops below 0.05 seconds.
            shineInterval = Mathf.Max(0.05f, shineInterval);

            showTint = !showTint;
        }

        changeColorMod.ResetColorChange();

        // Only the first 20 colliders in range are considered.
        Collider[] colliders = new Collider[20];
        int colliderCount = Physics.OverlapSphereNonAlloc(transform.position, explosionParam.radius, colliders, GlobalSettings.enemyLayer | GlobalSettings.flipperLayer | GlobalSettings.unwalkableLayer );

        bool isHurtedHero = false;
        for (int i = 0; i < colliderCount; i++)
        {
            // Make sure only one hero is in damage radius
            if (!isHurtedHero && colliders[i].gameObject.HasLayer(GlobalSettings.flipperLayer) && !colliders[i].gameObject.CompareTag(GlobalSettings.tag_zombie))
            {
                // Any non-zombie flipper-layer collider stands for the player's hero, so damage
                // goes to the current hero object. The flag stops a second hit when several hero
                // colliders overlap.
                ApplyDamageToTarget(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject);
                isHurtedHero = true;
            }
            else if (!colliders[i].gameObject.HasLayer(GlobalSettings.flipperLayer) || colliders[i].gameObject.CompareTag(GlobalSettings.tag_zombie))
            {
                // Everything else in range is damaged directly: enemies, unwalkable objects and
                // zombie-tagged flipper objects.
                ApplyDamageToTarget(colliders[i].gameObject);
            }
        }

        Instantiate(explodeFxPrefab, transform.position, Quaternion.identity);
        SingleInstance<PinballUtility>.Instance.CameraShake(1f, 1f, 60);
        OnDisappear();
    }


    public override void ApplyDamageToTarget(GameObject _target) {

        if (_target == null) return;

        // Targets with no IOnAppyDamage handler get neither damage nor faint effects.
        if (!ExecuteEvents.CanHandleEvent<IOnAppyDamage>(_target)) return;
                   
        if (_target.HasLayer(GlobalSettings.enemyLayer)) {
            ExecuteEvents.Execute<IOnAppyDamage> (_target, null, (x,y) => {
                x.OnApplyDamage(explosionDamageData_zombie);
            });
        } else {
            ExecuteEvents.Execute<IOnAppyDamage> (_target, null, (x,y) => {
                x.OnApplyDamage(explosionDamageData_normal);
            });
        }

        
        if(explosionParam.disableTarget) {
            if(ExecuteEvents.CanHandleEvent<IFaintable>(_target)) {
                // Check if even explosion kills target or not
                IHealth targeth = _target.GetComponent<IHealth>();
                // Health is read after the damage is sent, so this check reflects whether the
                // blast was lethal. Killed targets are blown into the air and pushed by an
                // explosion force whose radius is the blast radius times the impact multiplier,
                // while survivors fall down for disableTime.
                if (targeth.IsDead) 
                {
                    // Enemy killed and flied
                    ExecuteEvents.Execute<IFaintable>(_target, null, (x, y) => {
                        x.BlowIntoAir(explosionParam.disableTime);
                    });
                    _target.GetComponent<Rigidbody>().AddExplosionForce(explosionPhysicParam.explosionForce, transform.position, explosionPhysicParam.explosionImpactRadiusMulitplier * explosionParam.radius, explosionPhysicParam.explosionUpModifier);
                }
                else 
                {
                    // Enemy fells down;
                    ExecuteEvents.Execute<IFaintable>(_target, null, (x,y) => {
                        x.FallDown(explosionParam.disableTime);
                    });
                }
            }
        }
    }

    private void SurvivalModeStageController_OnEnterBonusLevel(SurvivalModeStageController stageController)
    {
        // Entering a bonus level removes the ball at once, so any pending explosion is skipped.
        OnDisappear();
    }

}
