using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Casts a hero's ultimate skill. The skill button starts the cast for the current hero:
/// CastSpellCouroutine charges on the ship, ExecuteSkill pays the energy and begins the skill, and
/// FinishCastSpell ends the cast. Subclasses give each hero its own charge and animation steps.
/// </summary>
public class HeroSpellCaster : AbstracterCharacterSpellCaster
{
    public static event Action<Hero, UltimateSkill> OnHeroCastSkillBegin;
    public static event Action<Hero, UltimateSkill> OnHeroCastSkillFinished;

    [Header("Cast")]
    public float chargeTime = 0.5f;
    public GameObject spellAuraFX;
    public GameObject spellFocusFx;
    /// <summary>
    /// While true the cast enters and leaves the battle cinematic itself.
    /// </summary>
    public bool controlCinematic = true;

    protected UltimateSkill skill;
    protected Animator anim;
    protected AudioSource m_Audio;
    protected AudioSource s_Audio;
    protected DamagableLogic damagable;
    protected FocusPropCinematic focusPropCinematic;
    protected bool isCameraFocused;
    protected bool isFinalAnimationFinished;
    protected bool isCastingSkill;

    public UltimateSkill CurrentSkill
    {
        get { return skill; }
    }

    protected Hero MyHero
    {
        get { return characterRef != null ? characterRef.GetClassInstance() as Hero : null; }
    }

    public Character GetClassInstance()
    {
        return characterRef != null ? characterRef.GetClassInstance() : null;
    }

    protected override void Awake()
    {
        base.Awake();
        characterRef = GetComponent<IAttributeContainerReference<Character>>();
        anim = GetComponentInChildren<Animator>();
        AudioSource[] sources = GetComponents<AudioSource>();
        m_Audio = sources.Length > 0 ? sources[0] : null;
        s_Audio = sources.Length > 1 ? sources[1] : m_Audio;
        damagable = GetComponent<DamagableLogic>();
        focusPropCinematic = GetComponent<FocusPropCinematic>();
    }

    protected virtual void Start()
    {
        if (GlobalGameController.currentScene == "BattleScene")
        {
            StartCoroutine(InitSkill());
        }
    }

    protected virtual void OnEnable()
    {
        BattleButtonSkill.OnSkillButtonClicked += BattleButtonSkill_OnSkillButtonClicked;
    }

    protected virtual void OnDisable()
    {
        BattleButtonSkill.OnSkillButtonClicked -= BattleButtonSkill_OnSkillButtonClicked;
    }

    /// <summary>
    /// Makes the hero's equipped ultimate once the hero has joined the player's sequence.
    /// </summary>
    IEnumerator InitSkill()
    {
        yield return new WaitUntil(() => MyHero != null && Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ContainsHero(MyHero));
        if (skill != null)
        {
            yield break;
        }
        HeroSkilData skillData = MyHero.GetUltimateSkill();
        if (!string.IsNullOrEmpty(skillData.id))
        {
            ForceSetSkill(skillData.id, skillData.level);
        }
    }

    public void SetSkill(UltimateSkill _skill)
    {
        skill = _skill;
        if (skill != null)
        {
            skill.SetOwner(MyHero);
            skill.delegateOnSkillQteFinished += OnQTEFinished;
        }
    }

    /// <summary>
    /// Replaces the hero's ultimate with the skill of that id at that level.
    /// </summary>
    public void ForceSetSkill(string skillId, int level)
    {
        SetSkill(Singleton<SkillPool>.Instance.GetSkillLogicInstance(skillId, transform, level) as UltimateSkill);
    }

    void BattleButtonSkill_OnSkillButtonClicked()
    {
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        if (skill == null || isCastingSpell || player.CurrentHero != MyHero || player.CurrentEnergy < skill.EnergyCost)
        {
            return;
        }
        StartCastSpell();
    }

    public override void StartCastSpell(int spellID = 0)
    {
        if (skill == null || isCastingSpell)
        {
            return;
        }
        isCastingSpell = true;
        isCastingSkill = true;
        isFinalAnimationFinished = false;
        lastCastSpellTIme = Time.time;
        if (OnHeroCastSkillBegin != null)
        {
            OnHeroCastSkillBegin(MyHero, skill);
        }
        StartCoroutine(CastSpellCouroutine());
    }

    /// <summary>
    /// Charges on the ship, plays the spell animation, runs the skill under a held slow motion and
    /// finishes once the skill's QTE is over.
    /// </summary>
    protected virtual IEnumerator CastSpellCouroutine()
    {
        yield return ChargeSpell();
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(skill.spellAnimId, 1f, true));
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e13f);
        ExecuteSkill();
        if (skill.hasQte)
        {
            yield return new WaitUntil(() => skill.InQTE);
            yield return new WaitUntil(() => !skill.InQTE);
        }
        else
        {
            yield return new WaitForSecondsRealtime(0.1f);
        }
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        yield return new WaitForSecondsRealtime(0.1f);
        FinishCastSpell();
    }

    /// <summary>
    /// The hero turns undamagable, waits to be active on the ship, takes the camera and the
    /// spotlight, shows the cast effects and charges for chargeTime.
    /// </summary>
    protected IEnumerator ChargeSpell()
    {
        if (damagable != null)
        {
            damagable.isDamagable = false;
        }
        yield return new WaitUntil(() => isActivated);
        if (skill.doCameraFocus && focusPropCinematic != null)
        {
            isCameraFocused = true;
            focusPropCinematic.FocusOnThisObject();
        }
        if (controlCinematic)
        {
            SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal);
        }
        SingleInstance<BattleController>.Instance.Ship.heroSpotLight.enabled = true;
        Vector3 spellFX_pos = SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position;
        if (spellAuraFX != null)
        {
            Instantiate(spellAuraFX, spellFX_pos, spellAuraFX.transform.rotation);
        }
        if (spellFocusFx != null)
        {
            Instantiate(spellFocusFx, spellFX_pos + Vector3.up * 0.5f, spellFocusFx.transform.rotation);
        }
        yield return new WaitForSeconds(chargeTime * Time.timeScale);
    }

    /// <summary>
    /// Pays the skill's energy and begins the skill at the hero.
    /// </summary>
    public override void ExecuteSkill()
    {
        if (skill == null)
        {
            return;
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.LoseEnergy(skill.EnergyCost);
        skill.CastSkillBegan(null, transform.position);
    }

    public override void FinishCastSpell()
    {
        if (!isCastingSkill)
        {
            return;
        }
        base.FinishCastSpell();
        isCastingSkill = false;
        if (damagable != null)
        {
            damagable.isDamagable = true;
        }
        BattleController battle = SingleInstance<BattleController>.Instance;
        if (battle != null)
        {
            battle.Ship.heroSpotLight.enabled = false;
            if (controlCinematic && battle.InCinematic)
            {
                battle.ExitCinematic();
            }
        }
        if (isCameraFocused)
        {
            isCameraFocused = false;
            focusPropCinematic.Defocus(true);
        }
        if (OnHeroCastSkillFinished != null)
        {
            OnHeroCastSkillFinished(MyHero, skill);
        }
    }

    /// <summary>
    /// Called when the skill's QTE ends.
    /// </summary>
    protected virtual void OnQTEFinished(UltimateSkill _skill)
    {
    }
}
