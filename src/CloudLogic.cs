/*
 * One cloud variant: while active it counts its lifetime down, fades its projector in over the
 * first 15 seconds and shrinks away during the last deathTime seconds, then reports to the parent
 * CloudHandlerLogic and deactivates. A coroutine started in OnEnable damages the damageable
 * objects tracked by the trigger callbacks, and may apply additionalEffect to them, each with
 * chance applyChance per tick. Pinball hits carrying an element, and battle effects delivered
 * through IEffectable, reach OnReceiveElementalStimulus, which subclasses override to ask the
 * handler for another variant. Since other clouds can sit in objectsInCloud, one cloud's effect
 * can transform a neighbour.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class CloudLogic : MonoBehaviour, IEffectable
{
    #region variables
    private bool isActive;
    public float lifetime;
    [HideInInspector]
    public float startLifetime;
    [Range(0, 1)]
    public float applyChance;
    /// <summary>
    /// Ticks per second; the coroutine waits 1 / applyRate seconds between passes.
    /// </summary>
    public float applyRate;

    [Header("Effect and Damage")]
    protected BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;
    public CalculatedDamageData defaultDamageData;
    public LayerMask damagableLayer;

    /// <summary>
    /// 刺激时间
    /// </summary>
    private float stimulusTime;

    [HideInInspector]
    public float slowPercentage;

    private Projector myProjector;
    private float projectorFarClip;

    [Header("Mechanics")]
    public float stimulusReceiveDelay = 1;
    [HideInInspector]
    public float deathTime = 3; //在含伤害或解不解属性的换种毒结束前的倒计时！
    #endregion

    public List<GameObject> objectsInCloud = new List<GameObject>();
    private List<GameObject> deadObjects = new List<GameObject>(); //死的物体
    float createTime = 15;

    public void OnEnable()
    {
        applyRate = applyRate;
        // The lifetime at enable, unless already spent, is stored for resetLifetime and the fade-in;
        // subclasses that change lifetime after base.OnEnable change only the running value.
        if (lifetime > 0)
            startLifetime = lifetime;
        StartCoroutine(tick(1 / applyRate));
        // A Projector must exist among the children; its far clip is saved and zeroed so Update
        // can grow it back during the fade-in.
        myProjector = GetComponentInChildren<Projector>();
        projectorFarClip = myProjector.farClipPlane;
        myProjector.farClipPlane = 0;
        stimulusTime = Time.time;
    }

    // cloud出现stimulusReceiveDelay秒后才接受刺激
    private bool canReceiveStimulus
    {
        get
        {
            // Zero when no enable time was recorded, or when the cloud was enabled at time zero;
            // stimuli are then accepted at once.
            if (stimulusTime == 0)
                return true;

            return Time.time - stimulusTime >= stimulusReceiveDelay;
        }
    }

    public void OnDisable()
    {
        isActive = false;
    }

    public void resetLifetime()
    {
        lifetime = startLifetime;
    }

    public void Update()
    {
        if (lifetime > 0)
        {
            lifetime -= Time.deltaTime;
            // Fade-in: with startLifetime 20 and lifetime 14, six of fifteen seconds have passed
            // and the far clip is 0.4 of full.
            if (lifetime >= startLifetime - createTime)
            {
                myProjector.farClipPlane = projectorFarClip * (startLifetime - lifetime) / createTime;
            }
            // Fade-out: lifetime 1.5 with deathTime 3 gives half scale and half far clip; when
            // both phases overlap, this runs last and its far clip wins.
            if (lifetime <= deathTime)
            {
                this.transform.localScale = Vector3.one * lifetime / deathTime;
                myProjector.farClipPlane = projectorFarClip * lifetime / deathTime;
            }
        }
        else
        {
            base.GetComponentInParent<CloudHandlerLogic>().currentCloudLifetimeExpired(); 
            this.gameObject.SetActive(false); //只要执行完，这个cloud就被setactive(false)了，这个是要换另一个状态呀
        }
    }

    void OnTriggerEnter(Collider col)
    {
        // Pinballs are stimulus sources, not targets; their element reaches the variant only once
        // stimulusReceiveDelay has passed.
        if (col.GetComponent<PinballPhysicalLogic>()) //被球砸了
        {
            IElemental elemental = col.GetComponent<IElemental>();
            if (elemental != null)
            {
                if (canReceiveStimulus)
                    OnReceiveElementalStimulus(elemental.GetElement());
            }
        }
        else if (col.gameObject.HasLayer(damagableLayer))
        {
            // Duplicates are allowed, and OnTriggerExit removes one entry per exit.
            objectsInCloud.Add(col.gameObject);
        }
    }

    /// 每隔interval秒，对毒雾里的物体按applyChance的概率调用下毒和毒伤
    /// 已死亡的物体从列表中移除
    IEnumerator tick(float interval)
    {
        isActive = true;
        WaitForSeconds waitForInterval = new WaitForSeconds(interval);

        while (isActive)
        {
            objectsInCloud.RemoveAll(item => item == null);
            deadObjects.Clear();

            // Dead targets are gathered and removed after the loop, because removing from
            // objectsInCloud inside foreach would throw.
            foreach (GameObject target in objectsInCloud)
            {
                if (target != null && Random.Range(0.0f, 1.0f) < applyChance) //小于毒性应用的随机概率
                {
                    // Another cloud in range is affected only if it carries a different effect and
                    // is not already fading; its Add then turns that effect into a stimulus.
                    if (target.GetComponent<CloudLogic>() != null)
                    {
                        // if the additional effect is same, skip
                        if (target.GetComponent<CloudLogic>().additionalEffect == this.additionalEffect)
                            continue;

                        // if the lifetime is not bigger than death time, skip
                        if (target.GetComponent<CloudLogic>().lifetime < target.GetComponent<CloudLogic>().deathTime)
                            continue;

                        applyDamageAndEffects(target);
                    }
                    else
                    {
                        applyDamageAndEffects(target);//泡到烟雾里的受害者
                    }
                }
            }

            foreach (GameObject target in deadObjects)
            {
                objectsInCloud.Remove(target);
            }
            yield return waitForInterval;
        }

    }

    private void applyDamageAndEffects(GameObject target)
    {
        // modified for the so called slow effect
        if (target.gameObject.CanHandleEvents<IEffectable>() && additionalEffect != BattleEffectName.none)  //可接受(target) 由附加效果
        {
            var effect = Singleton<BattleEffectPool>.Instance.Get(
                additionalEffect, //从属性里面获取效果
                effectParam,      // 效果的BasicParam
                Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero //当前玩家的英雄
                );
            if (effect != null)
            {
                // The pooled effect gets this cloud's params; when slowPercentage is set, a
                // one-second chill is added as well, e.g. 20 gives an initDegree of 0.2, but only
                // when the main effect was returned.
                effect.param = effectParam;
                if (slowPercentage > 0)
                {
                    var slowEffect = Singleton<BattleEffectPool>.Instance.Get(
                        BattleEffectName.chill,
                        effectParam,
                        Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero
                        );
                    slowEffect.param.duration = 1;
                    slowEffect.param.initDegree = slowPercentage / 100;
                    target.gameObject.ExecuteEvents<IEffectable>(e => e.Add(slowEffect)); //下减速毒
                }
                target.gameObject.ExecuteEvents<IEffectable>(e => e.Add(effect)); //下附加效果
            }
        }

        target.ExecuteEvents<IOnAppyDamage>(x => x.OnApplyDamage(defaultDamageData)); //毒伤

        if (target.CanHandleEvents<IHealth>() && target.GetComponent<IHealth>().IsDead)
        {
            deadObjects.Add(target);
        }
    }

    private void OnTriggerExit(Collider col)
    {
        objectsInCloud.Remove(col.gameObject);
    }
    #region Virtual Method
    //For override
    public virtual void OnReceiveElementalStimulus(ElementType elementType)
    { }

    public virtual void OnReceiveBattleEffectStimulus(BattleEffectName effName)
    { }

    #endregion

    #region interactive with battle effect
    /// <summary>
    /// The remaining IEffectable members hold no effects: the list is null, lookups report nothing
    /// held, and removals do nothing.
    /// </summary>
    public List<BattleEffect> List
    {
        get { return null; }
    }

    public bool ImmuneToAllEffects
    {
        get;
        set;
    }

    public void AddImmunedEffectGenere(BattleEffectGenre genre)
    {
    }

    public void RemoveImmunedEffectGenere(BattleEffectGenre genre)
    {
    }

    public bool ContainsEffect(BattleEffectName name)
    {
        return false;
    }

    public bool ContainsEffectOfElementType(ElementType element)
    {
        return false;
    }

    public int GetIndexOfEffect(BattleEffectName name)
    {
        return 0;
    }

    public BattleEffect GetEffect(BattleEffectName name)
    {
        return null;
    }

    public void Remove(BattleEffect effect)
    {

    }

    public void KillAll()
    {

    }

    public void KillAll(System.Predicate<BattleEffect> match)
    {

    }

    public void Add(BattleEffect effect, bool ignoreExistingEffect = false)
    {
        // Battle effects are translated to elements: burn to Fire, chill and frozen to Water,
        // shock to Electricity, poisoned to Nature; oil and any other effect are ignored, as is
        // everything during the stimulus delay.
        if (!canReceiveStimulus)
            return;
        switch (effect.EffectName)
        {
            case BattleEffectName.burn:
                OnReceiveElementalStimulus(ElementType.Fire);
                break;
            case BattleEffectName.chill:
                OnReceiveElementalStimulus(ElementType.Water);
                break;
            case BattleEffectName.shock:
                OnReceiveElementalStimulus(ElementType.Electricity);
                break;
            case BattleEffectName.frozen:
                OnReceiveElementalStimulus(ElementType.Water);
                break;
            case BattleEffectName.oil:
                break;
            case BattleEffectName.poisoned:
                OnReceiveElementalStimulus(ElementType.Nature);  //触发所有毒雾
                break;
        }
    }
    #endregion
}
