/*
 * Gives a fixed prop a plain integer health pool that Awake fills, OnApplyDamage reduces after
 * filtering by source, and destruction ends. When HP reaches zero, OnApplyDamage raises OnDeath on
 * every IDeath component of the object through ExecuteEvents. OnDeath then raises OnDisappear the
 * same way, and OnDisappear destroys the object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableStaticPropLogic : MonoBehaviour, IOnAppyDamage, IHealth, IDeath
{
    public int maxHP;
    public GameObject fx_death;
    public bool canBeDamagedByZombieBall;
    public bool canBeDamagedByTroy = true;
    private bool isDead;
    private int curHP;

    #region MonoBehaviour
    /// <summary>
    /// This is a plain virtual method rather than Unity's Awake message; Awake calls it so curHP
    /// is filled when the prop is created.
    /// </summary>
    protected virtual void OnAwake()
    {
        curHP = maxHP;
    }

    private void Awake()
    {
        OnAwake();
    }
    #endregion

    #region IHealth implement
    public void OnHealed(int amount, HealingLevel healingLevel = HealingLevel.Low)
    {
        curHP += amount;
        // Healing never raises HP above maxHP.
        curHP = Mathf.Min(curHP, maxHP);
    }

    public void Revive(float reviveHPMultiplier)
    {
        // The result is truncated toward zero, so maxHP 7 at 0.5 gives 3; isDead is not changed
        // here.
        curHP = (int)(maxHP * reviveHPMultiplier);
    }

    public bool IsDead
    {
        get
        {
            return isDead;
        }
        set
        {
            isDead = value;
        }
    }

    public int MaxHP
    {
        get
        {
            return maxHP;
        }
        set
        {
            maxHP = value;
        }
    }

    public int CurrentHP
    {
        get
        {
            return curHP;
        }
        set
        {
            curHP = value;
        }
    }
    #endregion

    #region IDeath implement
    public void OnDeath(int deadWay = 0, bool random = true)
    {
        // Marking the prop dead first makes later OnApplyDamage calls return at once.
        isDead = true;
        if (fx_death != null)
        {
            // The effect spawns at the prop's position with the prefab's own rotation.
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_death, this.transform.position, fx_death.transform.rotation, null);
        }

        // Every IDeath component on the object is told to disappear, which destroys it right after
        // death.
        ExecuteEvents.Execute(this.gameObject, null, delegate (IDeath x, BaseEventData y)
        {
            x.OnDisappear();
        });
    }

    public void OnDisappear()
    {
        Destroy(this.gameObject);
    }
    #endregion

    #region IOnApplyDamage implement
    public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        if (isDead)
        {
            return;
        }

        // Ball-layer sources are filtered: player-tagged balls deal damage only during fever, and
        // zombie-tagged balls only when canBeDamagedByZombieBall is set.
        if (damageData.source != null && CustomMethods.HasLayer(damageData.source, GlobalSettings.ballLayer))
        {
            if (damageData.source.CompareTag(GlobalSettings.tag_player) && SingleInstance<BattleController>.Instance.feverManager.InFever == false)
            {
                return;
            }

            if (damageData.source.CompareTag(GlobalSettings.tag_zombie))
            {
                if (canBeDamagedByZombieBall == false)
                {
                    return;
                }
            }
        }

        // With canBeDamagedByTroy off, any source that has a ZombieTroy component is ignored.
        if (!canBeDamagedByTroy)
        {
            if (damageData.source != null)
            {
                if (damageData.source.GetComponent<ZombieTroy>() != null)
                {
                    return;
                }
            }
        }
        curHP -= damageData.damage;

        // Raises death on every IDeath component of the object once HP reaches 0 or below.
        if (curHP <= 0)
        {
            ExecuteEvents.Execute(this.gameObject, null, delegate (IDeath x, BaseEventData y)
            {
                x.OnDeath(0, true);
            });
        }
    }
    #endregion
}
