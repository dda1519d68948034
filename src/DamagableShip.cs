/*
 * Stands in as a damage target that forwards hits to the current player's hero instead of keeping
 * health of its own. OnApplyDamage lets the static beforeSufferDamage handlers adjust the damage
 * and records battle statistics. It then lets beforeApplyDamageToHero adjust the damage or swap
 * the target, sends the hit through ExecuteEvents to the hero's IOnAppyDamage components and
 * spawns hit effects at an anchor. Update refreshes the cached hero and mirrors its death state
 * each frame, and the health properties read through that cached hero.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableShip : MonoBehaviour, IHealth, IDeath, IOnAppyDamage, IDamagable, IUnitSpaceType, IAttributeContainerReference<Character>
{
    public GameObject fx_damaged;
    public Transform[] fx_damaged_anchors;
    public AudioClip[] sfx_OnReceiveDamage;
    protected AudioSource m_Audio;
    private bool isDead;
    private Hero m_Hero;
    /// <summary>
    /// These events are static, so their handlers apply to every ship.
    /// </summary>
    public static event BeforeSufferDamage beforeSufferDamage;
    public static event BeforeApplyDamageToHero beforeApplyDamageToHero;
    public delegate void BeforeSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData);
    public delegate void BeforeApplyDamageToHero(DamagableShip ship, ref CalculatedDamageData damageData, ref GameObject heroGo);

    private void OnEnable()
    {
        m_Audio = GetComponent<AudioSource>();
    }

    private void OnDisable()
    {
        // The event is static, so disabling any ship removes the beforeSufferDamage handlers for
        // all ships.
        beforeSufferDamage = null;
    }

    private void Update()
    {
        if (!GlobalGameController.initialized)
        {
            return;
        }

        // Refreshes the cached hero each frame, because MaxHP and CurrentHP read through m_Hero.
        m_Hero = (Hero)GetClassInstance();
        if (m_Hero == null || m_Hero.MyHealth == null)
        {
            // With no hero or no health component, the ship reports itself alive.
            isDead = false;
        }
        else
        {
            isDead = m_Hero.MyHealth.IsDead;
        }
    }

    public void SetClassInstance(Character data)
    {
    }

    public Character GetClassInstance()
    {
        return Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
    }

    public UnitSpaceType GetUnitSpaceType
    {
        get
        {
            return UnitSpaceType.ground | UnitSpaceType.air;
        }
    }

    public bool IsDamagable
    {
        get
        {
            return true;
        }
    }

    public bool IsDamagableToPlayer
    {
        get
        {
            return false;
        }
    }

    public bool IsDamagableToZombie
    {
        get
        {
            return true;
        }
    }

    #region IOnApplyDamage implement
    public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        // Handlers can change the damage by ref; a result of 0 or less stops the hit before any
        // sound, statistics or forwarding.
        if (beforeSufferDamage != null)
        {
            beforeSufferDamage(this, ref damageData);
        }

        if (damageData.damage <= 0)
        {
            return;
        }

        AudioManager.PlayAudio(m_Audio, sfx_OnReceiveDamage);
        // Every hit that gets through adds to the hit count, but only amounts below 100000 add to
        // the damage total, so a 150000 hit counts once and adds nothing.
        SingleInstance<BattleController>.Instance.totalDamageCountReceived++;
        if (damageData.damage < 100000)
        {
            SingleInstance<BattleController>.Instance.totalDamageReceived += damageData.damage;
        }
        var heroGo = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject;
        if (beforeApplyDamageToHero != null)
        {
            // Handlers can change the damage and also swap heroGo to send the hit to another
            // object.
            beforeApplyDamageToHero(this, ref damageData, ref heroGo);
        }

        ExecuteEvents.Execute(heroGo, null, delegate (IOnAppyDamage x, BaseEventData y)
        {
            // The lambda uses damageData after both hooks have changed it, and the forwarded call
            // uses the default showDamageFx.
            x.OnApplyDamage(damageData);
        });

        if (showDamageFx == true)
        {
            SpawnDamagedFx(damageData.source);
        }
    }
    #endregion

    private void SpawnDamagedFx(GameObject source)
    {
        Transform showUpAt = default(Transform);
        if (source == null)
        {
            // With no source, a random anchor is chosen.
            showUpAt = CustomMethods.GetRandomItemFromArray(fx_damaged_anchors);
        }
        else
        {
            // Picks the anchor closest to the source along x only; only anchors less than 999
            // units away on x can be chosen.
            float lowestDifference = 999f;
            for (int i = 0; i < fx_damaged_anchors.Length; i++)
            {
                float difference;
                difference = Mathf.Abs(source.transform.position.x - fx_damaged_anchors[i].position.x);
                if (difference < lowestDifference)
                {
                    lowestDifference = difference;
                    showUpAt = fx_damaged_anchors[i];
                }
            }
        }

        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_damaged, showUpAt.position, showUpAt.rotation, null);
    }

    protected float getHealth(Hero hero)
    {
        return hero.MyHealth.CurrentHP;
    }

    protected float getMaxHealth(Hero hero)
    {
        return hero.MyHealth.MaxHP;
    }

    #region IDeath implement
    public void OnDeath(int deadWay = 0, bool random = true)
    {
    }

    public void OnDisappear()
    {
    }
    #endregion

    #region IHealth implement
    public void OnHealed(int amount, HealingLevel healingLevel = HealingLevel.Low)
    {
    }

    public void Revive(float reviveHPMultiplier)
    {
    }

    public bool IsDead
    {
        get
        {
            return isDead;
        }

        set
        {
        }
    }

    public int MaxHP
    {
        get
        {
            // Reads through the hero cached by Update; the setters below ignore their values.
            return m_Hero.MyHealth.MaxHP;
        }
        set
        {
        }
    }

    public int CurrentHP
    {
        get
        {
            return m_Hero.MyHealth.CurrentHP;
        }
        set
        {
        }
    }

    #endregion
}
