/*
 * Turns the pinball ball into a rolling collector. On hit, eligible zombies, props and neutral
 * objects are parented to empty attachment-point transforms, and occupancy is read from those
 * points' children. Each attachment raises the ball's density, lowers its z-axis force multiplier
 * and, from level 3, adds bonus hit damage, with the physics applied through attribute modifiers
 * while the ball is on the ground. FixedUpdate damages attached objects after each stretch of
 * ground travel and ticks damage over time at high levels. After maxAttachmentDuration without a
 * new attach, it drops everything and enters a pause during which nothing attaches. Landing,
 * retrieval and disappearance events, subscribed in OnEnable and removed in OnDisable, add or
 * strip the modifiers and release the load.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class BallModifier_Katamari : BallModifier
{
    [Header("BallModifier Katamari")]
    public int baseMaxAttachmentAmount = 4;
    public int maxAttachmentAmountIncrement = 1;
    /// <summary>
    /// Summed with the _v2 value and multiplied by the owner's max HP to give the largest MaxHP a
    /// zombie may have and still be attached.
    /// </summary>
    public SkillGrowableValue_Int maxAttachmentHealthMul;
    public SkillGrowableValue_Int maxAttachmentHealthMul_v2;
    public int maxAttachmentAmount_cap = 8;
    /// <summary>
    /// Zombies whose MaxHP is below this are refused at attach time.
    /// </summary>
    public int minAttachmentHealth = 10;
    /// <summary>
    /// Each point holds at most one attached object as its first child, and the class tracks
    /// occupancy by whether a point has any children.
    /// </summary>
    public Transform[] attachmentPoints;
    /// <summary>
    /// Seconds without a new attachment before everything is released and pause mode starts; the
    /// timer bar drains over this span.
    /// </summary>
    public float maxAttachmentDuration = 20f;
    public float pauseAbilityDuration = 20f;
    /// <summary>
    /// Horizontal ground travel, summed over FixedUpdate steps, that triggers one round of damage
    /// to attached zombies.
    /// </summary>
    public float damageZombieDistanceTreshold = 5f;
    /// <summary>
    /// Compared against a squared distance, so with 0.5 a point about 0.7 units from the hit
    /// position still counts.
    /// </summary>
    public float damageZombieDistanceToHitPosition = 0.5f;

    public float baseDamageMultiplier = 0.2f;
    public float baseDamageIncrement = 0.05f;
    public SkillGrowableValue_Float baseDamageIncrement_v2;
    public float attackPerAttachment = 5f;
    public float radiusMod = 1.75f;


    public float densityMod = 10;
    public float densityIncrementPerAttachment = 5f;
    public float gravityMultiplier = 1;
    public float gravityMultiplierIncrementPerAttachment = -0.1f;
    public float attachmentScale = .5f;

    public GameObject fx_rolling_prefab;

    [Header("Dot to Attachment")]
    public int dot_level = 10;
    public float dot_interval = 2f;

    public GameObject ui_timer_prefab;
    public Vector3 ui_timer_posOffset;
    UIBar ui_timer_instance;
    public Color ui_timer_activeColor = Color.green;
    public Color ui_timer_inactiveColor = Color.white;

    /// <summary>
    /// While true, HitTarget and landing ignore the ball, FixedUpdate only runs the pause
    /// countdown, and UpdatePhysicAttributes strips the modifiers instead of adding them.
    /// </summary>
    private bool pauseKatamariMode;

    public DamageCalculator.Param dot_param;
    private float dot_lastTickTime;

    [Header("Extra hit damage")]
    public float baseDamagePerAttachment = .06f;
    public float damagePerAttachmentIncrement = .04f;
    public SkillGrowableValue_Float damagePerAttachment_v2;

    /// <summary>
    /// Drives both the drain of the timer bar and the 0.2 second cooldown between attachments in
    /// HitTarget.
    /// </summary>
    private float lastAttachObjectTime;
    private float lastPauseAbilityTime;
    private AttributeModifier atkModifier;
    private AttributeModifier radiusModifier;
    private AttributeModifier densityModifier;
    /// <summary>
    /// One shared instance is added to every attached enemy's animation logic, so the same
    /// reference can be removed again on release.
    /// </summary>
    private AttributeModifier animSpeedModifier = new AttributeModifier(0, AttributeModifierAlgorithmType.Equal);

    /// <summary>
    /// Built once in SetOwner and reused for every rolling hit, so later changes to the owner's
    /// Attack are not reflected until SetOwner runs again.
    /// </summary>
    private CalculatedDamageData damageData;
    /// <summary>
    /// Horizontal distance travelled on the ground since the last rolling-damage round or landing.
    /// </summary>
    private float distanceCount;
    private Vector3 lastPosition;

    [Header("Audio")]
    public AudioClip audio_attachZombie;
    public AudioClip audio_detachZombie;
    public AudioClip audio_killZombie;
    public AudioClip audio_hurtZombie;

    /// <summary>
    /// Grows by the increment per level above 1 and is clamped to the cap; for example, level 3
    /// gives 4 + 2 * 1 = 6, and level 7 would give 10 but is capped at 8.
    /// </summary>
    public int maxAttachmentAmount => Mathf.Min(baseMaxAttachmentAmount + (level - 1) * maxAttachmentAmountIncrement, maxAttachmentAmount_cap);
    /// <summary>
    /// Counts occupied points by checking for children, so objects that were unparented after dying
    /// stop counting immediately.
    /// </summary>
    private int AttachedObjectAmount
    {
        get
        {
            var amount = 0;
            for (var i = attachmentPoints.Length - 1; i >= 0; i--)
            {
                var p = attachmentPoints[i];
                if (p.childCount > 0)
                {
                    amount++;
                }
            }
            return amount;
        }
    }
    /// <summary>
    /// At level 3 with the defaults this is 0.2 + 2 * 0.05 = 0.3, plus the v2 growth value.
    /// </summary>
    private float RollingDamageMultiplier => baseDamageMultiplier + (level - 1) * baseDamageIncrement + baseDamageIncrement_v2.finalValue(level);
    /// <summary>
    /// Zero below level 3; at level 3 it is 0.06 + 1 * 0.04 = 0.10, plus the v2 growth value.
    /// </summary>
    private float DamageMultiplierPerAttachment => level < 3 ? 0 : baseDamagePerAttachment + (level - 2) * damagePerAttachmentIncrement + damagePerAttachment_v2.finalValue(level);

    protected override void Awake()
    {
        base.Awake();

        // The modifiers are created once here so the same instances can be added and removed
        // repeatedly; density's value is later rewritten by UpdatePhysicAttributes.
        this.atkModifier = new AttributeModifier(attackPerAttachment, AttributeModifierAlgorithmType.Addition);
        this.radiusModifier = new AttributeModifier(radiusMod, AttributeModifierAlgorithmType.Equal);
        this.densityModifier = new AttributeModifier(densityMod, AttributeModifierAlgorithmType.Equal);

        // The timer bar is created under the world UI root only when both the prefab and that root
        // exist, so every later use checks it for null.
        if (ui_timer_prefab != null && SingleInstance<WorldUILogic>.Instance != null)
        {
            ui_timer_instance = GameObject.Instantiate(ui_timer_prefab, SingleInstance<WorldUILogic>.Instance.transform).GetComponent<UIBar>();
        }

    }
    protected override void OnEnable()
    {
        base.OnEnable();
        // The two static events fire for every ball, so the handlers compare the sender with this
        // ball's own logic.
        PinballPhysicalLogic.OnLandOnground += PinballPhysicalLogic_OnLandOnground;
        PinballGameLogic.OnBallRetrieved += PinballGameLogic_OnBallRetrieved;
        pinballGameLogic.delegateOnBallDisappeared += OnBallDisappeared;

        // Restarts the attach window so a re-enabled modifier does not immediately time out.
        lastAttachObjectTime = Time.time;
        if (ui_timer_instance != null)
        {
            ui_timer_instance.gameObject.SetActive(true);
            ui_timer_instance.realFill.color = ui_timer_activeColor;
        }
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
        PinballGameLogic.OnBallRetrieved -= PinballGameLogic_OnBallRetrieved;
        pinballGameLogic.delegateOnBallDisappeared -= OnBallDisappeared;

        // Undoes whatever UpdatePhysicAttributes or the landing handler added, including the
        // owner's attack-interval modifier.
        if (pinballPhysicLogic != null)
        {
            pinballPhysicLogic.RadiusAttribute.RemoveModifier(radiusModifier);
            pinballPhysicLogic.DensityAttribute.RemoveModifier(densityModifier);

            if (owner != null)
            {
                owner.GetAttribute(CharacterAttributeName.AttackInterval).RemoveModifier(atkModifier);
            }
        }

        if (ui_timer_instance != null)
        {
            ui_timer_instance.gameObject.SetActive(false);
        }
    }

    private void FixedUpdate()
    {
        // The timer bar is shown only while the ball is on the ground, follows the ball with an
        // offset scaled by the game root's x scale, and is hidden in the air.
        if (ui_timer_instance != null)
        {
            if (!pinballPhysicLogic.IsOnGround)
            {
                if (ui_timer_instance.gameObject.activeSelf)
                {
                    ui_timer_instance.gameObject.SetActive(false);
                }
            }
            else if (!ui_timer_instance.gameObject.activeSelf)
            {
                ui_timer_instance.gameObject.SetActive(true);
            }
            ui_timer_instance.transform.position = transform.position + ui_timer_posOffset * pinballGameLogic.transform.lossyScale.x;
        }

        // During pause the bar fills from 0 to 1 over pauseAbilityDuration. When it expires, a new
        // attach window starts and physics is reset for zero attachments. The early return skips
        // rolling damage, timeout and damage over time, and leaves lastPosition stale.
        if (pauseKatamariMode)
        {
            if (ui_timer_instance != null)
                ui_timer_instance.SetValue((Time.time - lastPauseAbilityTime) / pauseAbilityDuration);
            if (Time.time - lastPauseAbilityTime > pauseAbilityDuration)
            {
                pauseKatamariMode = false;
                lastAttachObjectTime = Time.time;
                UpdatePhysicAttributes(0);

                if (ui_timer_instance != null)
                {
                    ui_timer_instance.realFill.color = ui_timer_activeColor;
                }
            }

            return;
        }

        // Accumulates horizontal travel only while grounded. Once it passes the threshold, for
        // example 5.2 after steps totalling more than 5, the counter resets and attached zombies
        // near the ball's ground-level position take a hit.
        if (pinballPhysicLogic != null && pinballPhysicLogic.IsOnGround)
        {

            var dist = CustomMethods.GetHorizontalDistance(lastPosition, transform.position);
            distanceCount += dist;
            if (distanceCount > damageZombieDistanceTreshold)
            {
                distanceCount = 0;
                var hitPosition = transform.position;
                hitPosition.y = 0;
                DamageAttachedZombiesNearPosition(hitPosition);
            }
        }

        // The bar drains from 1 to 0 as the time since the last attachment approaches
        // maxAttachmentDuration.
        if (ui_timer_instance != null)
        {
            ui_timer_instance.SetValue(1 - (Time.time - lastAttachObjectTime) / maxAttachmentDuration);
        }

        // Timeout: everything is dropped, pause mode begins, and the bar switches to the inactive
        // colour until the pause ends.
        if (Time.time - lastAttachObjectTime > maxAttachmentDuration)
        {
            lastAttachObjectTime = Time.time;
            lastPauseAbilityTime = Time.time;
            pauseKatamariMode = true;
            ReleaseAllAttachedZombies();

            if (ui_timer_instance != null)
            {
                ui_timer_instance.realFill.color = ui_timer_inactiveColor;
            }
        }

        this.lastPosition = transform.position;

        // Damage over time needs the level threshold, the interval since the last tick, and the
        // battle to be in the in-stage state.
        if (level >= dot_level
            && Time.time - dot_lastTickTime > dot_interval
            && SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage)
        {
            DamageOverTime();
        }
    }

    /// <summary>
    /// Reverses the attach steps for every occupied point: re-enables the collider and HP bar,
    /// makes the body non-kinematic, unparents it, and places it at a random horizontal point
    /// within one unit of the ball. Its z is clamped to at most 7 units below the ShipStim's z.
    /// </summary>
    private void ReleaseAllAttachedZombies()
    {
        playAudio(audio_detachZombie);
        for (var i = attachmentPoints.Length - 1; i >= 0; i--)
        {
            var p = attachmentPoints[i];
            if (p.childCount > 0)
            {
                var child = p.GetChild(0);
                var go = child.gameObject;

                DamagableLogic damagable = go.GetComponent<DamagableLogic>();

                if (damagable != null)
                {
                    damagable.useObjectrPool = false;
                    damagable.showHPBar = true;
                }

                Collider collider = go.GetComponent<Collider>();
                if (collider != null)
                {
                    collider.enabled = true;
                }

                Rigidbody rb = go.GetComponent<Rigidbody>();

                if (rb != null)
                {
                    rb.isKinematic = false;
                }

                go.transform.SetParent(null);
                Vector3 pos = CustomMethods.RandomHorizontalPointInsideUnit(transform.position, 1, 0f);
                pos.z = Mathf.Min(pos.z, SingleInstance<BattleController>.Instance.ShipStim.transform.position.z - 7);
                go.transform.position = pos;
                transform.transform.localScale = Vector3.one;

                // Enemies also leave the faint state, get their effect handling and animation
                // speed back, and have their scale reinitialised, since attaching shrank them to
                // attachmentScale.
                if (CustomMethods.HasLayer(go, GlobalSettings.enemyLayer))
                {
                    ExecuteEvents.Execute<IFaintable>(go, null, (x, y) => x.ExitFaint());
                    go.GetComponent<EffectableObject>().enabled = true;
                    ExecuteEvents.Execute<CharacterAnimLogic>(go, null, (x, y) => x.RemoveAnimatorSpeedModifier(animSpeedModifier));

                    var zombie = go.GetComponent<ZombieLogic>();
                    if (zombie != null)
                    {
                        zombie.InitScale();
                    }
                }
            }
        }

        // With every point emptied, physics is recalculated for zero attachments.
        UpdatePhysicAttributes(0);
    }

    /// <summary>
    /// Applies the shared rolling damage to each attached object whose point is close to
    /// hitPosition. Objects that die are unparented so they free their point. The rolling effect
    /// spawns just above the ground only if something was hit, then physics is recalculated from
    /// the remaining attachments.
    /// </summary>
    private void DamageAttachedZombiesNearPosition(Vector3 hitPosition)
    {
        var amount = 0;
        for (var i = attachmentPoints.Length - 1; i >= 0; i--)
        {
            var p = attachmentPoints[i];
            if (p.childCount > 0)
            {
                float distance = Vector3.SqrMagnitude(p.position - hitPosition);
                if (distance > damageZombieDistanceToHitPosition)
                {
                    continue;
                }
                playAudio(audio_hurtZombie);
                var z = p.GetChild(0);
                ExecuteEvents.Execute<IOnAppyDamage>(z.gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));

                amount++;
                var health = z.gameObject.GetComponent<IHealth>();
                if (health != null && health.IsDead)
                {
                    playAudio(audio_killZombie);
                    z.SetParent(null);
                }
            }
        }

        if (amount > 0)
        {
            Vector3 upPos = hitPosition;
            upPos.y = 0.01f;
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_rolling_prefab, upPos);
        }

        UpdatePhysicAttributes(AttachedObjectAmount);

        // Collider radius depends on how many objects were hit in this call: 4 or fewer gives 0.5,
        // more gives 0.7.
        pinballPhysicLogic.GetComponent<SphereCollider>().radius = amount <= 4 ? 0.5f : 0.7f;
    }

    /// <summary>
    /// With 3 attachments and the defaults, density is 10 + 3 * 5 = 25 and gravity is 1 - 0.3 =
    /// 0.7. With 10 attachments gravity would reach 0 and is clamped to 0.1.
    /// </summary>
    private void UpdatePhysicAttributes(int attachmentAmount)
    {
        var targetDensityMult = densityMod + attachmentAmount * densityIncrementPerAttachment;
        var targetGravityMult = Mathf.Max(0.1f, gravityMultiplier + attachmentAmount * gravityMultiplierIncrementPerAttachment);
        densityModifier.SetValue(targetDensityMult);
        // Changes reach the ball only while it is on the ground; in the air only the density
        // modifier's stored value is updated.
        if (pinballPhysicLogic.IsOnGround)
        {
            if (pauseKatamariMode)
            {
                pinballPhysicLogic.DensityAttribute.RemoveModifier(densityModifier);
                pinballPhysicLogic.RadiusAttribute.RemoveModifier(radiusModifier);
            }
            else
            {
                pinballPhysicLogic.DensityAttribute.AddModifier(densityModifier);
                pinballPhysicLogic.RadiusAttribute.AddModifier(radiusModifier);
            }

            pinballPhysicLogic.zAxisFocreMultiplier = targetGravityMult;
            pinballPhysicLogic.ApplyBallPhysicalAttributes(true);
        }
    }

    /// <summary>
    /// Calculates damage for this tick from the owner and dot_param, then hits every attached
    /// object regardless of distance, unparenting any that die.
    /// </summary>
    private void DamageOverTime()
    {
        dot_lastTickTime = Time.time;
        var damageData = DamageCalculator.Calculate(owner, null, 1f, gameObject, dot_param);
        for (var i = attachmentPoints.Length - 1; i >= 0; i--)
        {
            var p = attachmentPoints[i];
            if (p.childCount > 0)
            {
                playAudio(audio_hurtZombie);
                var child = p.GetChild(0).gameObject;
                ExecuteEvents.Execute<IOnAppyDamage>(child, null, (x, y) => x.OnApplyDamage(damageData, true));
                var health = child.GetComponent<IHealth>();
                if (health != null && health.IsDead)
                {
                    playAudio(audio_killZombie);
                    p.GetChild(0).SetParent(null);
                }
            }
        }
    }

    /// <summary>
    /// Adds bonus damage in proportion to the attachment count; for example, a 0.1 multiplier with
    /// 3 attached gives 0.3, so a base damage of 100 adds 30.
    /// </summary>
    public override void DecorateDamageToTarget(ref CalculatedDamageData data, GameObject target)
    {
        base.DecorateDamageToTarget(ref data, target);
        if (DamageMultiplierPerAttachment > 0)
        {
            var fi = Mathf.Max(0, DamageMultiplierPerAttachment * AttachedObjectAmount);
            data.damage += (int)(data.baseDamage * fi);
        }
    }

    public override void SetOwner(Character _owner)
    {
        base.SetOwner(_owner);

        damageData.source = gameObject;
        // The rolling hit damage is the rolling multiplier times the owner's current Attack,
        // truncated to an int.
        damageData.damage = (int)(RollingDamageMultiplier * owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue);
    }

    private void OnBallDisappeared(PinballGameLogic pinballGameLogic)
    {
        ReleaseAllAttachedZombies();
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        // Base hit handling always runs, but attaching and contact damage are skipped while
        // paused.
        if (pauseKatamariMode || isPaused)
            return;

        // A direct shot also triggers a damage round on attached zombies near the struck target.
        if (pinballGameLogic.IsDirectShoot)
        {
            DamageAttachedZombiesNearPosition(target.transform.position);
        }

        // The 0.2 second gap since the last attachment prevents several attaches from one contact.
        if (CustomMethods.HasLayer(target, this.hitLayer.value)
            && Time.time - lastAttachObjectTime > .2f)
        {
            Rigidbody rb = target.GetComponentInChildren<Rigidbody>();
            if (rb == null)
            {
                return;
            }

            playAudio(audio_attachZombie);
            // Returns null when no point is free or the cap is reached, which aborts the attach.
            Transform attachmentPoint = GetClosetAttachmentPoint(target.transform.position);
            if (attachmentPoint == null)
            {
                return;
            }

            // Enemies must carry the zombie tag and have a MaxHP between minAttachmentHealth and
            // the owner-based cap. For example, an owner MaxHP of 1000 with multipliers summing to
            // 2 allows up to 2000.
            if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
            {
                if (!target.CompareTag(GlobalSettings.tag_zombie))
                {
                    return;
                }
                var health = target.GetComponent<IHealth>();
                var maxHp = owner.MyHealth.MaxHP * (maxAttachmentHealthMul.finalValue(level) + maxAttachmentHealthMul_v2.finalValue(level));
                if (health.MaxHP > maxHp || health.MaxHP < minAttachmentHealth)
                {
                    return;
                }

                // Attached enemies are held in a very long faint, have their effect handling
                // disabled and coroutines stopped, and get the shared animation speed modifier.
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(999999));
                target.GetComponent<EffectableObject>().enabled = false;
                target.GetComponent<CharacterAnimLogic>().StopAllCoroutines();
                ExecuteEvents.Execute<CharacterAnimLogic>(target, null, (x, y) => x.AddAnimatorSpeedModifier(animSpeedModifier));
            }
            else
            {
                // Non-enemies attach only if tagged as prop or neutral and able to receive damage
                // events, since rolling damage is sent through IOnAppyDamage.
                if (!target.CompareTag(GlobalSettings.tag_prop)
                    && !target.CompareTag(GlobalSettings.tag_neutral))
                {
                    return;
                }
                if (!ExecuteEvents.CanHandleEvent<IOnAppyDamage>(target))
                {
                    return;
                }
            }

            DamagableLogic damagable = target.GetComponent<DamagableLogic>();

            if (damagable != null)
            {
                damagable.useObjectrPool = false;
                damagable.showHPBar = false;
                damagable.HideHpBar();
                damagable.disappearTime = 0f;
            }

            // Disabling the collider and making the body kinematic lets the object ride on the
            // ball without physics pushing it off.
            Collider collider = target.GetComponent<Collider>();
            if(collider != null)
            {
                collider.enabled = false;
            }
            rb.isKinematic = true;

            target.transform.SetParent(attachmentPoint);
            target.transform.localPosition = Vector3.zero;
            target.transform.localRotation = Quaternion.identity;
            target.transform.localScale = Vector3.one * attachmentScale;

            // The count is taken after parenting, so it includes the object just attached.
            var attachmentAmount = 0;
            for (int i = 0; i < attachmentPoints.Length; i++)
            {
                var p = attachmentPoints[i];
                if (p.childCount > 0)
                {
                    attachmentAmount++;
                }
            }

            lastAttachObjectTime = Time.time;
            UpdatePhysicAttributes(attachmentAmount);
        }
    }

    /// <summary>
    /// Returns the nearest empty point by squared distance. As soon as the number of occupied
    /// points seen reaches maxAttachmentAmount it returns null; with a cap of 4, the fourth
    /// occupied point found ends the search.
    /// </summary>
    private Transform GetClosetAttachmentPoint(Vector3 pos)
    {
        Transform closetPoint = null;
        float distance = 999999;

        int amount = 0;
        for (int i = 0; i < attachmentPoints.Length; i++)
        {
            var p = attachmentPoints[i];
            if (p.childCount > 0)
            {
                amount++;
                if (amount >= maxAttachmentAmount)
                {
                    return null;
                }
                continue;
            }
            var d = Vector3.SqrMagnitude(p.position - pos);
            if (d < distance)
            {
                closetPoint = p;
                distance = d;
            }
        }
        return closetPoint;
    }

    /// <summary>
    /// On landing, the radius and density modifiers are added and applied, gravity is reset to its
    /// base value, and travel counting restarts so rolling damage is measured from the landing
    /// point.
    /// </summary>
    private void PinballPhysicalLogic_OnLandOnground(PinballPhysicalLogic pinball)
    {
        if (pauseKatamariMode || isPaused)
            return;

        if (pinball == pinballPhysicLogic)
        {
            pinball.RadiusAttribute.AddModifier(radiusModifier);
            pinball.DensityAttribute.AddModifier(densityModifier);

            pinballPhysicLogic.ApplyBallPhysicalAttributes(true);
            pinballPhysicLogic.zAxisFocreMultiplier = gravityMultiplier;
            distanceCount = 0f;
        }
    }

    /// <summary>
    /// On retrieval outside pause, the load is dropped and the size and density modifiers are
    /// removed before physics is reapplied.
    /// </summary>
    private void PinballGameLogic_OnBallRetrieved(PinballGameLogic pinballGame)
    {
        if (pauseKatamariMode)
            return;

        if (pinballGame == pinballGameLogic)
        {
            ReleaseAllAttachedZombies();
            pinballPhysicLogic.RadiusAttribute.RemoveModifier(radiusModifier);
            pinballPhysicLogic.DensityAttribute.RemoveModifier(densityModifier);
            pinballPhysicLogic.ApplyBallPhysicalAttributes(true);
        }
    }
}
