/*
 * Strengthens ballista shots: when a ballista-fired pinball hits a zombie, the handler damages it
 * with a level-based multiplier. From level 5 it also damages and knocks down enemies around the
 * hit, and from level 10 it shortens the reload cooldown. It then launches the hit zombie with a
 * physics force that depends on its z distance from the ship. The handler is attached to a static
 * pinball event only while the component is enabled. It may set keepDefaultLogic to false when it
 * applies its own knockback.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_StrongBallista : PassiveSkill
{

    /// <summary>
    /// Kick force at level 1; forceIncrement is added once for each level above 1 in KickForce.
    /// </summary>
    public float baseForce = 25000000f;
    public float forceIncrement = 2000000f;
    public DamageCalculator.Param damageParam;
    /// <summary>
    /// Multiplied directly by the kick force and never normalized, so its length (about 1.08) also
    /// scales the push; it points up and toward negative z.
    /// </summary>
    public Vector3 forceDirection = new Vector3(0, 0.4f, -1);
    /// <summary>
    /// 额外伤害倍率
    /// </summary>
    private float damageMultiplier
    {
        get
        {
            // Maps level to the attack multiplier written into damageParam before each hit. Level
            // 2 reuses the 0.8 of KNOCK_FORCE_MID_MULTIPLIER, and levels outside 1–10 give 0.
            switch (level)
            {
                case 1:
                    return 0.5f;
                case 2:
                    return KNOCK_FORCE_MID_MULTIPLIER;
                case 3:
                    return 1.1f;
                case 4:
                    return 1.4f;
                case 5:
                    return 1.7f;
                case 6:
                    return 3.4f;
                case 7:
                    return 5.1f;
                case 8:
                    return 6.8f;
                case 9:
                    return 8.5f;
                case 10:
                    return 10.2f;
                default:
                    return 0f;
            }
        }
    }
    /// <summary>
    /// 击飞力度
    /// </summary>
    private float KickForce
    {
        // Linear in level, for example level 3: 25,000,000 + 2,000,000 × 2 = 29,000,000 before the
        // distance multiplier.
        get => (baseForce + forceIncrement * (level - 1));
    }

    /// <summary>
    /// 开启范围击飞
    /// </summary>
    private bool activeAreaKnockdown => level >= 5;
    /// <summary>
    /// 激活弹弓冷却缩减
    /// </summary>
    private bool activeBallistaCDReduction => level >= 10;
    /// <summary>
    /// 范围击飞范围大小
    /// </summary>
    private float areaKnockdownSize = 5;

    /// <summary>
    /// 每个被命中的敌人可以缩短1秒装填时间
    /// </summary>
    private float retrieveBallCDReduction = 1f;
    /// <summary>
    /// 最大缩短6秒装填冷却时间
    /// </summary>
    private float retrieveBallCdReductionMax = 6f;
    /// <summary>
    /// 击飞敌人持续时间
    /// </summary>
    private float knockdownTime = 2f;
    /// <summary>
    /// 根据击飞距离，缩小击飞力度
    /// </summary>
    /// <param name="targetPos"></param>
    /// <returns></returns>
    private float GetForceMultiplier(Vector3 targetPos)
    {
        // Only the z axis counts, so sideways offset does not reduce the force. For example, a
        // zombie 15 units ahead in z gets 0.8, and one beyond 22.5 gets 0, which skips the
        // knockback.
        float distance = Mathf.Abs(targetPos.z - BattleController.Instance.Ship.transform.position.z);
        if (distance <= KNOCK_DISTANCE_NEAR) return 1;
        if (distance <= KNOCK_DISTANCE_MID) return KNOCK_FORCE_MID_MULTIPLIER;
        if (distance <= KNOCK_DISTANCE_FAR) return KNOCK_FORCE_FAR_MULTIPLIER;
        return 0;
    }
    /// <summary>
    /// Reused overlap buffer, so the area effect handles at most 20 colliders per hit and any
    /// beyond that are ignored.
    /// </summary>
    Collider[] areaZombies = new Collider[20];
    public GameObject impactWavePrefab;
    public const float KNOCK_FORCE_FAR_MULTIPLIER = .5f;
    public const float KNOCK_FORCE_MID_MULTIPLIER = .8f;
    public const float KNOCK_DISTANCE_FAR = 22.5f;
    public const float KNOCK_DISTANCE_MID = 17.5f;
    public const float KNOCK_DISTANCE_NEAR = 10;

    private void OnEnable()
    {
        // Subscribing in OnEnable and removing in OnDisable keeps the static event from calling
        // this component while it is disabled.
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot;
    }

    private void OnDisable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot;
    }

    /// <summary>
    /// keepDefaultLogic is passed by ref so the pinball can tell whether this skill replaced its
    /// default handling.
    /// </summary>
    private void PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot(PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic)
    {
        //造成伤害
        Character zombieCharacter = null;
        IAttributeContainerReference<Character> char_iacr = zombie.GetComponent<IAttributeContainerReference<Character>>();
        //攻击角色数据
        if (char_iacr != null) zombieCharacter = char_iacr.GetClassInstance();
        // damageParam is a shared field, so this multiplier also applies to the area damage
        // calculated further down in the same call.
        damageParam.attackMultiplier = damageMultiplier;
        CalculatedDamageData attackResult = DamageCalculator.Calculate(owner, zombieCharacter, 1, this.gameObject, damageParam);
        // Delivers the result to every component on the zombie that implements IOnAppyDamage.
        ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) => x.OnApplyDamage(attackResult));
        //击飞范围内其他敌人
        if (activeAreaKnockdown)
        {
            // Gathers enemy-layer colliders within areaKnockdownSize (5) of the hit zombie; the
            // returned count bounds the loop so stale buffer entries are not read.
            int count = Physics.OverlapSphereNonAlloc(zombie.transform.position, areaKnockdownSize, areaZombies, GlobalSettings.enemyLayer);
            int fallenCount = 0;
            for (int i = 0; i < count; i++)
            {
                // The directly hit zombie was already damaged above, so it is skipped here but
                // still receives the FallDown below.
                if (areaZombies[i].gameObject != zombie)
                {
                    zombieCharacter = null;
                    char_iacr = areaZombies[i].GetComponent<IAttributeContainerReference<Character>>();
                    //攻击角色数据
                    if (char_iacr != null) zombieCharacter = char_iacr.GetClassInstance();
                    attackResult = DamageCalculator.Calculate(owner, zombieCharacter, 1, this.gameObject, damageParam);
                    ExecuteEvents.Execute<IOnAppyDamage>(areaZombies[i].gameObject, null, (x, y) => x.OnApplyDamage(attackResult));
                }
                // Execute returns true when a handler received FallDown, so fallenCount counts the
                // enemies that took the knockdown.
                if (ExecuteEvents.Execute<IFaintable>(areaZombies[i].gameObject, null, (x, y) => x.FallDown(knockdownTime)))
                    fallenCount++;
            }
            var go = BattleController.Instance.gameObjectPool.Spawn(impactWavePrefab, pinball.transform.position);
            // After the pooled wave effect plays, level 10 cuts the reload cooldown by one second
            // per fallen enemy, capped at six. For example, 4 fallen gives −4 s, and 9 fallen
            // gives −6 s.
            go.GetComponent<ParticleSystem>().Play();
            //缩短装填冷却时间
            if (activeBallistaCDReduction)
                BattleController.Instance.AddRetrieveBallCooldown(-Mathf.Min(retrieveBallCdReductionMax, retrieveBallCDReduction * fallenCount));
        }
        //击飞敌人
        float forceMultiplier = GetForceMultiplier(zombie.transform.position);
        // A multiplier of 0 means the zombie is beyond KNOCK_DISTANCE_FAR, so no launch happens
        // and keepDefaultLogic stays unchanged.
        if (forceMultiplier > 0)
        {
            var f = zombie.GetComponent<IFaintable>();
            if (f != null && f.CanAffectPhysicalEffect &&
                BattleController.Instance.enableCannonBonus)//受到弹弓效果影响、敌人未在天上
            {
                // This is set once the faintable and cannon-bonus checks pass, even if no
                // Rigidbody is found below.
                keepDefaultLogic = false;
                //施加给敌人击飞的力
                Rigidbody rb = zombie.GetComponentInChildren<Rigidbody>();
                if (rb != null) 
                {
                    // Past the first phase, the zombie's attack target is cleared before it is
                    // launched.
                    if(BattleController.Instance.CurrentStage.CurrentPhase > 1)
                    {
                        ExecuteEvents.Execute<IAttackable>(zombie, null, (x, y) => x.SetAttackTarget(null));
                    }
                    // The airborne state lasts knockdownTime + 1 = 3 seconds.
                    ExecuteEvents.Execute<IFaintable>(zombie, null, (x, y) => x.BlowIntoAir(duration: knockdownTime + 1));
                    // Example at level 3 and a z distance of 15: 29,000,000 × 0.8 = 23,200,000,
                    // applied along forceDirection.
                    var kickForce = KickForce * forceMultiplier;
                    rb.AddForce(forceDirection * kickForce);
                }
            }
        }
    }
}
