/*
 * Drives a hero character in battle by binding it to a Hero data object and moving it between the
 * ship's stand point and prepare point. While the hero is on the ship, it also refills the
 * player's energy, and it manages the hero's pinball, powerup, passive skills and buff effects.
 * SetClassInstance must run first: it applies zombie-card attribute modifiers and, in the battle
 * scene, spawns the ball. It also starts coroutines that wait until the player's hero sequence
 * contains this hero before attaching the ball modifier and passive skills. Battle, cannon and
 * fever events, subscribed in OnEnable and removed in OnDisable, trigger animations, ship entry
 * and cleanup. The onShip flag gates energy refill and re-entry to the ship.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.EventSystems;

public class HeroLogic : AbstractCharacterLogic, IAttributeContainerReference<Character>, IElemental, IDeath, IRevive
{
    protected Hero hero;
    protected PinballGameLogic pinball;
    protected MoveToAnimation moveAnimation;

    /// <summary>
    /// Duration of the curve move used both when entering and when exiting the ship.
    /// </summary>
    public float enterShipTime = 0.2f;

    /// <summary>
    /// Filled by InitPassiveSkills and AddPassiveSkill; its skills are switched off on death and at
    /// battle over, and back on at revive.
    /// </summary>
    protected List<SkillLogic> passiveSkills = new List<SkillLogic>();
    /// <summary>
    /// Radius, in buffFxGroup's local space, at which ArrangeBuffFx places each buff effect.
    /// </summary>
    protected float buffFxDistance = 0.75f;

    protected PowerUp m_Powerup;

    [Header("Buff Fx")]
    public Transform buffFxGroup;

    /// <summary>
    /// Update adds one energy whenever more than refillEnergyInterval seconds have passed since
    /// this time.
    /// </summary>
    protected float lastRefillEnergyTime;
    /// <summary>
    /// Seconds between energy refills; 99 holds only until SetClassInstance or the first refill
    /// recomputes it.
    /// </summary>
    protected float refillEnergyInterval = 99f;

    [Header("SFX")]
    public AudioClip switchInSound;
    public AudioClip switchOutSound;
    /// <summary>
    /// Turned on when the battle begins, so ship moves before then play no switch sounds.
    /// </summary>
    bool playSwitchingSounds = false;

    /// <summary>
    /// The thresholds are seconds since the ball last hit a zombie; the longer that wait, the
    /// larger the multiplier applied to the refill interval.
    /// </summary>
    private const float ENERGY_REFILL_THRESHOLD_SLOW = 30f;

    private const float ENERGY_REFILL_THRESHOLD_MID = 15f;

    private const float ENERGY_REFILL_THRESHOLD_NORMAL = 8f;

    private const float ENERGY_REFILL_MULTIPLIER_STOP = 3f;

    private const float ENERGY_REFILL_MULTIPLIER_SLOW = 2f;

    private const float ENERGY_REFILL_MULTIPLIER_MID = 1.5f;

    private const float ENERGY_REFILL_MULTIPLIER_NORMAL = 1f;

    /// <summary>
    /// Every 30 combo adds 0.1 to the refill rate, up to 5 steps (a bonus of 0.5).
    /// </summary>
    private const int ENERGY_REFILL_COMBO_TRESHOLD = 30;

    private const float ENERGY_REFILL_COMBO_MODIFIER = 0.1f;

    private const float ENERGY_REFILL_COMBO_MAX = 5f;

    public PowerupMetaData powerupData;

    /// <summary>
    /// Returns a placeholder name until SetClassInstance has bound a Hero.
    /// </summary>
    public override string CharacterName
    {
        get
        {
            if (hero == null)
                return "Hero Unknown";
            return hero.Name;
        }
    }

    public PowerUp MyPowerup
    {
        get { return m_Powerup; }
    }

    public Hero MyHero
    {
        get
        {
            return hero;
        }
    }

    void OnEnable()
    {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        BattleController.OnStageStart += GameController_OnLevelStart;
        BattleController.OnStageFinished += GameController_OnLevelFinished;
        BattleController.OnBattleOver += BattleController_OnBattleOver;
        BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;

        CannonLogic.OnCannonStartAiming += CannonLogic_OnCannonStartAiming;


        HeroFeverManager.OnEnterFever += HeroFeverManager_OnEnterFever;


        // The audio source used for switch sounds is fetched on each enable.
        m_Audio = GetComponent<AudioSource>();

    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        BattleController.OnStageStart -= GameController_OnLevelStart;
        BattleController.OnStageFinished -= GameController_OnLevelFinished;
        BattleController.OnBattleOver -= BattleController_OnBattleOver;

        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;

        CannonLogic.OnCannonStartAiming -= CannonLogic_OnCannonStartAiming;

        HeroFeverManager.OnEnterFever -= HeroFeverManager_OnEnterFever;

        // When a Hero is bound, its attribute modifiers are cleared as the object is disabled.
        if(hero!= null)
            hero.ClearAttributeModifier();
    }

    protected virtual void Awake()
    {
        moveAnimation = GetComponent<MoveToAnimation>();
        m_Effectable = GetComponent<EffectableObject>();
    }

    // Use this for initialization
    void Start()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY))
        {
            Debug.LogError("Failed to find currentplayer");
        }

    }

    void Update()
    {
        // Energy refills only while on the ship and only at timeScale 1 or more, so slow motion
        // pauses it.
        if (onShip)
        {
            //**** Refill Energy ****//
            if ((Time.timeScale >= 1) && (Time.time - lastRefillEnergyTime) > refillEnergyInterval)
            {
                // The timestamp moves forward before the checks below, so an early return still
                // waits one full interval before the next try.
                lastRefillEnergyTime = Time.time;

                float energyRefill = MyHero.Attribute_EnergyRefill.CurrentValue;
                // A refill attribute of zero or less adds no energy and leaves the interval
                // unchanged.
                if (energyRefill <= 0)
                    return;

                // Each tick adds exactly one energy; the refill speed comes only from the
                // interval.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(1);


                //===Calculate Energy Refill Speed By Combo===//
                float comboTimes = Mathf.FloorToInt(SingleInstance<BattleController>.Instance.comboManager.CurrentCombo / ENERGY_REFILL_COMBO_TRESHOLD);
                // comboTimes is the number of whole 30-combo steps, capped at 5.
                comboTimes = Mathf.Min(comboTimes, ENERGY_REFILL_COMBO_MAX);

                float comboEnergyRefill = ENERGY_REFILL_COMBO_MODIFIER * comboTimes;
                // The interval is the reciprocal of the combined rate and applies to the next
                // tick. For example, energyRefill 1 at combo 75 gives 2 steps, a bonus of 0.2 and
                // an interval of 1/1.2 ≈ 0.83 s. At combo 200 the steps cap at 5, giving 1/1.5 ≈
                // 0.67 s.
                refillEnergyInterval = 1f / (energyRefill + comboEnergyRefill);

                //===Calcualte Energy Refill Speed By Pinball===//
                if (pinball != null)
                {
                    float pinball_mutiplier = ENERGY_REFILL_MULTIPLIER_NORMAL;
                    // With no zombie hit for under 8 s the interval is unchanged; under 15 s it is
                    // ×1.5, under 30 s ×2, and otherwise ×3. For example, 20 s of idleness turns
                    // 0.83 s into 1.67 s.
                    float waitingTime = Time.time - pinball.LastHitZombieTime;
                    if (waitingTime < ENERGY_REFILL_THRESHOLD_NORMAL)//if player still attacking zombie
                    {
                        //do nothing. pinball_mutiplier = 1
                    }
                    else if (waitingTime < ENERGY_REFILL_THRESHOLD_MID)
                    {
                        pinball_mutiplier = ENERGY_REFILL_MULTIPLIER_MID;
                    }
                    else if (waitingTime < ENERGY_REFILL_THRESHOLD_SLOW)
                    {
                        pinball_mutiplier = ENERGY_REFILL_MULTIPLIER_SLOW;
                    }
                    else
                    {
                        pinball_mutiplier = ENERGY_REFILL_MULTIPLIER_STOP;
                    }

                    refillEnergyInterval *= pinball_mutiplier;
                }
            }
        }
    }

    public virtual PinballGameLogic MyBall
    {
        get
        {
            return pinball;
        }
        set
        {
            pinball = value;
        }
    }

    public bool onShip { set; get; }

    /// <summary>
    /// Completion callback of the enter-ship move, so onShip turns true only once the hero has
    /// arrived.
    /// </summary>
    void OnEnteredShip(GameObject go)
    {
        onShip = true;
    }

    public virtual void EnterShip()
    {
        // Resetting the refill timer makes the first refill come one interval after entering, not
        // at once from an old timestamp.
        lastRefillEnergyTime = Time.time;

        transform.rotation = Quaternion.Euler(Vector3.up*180);
        transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroStandPoint);
        moveAnimation.MoveToAlongCurve(SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position, 5f, Vector3.up, enterShipTime, EaseType.none, null, OnEnteredShip);
        // All IActive components on this object are switched on for play.
        ExecuteEvents.Execute<IActive>(gameObject, null, (x, y) => x.SetActive(true));

        if (playSwitchingSounds)
        {
            AudioManager.PlayAudio(m_Audio, switchInSound, false, 0, volume:0.1f);
        }
    }

    public virtual void ExitShip()
    {
        if (m_Effectable != null)
            m_Effectable.KillAll();

        // Cleared at once, unlike entry, so Update stops refilling and the next cannon aiming
        // event can call EnterShip again.
        onShip = false;
        transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint);
        moveAnimation.MoveToAlongCurve(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint.position, 5f, Vector3.up, enterShipTime);
        ExecuteEvents.Execute<IActive>(gameObject, null, (x, y) => x.SetActive(false));

        if (playSwitchingSounds)
        {
            AudioManager.PlayAudio(m_Audio, switchOutSound);
        }

        if (MyBall != null && MyBall != null)
        {
            // Attribute modifiers on the ball's physics component are cleared when the hero leaves
            // the ship.
            MyBall.GetComponent<PinballPhysicalLogic>().ClearAttributeModifier();
        }
    }

    public virtual void EnterPreparePoint()
    {
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimIdle());
        transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint);
        transform.localPosition = Vector3.zero;
        transform.rotation = Quaternion.Euler(Vector3.up * 180);
    }

    /// <summary>
    /// Used for a hero summoned mid-battle: it is shrunk to 0.8 scale, sent to the prepare point
    /// over one second and deactivated, and its ball is parked away from play.
    /// </summary>
    public virtual void EnterPreparePointAfterSummonedInBattle()
    {
        transform.localScale = Vector3.one * 0.8f;

        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimIdle());
        transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint);
        moveAnimation.MoveToAlongCurve(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint.position, 7f, Vector3.up, 1f);
        ExecuteEvents.Execute<IActive>(gameObject, null, (x, y) => x.SetActive(false));

        if (pinball != null)
        {
            // The ball is placed 10 units along negative world Z from the current stage's
            // position.
            pinball.transform.position = SingleInstance<BattleController>.Instance.CurrentStage.transform.position-Vector3.forward*10f;
        }
    }

    public override void EnterPhase(int phase)
    {

    }

    /// <summary>
    /// Waits 2.5 scaled seconds and then plays the hit animation.
    /// </summary>
    protected virtual IEnumerator GoToNextLevel()
    {
        yield return new WaitForSeconds(2.5f);
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimHit());
    }

    /// <summary>
    /// Fetches the powerup instance that matches the hero's powerup genre, enters it with this
    /// hero's ball and sets its tier. In SetClassInstance it runs after the ball is spawned, so
    /// OnEnter receives that ball.
    /// </summary>
    public void FindPowerupFromManager()
    {
        // none marks a hero with no powerup.
        if (powerupData.genre == PowerUp.Genre.none)
            return;

        m_Powerup = SingleInstance<BattleController>.Instance.powerupManager.GetPowerupInstance(powerupData.genre);
        if (m_Powerup != null)
        {
            m_Powerup.OnEnter(pinball);
            m_Powerup.SetTier(powerupData.tier);
        }
    }

    public virtual void SetClassInstance(Character data)
    {
        hero = (Hero)data;
        hero.MyGameObject = gameObject;

        // Multiplicative modifiers use 1 plus the player's total card multiplier, so a total of
        // 0.25 scales the stat by 1.25. The Addition modifiers below add their totals as flat
        // amounts, so Health, ElementAttack and Attack each get both kinds.
        hero.GetAttribute(CharacterAttributeName.Health).AddModifier(new AttributeModifier(1f + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroHealth), AttributeModifierAlgorithmType.LinearMultiplication));
        hero.GetAttribute(CharacterAttributeName.ElementAttack).AddModifier(new AttributeModifier(1f + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroElement), AttributeModifierAlgorithmType.LinearMultiplication));
        hero.GetAttribute(CharacterAttributeName.Attack).AddModifier(new AttributeModifier(1f + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroAttack), AttributeModifierAlgorithmType.LinearMultiplication));
        hero.GetAttribute(CharacterAttributeName.Health).AddModifier(new AttributeModifier(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroFlatHealth), AttributeModifierAlgorithmType.Addition));
        hero.GetAttribute(CharacterAttributeName.ElementAttack).AddModifier(new AttributeModifier(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroFlatElement), AttributeModifierAlgorithmType.Addition));
        hero.GetAttribute(CharacterAttributeName.Attack).AddModifier(new AttributeModifier(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroFlatAttack), AttributeModifierAlgorithmType.Addition));
        hero.GetAttribute(CharacterAttributeName.CritChance).AddModifier(new AttributeModifier(1f + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroCritChance), AttributeModifierAlgorithmType.LinearMultiplication));
        hero.GetAttribute(CharacterAttributeName.CritDamage).AddModifier(new AttributeModifier(1f + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroCritDamage), AttributeModifierAlgorithmType.LinearMultiplication));
        // Skill cooldown reduction gets only a flat addition.
        hero.GetAttribute(CharacterAttributeName.SkillCooldownReduction).AddModifier(new AttributeModifier(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroSkillCooldownReduction), AttributeModifierAlgorithmType.Addition));
        // The ball, passive skills, powerup, costume and refill interval are set up only in the
        // scene named BattleScene; the attribute and HP setup below runs in every scene.
        if(GlobalGameController.currentScene == "BattleScene")
        {
            // The spawned ball is chosen by the hero's BallName, owned by the hero and kept hidden
            // after spawning.
            pinball = Singleton<PinballPool>.Instance.Spawn(new SpawnPinballParam() { name = this.hero.BallName , owner = this.hero }).GetComponent<PinballGameLogic>();
            StartCoroutine(InitBallModifier(pinball));
            MyBall = pinball;
            pinball.gameObject.SetActive(false);

            StartCoroutine(InitPassiveSkills());

            //==========Instantiate Powerup==========//
            powerupData = hero.powerupData;
            FindPowerupFromManager();

            //==========Instantiate Costume==========//
            CostumeHandler costumeHandler = GetComponent<CostumeHandler>();
            if (costumeHandler != null)
            {
                StartCoroutine(costumeHandler.EquipCostume(hero.Costume));
            }

            // The starting interval is the reciprocal of the refill attribute, so a value of 2
            // gives 0.5 s; a value of 0 gives positive infinity, and the refill never fires.
            refillEnergyInterval = 1f / (MyHero.Attribute_EnergyRefill.CurrentValue);
        }

        //==========Apple BonusAttribute from Hero Stone==========//
        hero.AddBonusAttributeFromHeroStone();


        //==========Set Character New Hp==========//
        IHealth healthObject = GetComponent<IHealth>();
        // Max HP is read after all modifiers and hero-stone bonuses are applied, and current HP is
        // filled to match.
        healthObject.MaxHP = hero.GetAttribute(CharacterAttributeName.Health).CurrentIntValue;
        healthObject.CurrentHP = healthObject.MaxHP;
    }

    public Character GetClassInstance()
    {
        return hero;
    }

    /// <summary>
    /// In the battle scene it waits until the player's hero sequence contains this hero. It then
    /// gets the hero's ball-modifier skill instance for the ball's transform, sets its owner to the
    /// hero and assigns it as the ball's modifier.
    /// </summary>
    protected virtual IEnumerator InitBallModifier(PinballGameLogic _pinball)
    {
        if(GlobalGameController.currentScene == "BattleScene")
        {
            yield return new WaitUntil(() => Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ContainsHero(hero));
        }

        var ballModSkillId = hero.GetBallModifierSkill();
        // The explicit cast lets a null instance through, and the null check skips it; a non-null
        // object of another type throws InvalidCastException.
        BallModifier ballMod = (BallModifier)Singleton<SkillPool>.Instance.GetSkillLogicInstance(ballModSkillId.id, pinball.transform , ballModSkillId.level);
        if (ballMod != null)
        {
            ballMod.SetOwner(hero);
            _pinball.m_Modifier = ballMod;
        }
    }

    /// <summary>
    /// Waits 0.1 scaled seconds and then until the hero is in the player's hero sequence, and only
    /// then creates each passive skill.
    /// </summary>
    protected virtual IEnumerator InitPassiveSkills()
    {
        yield return new WaitForSeconds(0.1f);

        yield return new WaitUntil(() => Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ContainsHero(hero));

        // Each non-null instance is owned by the hero and appended; unlike AddPassiveSkill, this
        // loop does not check for duplicates.
        var passiveSkillIds = hero.GetPassiveSkills();
        for (int i = 0; i < passiveSkillIds.Length; i++)
        {
            var _passiveSkillLogic = Singleton<SkillPool>.Instance.GetSkillLogicInstance(passiveSkillIds[i].id, transform, passiveSkillIds[i].level);
            if (_passiveSkillLogic != null)
            {
                _passiveSkillLogic.SetOwner(hero);
                passiveSkills.Add(_passiveSkillLogic);
            }
        }
    }

    /// <summary>
    /// A lazy iterator over passiveSkills by index.
    /// </summary>
    public IEnumerable<SkillLogic> GetPassiveSKills()
    {
        if (passiveSkills == null)
        {
            // A null list yields a single null element, so callers must handle a null skill.
            yield return null;
            yield break;
        }

        for (int i = 0; i < passiveSkills.Count; i++)
        {
            yield return passiveSkills[i];
        }
    }

    /// <summary>
    /// Adds the skill only if the list does not already contain it, so repeated calls with the same
    /// skill leave one entry.
    /// </summary>
    public void AddPassiveSkill(SkillLogic skillLogic)
    {
        if (!passiveSkills.Contains(skillLogic))
            passiveSkills.Add(skillLogic);
    }

    //IElemental
    public virtual ElementType GetElement()
    {
        return hero.Element;
    }

    public virtual void SetElement(ElementType element)
    {
        hero.Element = element;
    }

    /// <summary>
    /// Applies event attribute bonuses when the battle begins, then resets max HP from the updated
    /// Health value.
    /// </summary>
    void BattleController_OnBattleBegan()
    {
        EventActivity.applyCharacterAttributeBonuses(hero);
        // The cast truncates, so a Health of 1234.9 gives a max HP of 1234; current HP is left as
        // it is.
        GetComponent<IHealth>().MaxHP = (int)hero.GetAttribute(CharacterAttributeName.Health).CurrentValue;
        playSwitchingSounds = true;
    }

    protected virtual void GameController_OnLevelStart(int curLevel)
    {
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimIdle());

    }

    /// <summary>
    /// Plays the hit animation on each stage entry after the first stage.
    /// </summary>
    void BattleController_OnEnterNextStage(int stageID)
    {
        if (stageID > SingleInstance<BattleController>.Instance.FirstStageId)
        {
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimHit());
        }
    }

    /// <summary>
    /// Only the player's current hero that is not already on the ship moves onto it when the cannon
    /// starts aiming.
    /// </summary>
    void CannonLogic_OnCannonStartAiming(CannonLogic cannon)
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero == this.hero && !onShip)
        {
            EnterShip();
        }
    }

    void GameController_OnLevelFinished(int obj)
    {
        if (m_Effectable != null)
        {
            m_Effectable.KillAll();
        }
    }

    void HeroSpellCaster_OnHeroCastSkillBegin(Hero _hero, UltimateSkill skill)
    {
        if (this.hero == _hero && !onShip)
        {
            EnterShip();
        }
    }

    /// <summary>
    /// Entering fever ends any dimish effect on this hero.
    /// </summary>
    void HeroFeverManager_OnEnterFever(bool enterFever)
    {
        if (enterFever && m_Effectable.ContainsEffect( BattleEffectName.dimish))
        {
            BattleEffect dimishEffect = m_Effectable.GetEffect(BattleEffectName.dimish);
            dimishEffect.Die();
        }
    }

    /// <summary>
    /// At battle over it switches off passive skills, destroys the ball and plays the celebrate
    /// animation on a win. It also exits the powerup and makes the ball disappear.
    /// </summary>
    void BattleController_OnBattleOver(int phase, bool result)
    {
        for(int i = 0; i < passiveSkills.Count; i++)
        {
            passiveSkills[i].gameObject.SetActive(false);
        }

        if(pinball != null)
        {
            Destroy(pinball.gameObject);
        }


        if(result)
        {
            GetComponent<HeroAnimLogic>().OnAnimCelebrate();
        }

        if (m_Powerup != null)
        {
            m_Powerup.OnExit(pinball);
        }


        if(MyBall != null)
        {
            MyBall.OnDisappear();
            ExecuteEvents.Execute<IActive>(MyBall.gameObject, null, (x, y) => x.SetActive(false));
        }

    }

    /// <summary>
    /// Switches off every passive skill that is still active.
    /// </summary>
    public void OnDeath(int deadWay = 0, bool random = true)
    {
        for (int i = 0; i < passiveSkills.Count; i++)
        {
            if (passiveSkills[i].gameObject.activeSelf)
            {
                passiveSkills[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnDisappear()
    {

    }

    /// <summary>
    /// Switches every inactive passive skill back on.
    /// </summary>
    public void Revive(float reviveHPMultiplier)
    {
        for (int i = 0; i < passiveSkills.Count; i++)
        {
            if (!passiveSkills[i].gameObject.activeSelf)
            {
                passiveSkills[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Takes over the effect object: with a buff group, it is parented there and the group is
    /// re-spaced; without one, it is destroyed.
    /// </summary>
    public void AddBuffFx(GameObject fx)
    {
        if (buffFxGroup != null)
        {
            fx.transform.SetParent(buffFxGroup);
            ArrangeBuffFx();
        }
        else
        {
            Destroy(fx);
        }
    }

    /// <summary>
    /// Matches by substring of the child's name, so one name can remove several effects.
    /// </summary>
    public void RemoveBuffFx(string fxName)
    {
        if (buffFxGroup != null)
        {
            for (int i = buffFxGroup.childCount - 1; i >= 0; i--)
            {
                if (buffFxGroup.GetChild(i).name.ContainsString(fxName))
                {
                    Destroy(buffFxGroup.GetChild(i).gameObject);
                }
            }

            ArrangeBuffFx();
        }
    }

    void ArrangeBuffFx()
    {
        if (buffFxGroup.childCount <= 0)
        {
            return;
        }

        // Children are spaced evenly around the Y axis starting from forward: with 4 children,
        // child i sits at 90·i degrees, 0.75 units from the group's centre.
        float angleInterval = 360f / buffFxGroup.childCount;
        for (int i = 0; i < buffFxGroup.childCount; i++)
        {
            Transform child = buffFxGroup.GetChild(i);
            child.localPosition = Quaternion.AngleAxis(angleInterval * i, Vector3.up) * (Vector3.forward * buffFxDistance);
        }
    }


}
