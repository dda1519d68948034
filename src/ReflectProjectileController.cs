/*
 * Runs a shield that intercepts enemy ammo and either sends it upward or sends it back at its
 * owner. The main trigger lists incoming ammo up to maxBlockAmount, Update slides the shield
 * sideways toward the best listed target, and a sub-trigger calls OnSubTriggerEnter to perform the
 * block. Once maxBlockAmount blocks are spent, the main trigger turns off and the shield hides
 * until interval seconds pass or Recharge runs. Start re-parents the object to the battle ship and
 * aligns the shield anchor with the left flipper.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
public class ReflectProjectileController : MonoBehaviour, ISubTriggerOwner
{
    Collider trigger;
    /// <summary>
    /// Blocks spent in the current charge; it drops back to 0 when it reaches maxBlockAmount or on
    /// Recharge.
    /// </summary>
    int blockCount = 0;
    float lastGetHighestTargetTime = 0;
    [Header("Shield")]
    public GameObject shield;
    public Transform shieldAnchor;
    public ParticleSystem fx_shieldBlock;
    public ParticleSystem fx_recharge;
    bool isReadyForBlock;

    public int maxBlockAmount = 1;
    /// <summary>
    /// Starting at -99 lets the first time checks pass immediately.
    /// </summary>
    float lastBlockTime = -99;
    float lastChargeTime = -99;

    public float interval = 40;

    Vector3 shieldPosition;
    Vector3 shieldPositionOffset;
    Vector3 shieldHiddenPositionOffset;

    Animator shieldAnim;
    int hash_shieldAnim_FlyBool;
    int hash_shieldAnim_Block;

    List<GenericAmmo> cachedBlockTargetList = new List<GenericAmmo>();

    public float shield_moveSmooth = 35;
    public float shield_returnSmooth = 1;
    public int shield_maxMoveWidth = 2;
    public float shield_minMoveShieldThreshold = 0.3f;

    [Header("Lvl 3+ Reflect projectile to attacker")]
    public bool reflectToAttacker;
    public int reflectDamageMultiplier = 10;

    [Header("SFX")]
    AudioSource audioSource;
    public AudioClip sfx_block;


    void Awake()
    {
        trigger = this.GetComponent<Collider>();
        shieldPositionOffset = shield.transform.localPosition;
        // Hidden resting spot, 5 units to the right of the authored local position.
        shieldHiddenPositionOffset = shieldPositionOffset + Vector3.right * 5;
        audioSource = GetComponent<AudioSource>();
        shieldAnim = shield.GetComponentInChildren<Animator>(); //좌측
        hash_shieldAnim_Block = Animator.StringToHash("Shield_Block");
    }

    void Start()
    {
        // Requires the BattleController instance and its ship to exist when Start runs.
        this.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.transform);
        this.transform.localPosition = Vector3.zero;
        this.transform.localRotation = Quaternion.identity;
        shieldAnchor.transform.position = SingleInstance<BattleController>.Instance.Ship.leftFlipper.anchor.position;
    }

    bool HasCachedTarget
    {
        get { return cachedBlockTargetList.Count > 0; }
    }
    /// <summary>
    /// Walks the list backwards so that removing destroyed or inactive entries skips nothing.
    /// </summary>
    GenericAmmo GetHighestPriorityTarget()
    {
        GenericAmmo highestTarget = null;
        float smallestMagnitude = 999999;
        bool hasActiveTarget = false;
        for (var i = cachedBlockTargetList.Count - 1; i >= 0; i--)
        {
            var target = cachedBlockTargetList[i];
            if (target == null || target.gameObject.activeSelf == false)
            {
                cachedBlockTargetList.RemoveAt(i);
            }
            else
            {
                float curMagnitude = Vector3.SqrMagnitude(this.transform.position - target.transform.position);
                // Activated ammo always beats non-activated ammo, and within the same group the
                // nearest by squared distance wins. For example, a non-activated entry at 1 is
                // replaced by an activated one at 9.
                if (!hasActiveTarget && target.IsActivated)
                {
                    highestTarget = target;
                    smallestMagnitude = curMagnitude;
                    hasActiveTarget = true;
                }
                else if ((hasActiveTarget && target.IsActivated) || (!hasActiveTarget && !target.IsActivated))
                {
                    if (curMagnitude < smallestMagnitude)
                    {
                        smallestMagnitude = curMagnitude;
                        highestTarget = target;
                        hasActiveTarget = target.IsActivated;
                    }
                }
            }
        }
        return highestTarget;
    }

    void OnDisable()
    {
        cachedBlockTargetList.Clear();
    }

    void Update()
    {
        // Re-arms unless the trigger is off after a full block cycle and interval seconds have not
        // yet passed. With the default 40, a shield exhausted at time 100 re-arms after 140.
        if (!(!trigger.enabled && Time.time - lastBlockTime < interval))
        {
            ActivateShield();
        }

        // While some but not all blocks are spent, one block is returned each interval seconds,
        // measured from the last charge or block.
        if (isReadyForBlock && blockCount < maxBlockAmount && blockCount > 0)
        {
            if (Time.time - lastChargeTime > interval)
            {
                lastChargeTime = Time.time;
                blockCount--;
            }
        }

        var target = GetHighestPriorityTarget();
        if (target != null)
        {
            Vector3 target_pos = target.transform.position;
            // Retargets only when the ammo is more than the threshold away sideways, and clamps
            // world x to ±shield_maxMoveWidth, which is -2 to 2 by default.
            if (Mathf.Abs(target_pos.x - shield.transform.position.x) > shield_minMoveShieldThreshold)
                shieldPosition.Set(Mathf.Clamp(target.transform.position.x, -shield_maxMoveWidth, shield_maxMoveWidth), shield.transform.position.y, shield.transform.position.z);
            shield.transform.position = Vector3.Lerp(shield.transform.position, shieldPosition, shield_moveSmooth * Time.deltaTime);
        }
        else if (Time.time - lastBlockTime > 1) //잠시 동안 방어 대상이 없을 시 방패 숨기기
        {
            // Reached after a second with no target since the last block: an exhausted shield
            // drifts to its hidden offset and a ready one to its resting offset, in local space.
            if (!isReadyForBlock)
            {
                shieldPosition = shieldHiddenPositionOffset;
            }
            else
            {
                shieldPosition = shieldPositionOffset;
            }
            shield.transform.localPosition = Vector3.Lerp(shield.transform.localPosition, shieldPosition, shield_returnSmooth * Time.deltaTime);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        var ammo = other.GetComponent<GenericAmmo>();
        // Accepts only zombie-tagged ammo, and only while both the list and the block count are
        // below maxBlockAmount, so the default of 1 tracks a single projectile.
        if (cachedBlockTargetList.Count < maxBlockAmount && ammo != null && blockCount < maxBlockAmount && other.gameObject.CompareTag(GlobalSettings.tag_zombie))
        {
            cachedBlockTargetList.Add(ammo);
            StopAllCoroutines();
        }
    }

    void ActivateShield()
    {
        if (!isReadyForBlock)
        {
            isReadyForBlock = true;
            lastChargeTime = Time.time;
            if (!trigger.enabled)
                trigger.enabled = true;
        }
    }

    /// <summary>
    /// ActivateShield runs first, so the -99 written afterwards is what remains, and blockCount 0
    /// leaves partial recovery idle.
    /// </summary>
    public void Recharge()
    {
        ActivateShield();
        lastChargeTime = -99;
        blockCount = 0;
        fx_recharge.Play();
    }

    public void OnSubTriggerEnter(Collider other)
    {
        int index = -1;
        // Matches the object that touched the sub-trigger against listed ammo; anything not listed
        // through the main trigger is ignored.
        for (var i = cachedBlockTargetList.Count - 1; i >= 0; i--)
        {
            if (cachedBlockTargetList[i] == null)
            {
                continue;
            }
            GameObject obj = cachedBlockTargetList[i].gameObject;
            if (obj == other.gameObject)
            {
                index = i;
            }
        }

        if (index > -1)
        {
            GenericAmmo target = cachedBlockTargetList[index];

            shieldAnim.Play(hash_shieldAnim_Block, -1, 0);
            if (fx_shieldBlock != null)
                fx_shieldBlock.Play();
            if (audioSource != null)
                AudioManager.PlayAudio(audioSource, sfx_block, false);

            // Resetting both timestamps delays partial recovery and the one-second hide timer.
            lastChargeTime = Time.time;
            lastBlockTime = Time.time;

            // 보호막이 미사일 튕겨냄
            if (reflectToAttacker && target.GetOwner() != null)
            {
                // 시전자 타겟으로 튕겨냄
                try
                {
                    // Sends the ammo back at its owner's object with a boosted damage multiplier;
                    // if any of this throws, OnDeath(0, true) is called on it instead.
                    target.SetAttackTarget(target.GetOwner().MyGameObject);
                    target.MoveTo(target.AttackTarget.transform.position + Vector3.up * 0.5f, 25f, 10f);
                    target.DamageMultiplier = reflectDamageMultiplier;
                }
                catch
                {
                    target.OnDeath(0, true);
                }
            }
            else
            {
                target.SetAttackTarget(null);
                // With no target, the ammo is sent 15 units straight up.
                target.MoveTo(target.transform.position + Vector3.up * 15, 25f, 10f);
            }

            cachedBlockTargetList.RemoveAt(index);
            blockCount++;
            // Once exhausted, the main trigger stops collecting and pending ammo is dropped until
            // Update re-arms the shield or Recharge runs.
            if (blockCount >= maxBlockAmount)
            {
                blockCount = 0;
                trigger.enabled = false;
                isReadyForBlock = false;
                cachedBlockTargetList.Clear();
            }
        }
    }

    public void OnSubTriggerExit(Collider other)
    {
    }
}
