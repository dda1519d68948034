/*
 * Makes an ice wall that freezes enemies touching it until its delayed death, and kills zombie
 * ammo that hits it. Each enable gives the wall a random height and audio pitch and registers a
 * stage-finished callback that kills the wall. DelayedDeath sets the death time, and freezes are
 * timed to end at that moment. Disabling removes the frozen effects this wall applied, clears its
 * list and unregisters the callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class IceWall : MonoBehaviour, IHasOwner<Character>
{
    public LayerMask blockLayer;
    public float validCheckfreezeZombieTime = 0.1f;
    public float maxScaleMultiplier = 1.2f;
    public float minScaleMultiplier = 0.8f;

    protected bool canFreezeZombie;
    protected float lastCheckFreezeZombieTime;
    protected float delay;
    protected float startTime;

    /// <summary>
    /// These are the objects this wall froze, kept so their freeze can end together with the wall.
    /// It is created in Awake, which runs before OnEnable and OnDisable read it.
    /// </summary>
    protected List<EffectableObject> frozenObjectList;
    protected Character owner;

    protected virtual void OnEnable()
    {
        canFreezeZombie = true;
        lastCheckFreezeZombieTime = Time.time;
        var randomY = Vector3.one;
        // Only the y scale is randomized, within [0.8, 1.2], so walls vary in height. The x and z
        // scale reset to 1.
        randomY.y = Random.Range(minScaleMultiplier, maxScaleMultiplier);
        transform.localScale = randomY;

        if (GetComponent<AudioSource>() != null)
        {
            GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.1f);
        }

        BattleController.OnStageFinishedCallbackList.Add(BattleController_OnStageFinished);
    }
    protected virtual void OnDisable()
    {
        canFreezeZombie = false;
        // Only the frozen effect still on each object is ended. Entries that were destroyed are
        // skipped.
        for (int i = 0; i < frozenObjectList.Count; i++)
        {
            EffectableObject eo = frozenObjectList[i];
            if (eo != null)
            {
                BattleEffect be_frozen = eo.GetEffect(BattleEffectName.frozen);
                if (be_frozen != null)
                {
                    be_frozen.Die();
                }
            }
        }
        frozenObjectList.Clear();
        StopAllCoroutines();
        BattleController.OnStageFinishedCallbackList.Remove(BattleController_OnStageFinished);
    }

    void BattleController_OnStageFinished(int obj)
    {
        // When the stage ends, the wall sends itself a death event.
        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => { x.OnDeath(0, true); });
    }

    protected virtual void Awake()
    {
        frozenObjectList = new List<EffectableObject>();
    }

    protected virtual void FreezeTarget(GameObject other)
    {
        if (canFreezeZombie)
        {
            if ((1 << other.gameObject.layer).HasLayer(GlobalSettings.enemyLayer))
            {
                EffectableObject eo = other.gameObject.GetComponent<EffectableObject>();
                if (eo != null)
                {
                    // An object is frozen only once per wall life, because the list is cleared
                    // only on disable.
                    if (!frozenObjectList.Contains(eo))
                    {
                        frozenObjectList.Add(eo);
                        var be = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, owner);
                        if (be != null)
                        {
                            // The freeze lasts for the rest of the wall's lifetime: with a delay
                            // of 3.05 set 1 second ago, it lasts 2.05 s. This depends on
                            // DelayedDeath having set delay and startTime.
                            be.param = new BattleEffect.BasicParam(delay - (Time.time - startTime), 1f, false);
                        }
                        eo.Add(be, false);
                    }
                }
            }
        }

        // Blocking objects that handle ammo events and carry the zombie tag are destroyed by a
        // death event.
        if (other.gameObject.HasLayer(blockLayer.value) && ExecuteEvents.CanHandleEvent<IAmmo>(other.gameObject) && other.CompareTag(GlobalSettings.tag_zombie))
        {
            ExecuteEvents.Execute<IDeath>(other, null, (x, y) => { x.OnDeath(0, true); });
        }
    }

    protected virtual void OnCollisionEnter(Collision other)
    {
        FreezeTarget(other.gameObject);
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        FreezeTarget(other.gameObject);
    }

    public virtual void DelayedDeath(float _delay)
    {
        startTime = Time.time;
        // Up to 0.1 s of random delay is added so that walls created together do not all break at
        // once.
        delay = _delay + Random.Range(0f, 0.1f);

        // A coroutine cannot start on an inactive object, so no timed death is scheduled while the
        // wall is inactive.
        if (gameObject.activeSelf)
        {
            StartCoroutine(DelayedDeathCouroutine(delay));
        }
    }
    IEnumerator DelayedDeathCouroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => { x.OnDeath(0, true); });
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }
}
