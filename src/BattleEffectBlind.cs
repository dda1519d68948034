/*
 * Blinds a target for a fixed time. Start drops prop-tagged targets at once; for others it
 * switches the walk animation and slows enemy-layer characters with a movement-speed modifier.
 * Blinding then puts eye particles on the body's eye anchors and cancels movement, attacks and
 * spell casting. Update counts blindTimer down from Duration and calls Die once it drops below
 * zero. Die hides the eyes, re-enables attacking, resets the walk animation and removes the speed
 * modifier. The eye prefab lives in a static field shared by all instances; ClearReference empties
 * it and the next constructor reloads it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 疫病（致盲）
/// </summary>
public class BattleEffectBlind : BattleEffect
{
    /// <summary>
    /// Counted down only while startedBlind is true, so Blinding must run before Update starts the
    /// countdown.
    /// </summary>
    private float blindTimer;
    private Character targetCharacter;
    /// <summary>
    /// Shared by every instance; loaded lazily by the first constructor that finds it null.
    /// </summary>
    private static GameObject blindEyePrefab;
    private static string blindEyePath = GlobalGameAssetManager.GetResourcePath("Particle_ZombieBlindEye", PrefabsGenre.Particles);

    /// <summary>
    /// Kept per instance across restarts: Blinding reactivates an existing eye instead of
    /// instantiating another, and Die only deactivates them.
    /// </summary>
    private GameObject leftEye;
    private GameObject rightEye;

    private bool startedBlind = false;

    private AttributeModifier attSpeed;

    private BattleInfo info;

    public BattleEffectBlind(Character _sender)
    {
        genes = BattleEffectGenre.speedMod | BattleEffectGenre.blind;
        attribute.name = BattleEffectName.blind;
        attribute.element = ElementType.None;
        sender = _sender;
        param.initDegree = 2f;
        param.duration = 10f;
        dieOnTargetDeath = false;
        // Built once; Start writes param.initDegree into it again, so a changed degree takes
        // effect on each start.
        attSpeed = new AttributeModifier(param.initDegree, AttributeModifierAlgorithmType.Equal);

        if (blindEyePrefab == null)
        {
            blindEyePrefab = Resources.Load<GameObject>(blindEyePath);
        }

        info = new BattleInfo(Singleton<TextDatabase>.Instance.uielementData.panic, Color.white, 55f);
    }

    public override void ClearReference()
    {
        blindEyePrefab = null;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        // A prop-tagged target ends the effect before any animation, slow or blinding is applied.
        if(_target.CompareTag(GlobalSettings.tag_prop) == true)// 如果在player端執行致盲，直接disregard
        {
            this.Die();
            return;
        }

        // The walk animation is switched through CharacterAnim here, while Die restores it through
        // ZombieAnimLogic.
        ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) => 
        {
            x.OnAnimWalk(WalkAnimWay.exorcised);
        });

        // Only enemy-layer targets exposing a Character instance get slowed; other targets are
        // still blinded but keep their speed.
        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) // 這是 Enemy，就存下來 Active 被致盲的乾淨敵人物件的 Reference
        {
            var iAttributeContainer = target.GetComponent<IAttributeContainerReference<Character>>();

            if (iAttributeContainer != null)
            {
                targetCharacter = iAttributeContainer.GetClassInstance();
            }

            if (targetCharacter != null)
            {
                attSpeed.SetValue(param.initDegree);
                targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(attSpeed);
            }
        }

        // Blinding sets startedBlind, and blindTimer is filled right after, so the countdown
        // starts from the full Duration.
        Blinding();
        blindTimer = Duration;

        // The info popup is optional: a NullReferenceException from a target without a usable
        // InfoQueue is swallowed so Start still completes.
        try
        {
            target.GetComponent<InfoQueue>().Enqueue(info);
        }
        catch (System.NullReferenceException)
        {

        }
    }

    private void Blinding()
    {
        // Eye particles need a GenericCharacterBody; the control-cancelling events below run even
        // when it is missing.
        GenericCharacterBody body = target.GetComponent<GenericCharacterBody>();

        if (body != null)
        {
            if (leftEye == null)
            {
                leftEye = GameObject.Instantiate(blindEyePrefab);
            }
            else
            {
                leftEye.SetActive(true);
            }

            // The parent is reassigned on every call, and the zeroed local position centres the
            // particle on the eye anchor.
            leftEye.transform.SetParent(body.leftEye);
            leftEye.transform.localPosition = Vector3.zero;

            if (rightEye == null)
            {
                rightEye = GameObject.Instantiate(blindEyePrefab);
            }
            else
            {
                rightEye.SetActive(true);
            }

            rightEye.transform.SetParent(body.rightEye);
            rightEye.transform.localPosition = Vector3.zero;
        }

        // Enemy: stop moving, stop attacking, and disable shooting action.
        ExecuteEvents.Execute<IMovable>(target, null, (x, y) =>
        {
            x.ClearDestination();
        });
        ExecuteEvents.Execute<IAttackable>(target, null, (x, y) =>
        {
            x.StopAttack();
        });
        // Attacking is stopped first and then disabled; Die sets IsAttackable back to true.
        ExecuteEvents.Execute<IAttackable>(target, null, (x, y) =>
        {
            x.IsAttackable = false;
        });
        ExecuteEvents.Execute<IAttackable>(target, null, (x, y) =>
        {
            x.SetAttackTarget(null);
        });
        ExecuteEvents.Execute<ISpellCaster>(target, null, (x, y) =>
        {
            x.FinishCastSpell();
        });

        startedBlind = true;
    }

    public override void Update()
    {
        if (isActive == false)
            return;

        base.Update();

        if (startedBlind)
        {
            // Example: with Duration 10, Die runs on the first frame after roughly ten seconds of
            // deltaTime, once the timer is strictly below zero.
            blindTimer -= Time.deltaTime;

            if (blindTimer < 0f)
            {
                // Cleared first so the countdown no longer runs.
                startedBlind = false;
                this.Die();
            }
        }
    }

    public override void Die()
    {
        // The guard makes repeated Die calls do nothing after the first.
        if (isActive == false)
            return;

        if (leftEye != null)
        {
            leftEye.SetActive(false);
        }

        if (rightEye != null)
        {
            rightEye.SetActive(false);
        }

        if (target != null)
        {
            ExecuteEvents.Execute<IAttackable>(target, null, (x, y) =>
            {
                x.IsAttackable = true;
            });
            ExecuteEvents.Execute<ZombieAnimLogic>(target, null, (x, y) =>
            {
                x.curWalkAnimWay = WalkAnimWay.normal;
            });
        }

        if(targetCharacter != null)
        {
            // Removes the same modifier instance that Start added, so the speed returns to its
            // unmodified value.
            targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).RemoveModifier(attSpeed);
        }

        base.Die();
    }
}
