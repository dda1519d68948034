/*
 * Runs a tomb that rises from the ground when activated, then starts its spawner and loses a fixed
 * share of its maximum HP each interval until it dies. SetActive does one-time work on the switch
 * from inactive to active. It hands the object a cloned Tomb character if none exists, registers
 * with the current stage, and starts the rise or goes straight to OnAppeared. It also folds the
 * tier-scaled global zombie HP modifier into MaxHP. Death stops the spawner, and SetTier sets
 * candle count and colour.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/*
 * Tomb base logic: tomb can appear by its own, and cause respawn by taking damage or simply shrink by its own
 */
public class TombLogic : ZombiePropLogic, IDeath
{

    #region Fields
    [Header("Tomb")]
    //if appear from under ground
    public bool appearFromUnderground = true;
    public float time_appearFromUnderground = 3;
    public bool startSpawnAfterAppeared = true;

    //reduce hp by time
    public float hpReductionMultiplier = 0.01f;
    public float hpReductionInterval = 3f;
    public GameObject fx_appear;
    public AudioClip sfx_appear;

    [Header("Tomb Candle")]
    public GameObject[] candles;
    public Color[] candleColors_min;
    public Color[] candleColors_max;


    #region Private properties

    TombSpawnLogic spawner;
    float lastReduceHPTime;
    AttributeModifier ownHpMod;

    #endregion

    #endregion

    #region Overide methods

    protected override void OnEnable()
    {
        m_Audio = GetComponent<AudioSource>();

        #region Recheck if the player know this monster, tomb can actually disappear without the player having known

        // Keeps isKnownToPlayer in step if the player meets this zombie while the tomb is enabled;
        // OnDisable removes the callback.
        Player.OnPlayerMetNewZombieCallbackList.Add(Handle_Player_OnPlayerMetNewZombie);

        #endregion
    }
    protected override void OnDisable()
    {
        Player.OnPlayerMetNewZombieCallbackList.Remove(Handle_Player_OnPlayerMetNewZombie);
    }

    /// <summary>
    /// Handle when tomb receive notice that it's actually dead (as the dead method only receive calls from game, which may delay
    /// </summary>
    public void OnDeath(int _deadWay = 0, bool random = true)
    {
        if (spawner != null)
        {
            spawner.Stop();
        }
    }
    public void OnDisappear()
    {
    }
    protected override void Awake()
    {
        base.Awake();
        
        spawner = GetComponent<TombSpawnLogic>();
    }
    void Start()
    {
        if (appearFromUnderground)
        {
            Vector3 pos = transform.position;
            // Sinks the tomb out of sight so AppearFromUnderground can raise it to y = 0.
            pos.y = -5;
            transform.position = pos;
        }


    }
    void Update()
    {
        if (!isActivated) return;

        //reduce hp
        if (Time.time - lastReduceHPTime > hpReductionInterval)
        {
            lastReduceHPTime = Time.time;
            // Loses ceil(MaxHP × hpReductionMultiplier) per tick: MaxHP 250 with 0.01 loses 3
            // every 3 seconds and empties in about 84 ticks.
            characterHealth.CurrentHP -= Mathf.CeilToInt(characterHealth.MaxHP *hpReductionMultiplier);

            // The IsDead check keeps later ticks from raising OnDeath again once health reports
            // death.
            if (characterHealth.CurrentHP <= 0 && !characterHealth.IsDead)
            {
                ExecuteEvents.Execute<IDeath>
                  (gameObject, null,
                  delegate (IDeath x, BaseEventData y)
                  {
                      x.OnDeath();
                  });
            }
        }
    }
    #endregion
    #region Animate
    void AppearFromUnderground()
    {
        if (fx_appear != null)
        {
            Vector3 tombPos = transform.position;
            Vector3 fx_pos = fx_appear.transform.position;
            // The effect keeps its prefab height but sits at the tomb's x and z.
            tombPos.y = fx_pos.y;
            Instantiate(fx_appear, tombPos, fx_appear.transform.rotation);
        }

        SingleInstance<PinballUtility>.Instance.CameraShake(time_appearFromUnderground, 0.1f, 5);
        AudioManager.PlayAudio(m_Audio, sfx_appear);

        MoveToAnimation anim = GetComponent<MoveToAnimation>();
        if (anim != null)
        {
            Vector3 pos = transform.position;
            pos.y = 0;
            // OnAppeared runs when the rise completes, so spawning waits for the tomb to surface
            // and the HP decay timer restarts then.
            anim.MoveTo(pos, time_appearFromUnderground, EaseType.none, null,OnAppeared);
        }
    }
    void OnAppeared(GameObject tomb)
    {
        lastReduceHPTime = Time.time;
        if (startSpawnAfterAppeared)
        {
            spawner.StartSpawn();
        }
    }
    #endregion

    public override void SetActive(bool active)
    {
        // Holds the previous activation state. The work below runs only on a false-to-true change,
        // so repeated SetActive(true) calls do not re-add the tomb, replay the rise or stack the
        // HP modifier.
        bool needUpdate = isActivated;
        isActivated = active;
        
        if (zombieInstance == null)
        {
            // The clone is handed to every IAttributeContainerReference component on this object.
            Zombie clone = Singleton<ZombiePool>.Instance.GetZombie("Tomb").Clone();
            ExecuteEvents.Execute<IAttributeContainerReference<Character>>(gameObject, null,
              delegate (IAttributeContainerReference<Character> x, BaseEventData y)
              {
                  x.SetClassInstance(clone);
              });
        }

        if (!needUpdate)
        {
            if (active)
            {
                lastActiveTime = Time.time;
                SingleInstance<BattleController>.Instance.CurrentStage.AddZombie(gameObject);
                if (appearFromUnderground)
                {
                    AppearFromUnderground();
                }
                else OnAppeared(gameObject);
            }
        }
        try
        {
            if (isActivated && !needUpdate)
            {
                var globalBattleController = SingleInstance<BattleController>.Instance;
                AttributeModifier m = AttributeModifier.OwnCopy(ref ownHpMod, globalBattleController.GlobalZombieHpMod);
                float oriMod = zombieInstance.GetGlobalBuffMultiplierAtTier(Tier, CharacterAttributeName.Health) / 100f;
                // Example: a global value of 1.5 with a tier multiplier of 200 gives oriMod 2 and
                // m.value 2. A multiplier of 5 gives 0.05, raised to the 0.1 floor, so m.value
                // becomes 1.05.
                oriMod = Mathf.Max(0.1f, oriMod);
                // This writes into the tomb's own copy of GlobalZombieHpMod before adding it as a
                // modifier; the same copy is reused, so a reactivated tomb does not stack it.
                m.value = 1 + (m.value - 1) * oriMod;
                zombieInstance.GetAttribute(CharacterAttributeName.Health).AddModifier(m);

                // MaxHP is truncated from the modified Health attribute, so 512.9 becomes 512.
                characterHealth.MaxHP = (int)zombieInstance.GetAttribute(CharacterAttributeName.Health).CurrentValue;
            }
        }
        catch
        {
            // Any failure here leaves MaxHP without the global buff. It is only logged, and only
            // when gameplay logging allows it.
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogError("Failed to apply global buff to tombs.");
            }
        }

        #region This is extra reminder, player before encounter the tomb on level 1 option button would has known the zombie, this is just for assurance

        // This check runs on every SetActive call, deactivation included.
        isKnownToPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer.KnowZombie(zombieInstance.Name, Tier);
        if (!isKnownToPlayer)
        {
           Singleton<GlobalGameController>.Instance.CurrentPlayer.MeetNewZombie(zombieName, Tier, false);
        }

        #endregion
    }

    public override void SetTier(int _tier)
    {
        base.SetTier(_tier);

        bool isParticleAble = false;
        Color disableColor = Color.yellow;
        Color ableColor = Color.red;
        try
        {
            isParticleAble = true;
            // Colours are indexed by Tier - 1. A tier outside the arrays throws and is caught, and
            // the candles are still shown but keep their existing colours.
            disableColor = candleColors_min[Tier - 1];
            ableColor = candleColors_max[Tier - 1];
        }
        catch
        {
            isParticleAble = false;
        }

        // Candles are only touched when Tier fits the array: Tier 2 with 4 candles shows candles 0
        // and 1 and hides 2 and 3.
        if (Tier <= candles.Length)
        {
            for (int i = 0;i< candles.Length;i++)
            {
                if (candles[i] != null)
                {
                    candles[i].SetActive(i<Tier);
                    if (isParticleAble)
                    {
                        ParticleSystem p = candles[i].GetComponent<ParticleSystem>();
                        ParticleSystem.MainModule pMain = p.main;
                        ParticleSystem.MinMaxGradient color = p.main.startColor;
                        color.colorMax = disableColor;
                        color.colorMin = ableColor;
                        pMain.startColor = color;
                    }
                }
            }
        } 
    }

    void Handle_Player_OnPlayerMetNewZombie(Player player,string zombie,int tier)
    {
        // Only a match on both name and tier marks the tomb as known.
        if(zombie == zombieName && Tier == tier)
        {
            isKnownToPlayer = true;
        }
    }

}
