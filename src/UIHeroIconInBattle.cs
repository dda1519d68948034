/*
 * In-battle hero icon that tracks its hero's health, skill readiness and switch cooldown every
 * frame, and lets the player switch to that hero. SetOwner fetches the hero's health and
 * spell-caster components, and Update drives the HP number, fill and bar and the ready-skill icon
 * from them. Death and revive events grey out or restore the icon and toggle its button, while
 * heal events flash the HP bar. Clicks and numbered swap input both go through
 * HandleHeroButtonOnClick, which raises two static events before asking the player's hero sequence
 * to switch.
 */
#pragma warning disable CS0649
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Handles a single hero's UI icon. Every hero has an icon in battle.
/// </summary>
public class UIHeroIconInBattle : UIHeroIcon

{

    public UISpriteShine hpbarShine;
    public UISpritePop hpBarPop;
    public static Action OnHeroIconClicked;
    public static Action<Hero> OnHeroChosen;

    #region For In-Battle Usage
    [Header("Switch Cooldown Status")]
    public Image cooldownTimer;

    public Image bottom_background;
    
    public UIDynamicNumber hpNum;
    public RectTransform hpGroup;
    public RectTransform hpText;
    public Image hpFill;
    public UIBar hpBar;
    public Image skillCooldownIcon;
    private UISpriteShine skillCooldownIconShine;

    public bool isCurrentHeroActive = false;

    #endregion

    protected int heroSequenceIndex;

	private IHealth ownerHealth;
	private HeroSpellCaster ownerSpellCaster;
    
	private RectTransform rectTransform;
	
	private UIToggleImageGreyScale skillIconGreyScale;

    private float lastShineTime = 0;

    private UltimateSkill ownerSkill
    {
        get
        {
            if (ownerSpellCaster == null)
                return null;

            return ownerSpellCaster.CurrentSkill;
        }
    }

    #region Initialization
    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        skillCooldownIconShine = skillCooldownIcon.GetComponent<UISpriteShine>();
        if (cooldownTimer != null)
            cooldownTimer.fillAmount = 0f;
    }

	private void Start()
	{
        // Start fills the bar at 1 instantly; Update then feeds it an HP ratio between 0 and 1.
        hpBar.SetValue(1);
        hpBar.UpdateInstantly();
	}

	private void Update()
	{
        if (owner != null)
		{
			if (cooldownTimer != null)
				cooldownTimer.fillAmount = SingleInstance<BattleController>.Instance.SwitchHeroCooldownProcess;
		}

        if (skillCooldownIcon != null)
        {
            if (ownerSkill != null)
            {
                // The skill icon shows only when the cooldown has elapsed, the player has enough
                // energy and the hero is alive. ownerHealth is read here without a null check, so
                // this relies on SetOwner having found a health component.
                if (Time.time - ownerSkill.LastUseSkillTime >= ownerSkill.Cooldown && Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy >= ownerSkill.EnergyCost && !ownerHealth.IsDead)
                {
                    if (!skillCooldownIcon.enabled)
                        skillCooldownIcon.enabled = true;

                    // While the skill is ready, the shine replays at most once every 0.5 s.
                    if (Time.time - lastShineTime > 0.5f)
                    {
                        lastShineTime = Time.time;
                        
                        if (skillCooldownIconShine != null)
                            skillCooldownIconShine.Shine();
                    }
                }
                else
                {
                    if (skillCooldownIcon.enabled)
                        skillCooldownIcon.enabled = false;
                }
            }
        }

        if (ownerHealth != null && hpNum != null)
        {
            hpNum.TargetValue = ownerHealth.CurrentHP;
        }

        if (hpGroup != null && hpText != null)
        {
            // The HP group box is resized every frame to the text's size, so it fits the changing
            // number.
            hpGroup.sizeDelta = hpText.sizeDelta;
        }

		// The HP ratio is only computed once SetOwner has found a health component with a MaxHP
		// above 0.
		if (ownerHealth == null || ownerHealth.MaxHP <= 0)
			return;

		// For example, 75 of 300 HP gives 0.25 for both the fill image and the bar.
		float hpRatio = (float)ownerHealth.CurrentHP / (float)ownerHealth.MaxHP;
		
        if (hpFill != null)
            hpFill.fillAmount = hpRatio;

        if (hpBar != null)
        {
            hpBar.SetValue(hpRatio);
        }
    }
    #endregion

    #region Handle Callbacks
    private void OnEnable()
	{
		DamagableHeroLogic.OnHeroDead += HandleOnHeroDead;
		DamagableHeroLogic.OnHeroRevive += HandleOnHeroRevive;
		DamagableHeroLogic.OnHeroHealed += Handle_OnHeroHealed;
        InputController.onSwapHeroInput += Handle_OnHeroSwap;
    }

	private void OnDisable()
	{
		DamagableHeroLogic.OnHeroDead -= HandleOnHeroDead;
		DamagableHeroLogic.OnHeroRevive -= HandleOnHeroRevive;
		DamagableHeroLogic.OnHeroHealed -= Handle_OnHeroHealed;
        InputController.onSwapHeroInput -= Handle_OnHeroSwap;
    }
    public void Handle_OnHeroSwap(int index)
    {


        // The swap index is compared with the sibling position of this icon's parent, so icon
        // order in the hierarchy maps to swap keys.
        if (this.transform.parent.GetSiblingIndex() == index)
        {
            HandleHeroButtonOnClick();
        }
    }
	private void OnSwitchedHeroCallbackList(Hero hero)
	{
		if (hero == owner)
		{

		}
	}
    #endregion

    public override void SetOwner(Hero _character)
	{
        // Heroes without a spawned game object are skipped, leaving the icon without an owner.
        if (_character == null || _character.MyGameObject == null)
        {
            return;
        }

		base.SetOwner(_character);

		ownerHealth = owner.MyGameObject.GetComponent<IHealth>();
		ownerSpellCaster = owner.MyGameObject.GetComponent<HeroSpellCaster>();

        hpNum.TargetValue = ownerHealth.CurrentHP;

        bottom_background.color = ElementColor.GetElementColor(_character.Element);
	}

    public void SetOwner(Hero _character, int _heroSequenceIndex)
    {
        SetOwner(_character);
        // heroSequenceIndex is the position passed to heroSequence.ChooseHero when this icon is
        // clicked.
        heroSequenceIndex = _heroSequenceIndex;
    }

    public void OnSelect()
    {
        transform.parent.GetComponent<Animator>().Play("OnSelect");
        // Only the selected icon shows its HP number.
        hpNum.gameObject.SetActive(true);
        isCurrentHeroActive = true;        
    }

    public void OnDeselect()
    {
        transform.parent.GetComponent<Animator>().Play("OnDeselect");
        hpNum.gameObject.SetActive(false);
        isCurrentHeroActive = false;
    }

    private void HandleOnHeroDead(Hero _hero)
    {
        if (_hero != owner)
        {
            return;
        }

        icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
        background.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
        bottom_background.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
        // Making the button non-interactable blocks clicks on a dead hero's icon.
        GetComponent<Button>().interactable = false;
    }

    private void HandleOnHeroRevive(Hero _hero)
    {
        if (_hero != owner)
        {
            return;
        }

        icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
        background.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
        bottom_background.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
        GetComponent<Button>().interactable = true;

    }

    private void Handle_OnHeroHealed(Hero hero, int amount)
    {
        if (hero != owner)
        {
            return;
        }

        
        if (hpbarShine != null)
            hpbarShine.Shine();

        if (hpBarPop != null)
            hpBarPop.Pop();


        
    }

    public void HandleHeroButtonOnClick()
    {
        {
            // Both events fire before any checks, so listeners hear about the click even when the
            // switch is refused.
            if (OnHeroIconClicked != null)
            {
                OnHeroIconClicked();
            }

            if (OnHeroChosen != null)
            {
                OnHeroChosen(owner);
            }

            // The switch is refused outside the stage state, when switching is disabled, during a
            // cinematic, while the switch cooldown runs, while the cannon moves forward, or while
            // a hero casts a spell.
            if (SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage 
                || !SingleInstance<BattleController>.Instance.canSwitchHero || SingleInstance<BattleController>.Instance.InCinematic 
                || SingleInstance<BattleController>.Instance.SwitchHeroCooldownProcess > 0
                || SingleInstance<BattleController>.Instance.Cannon.IsGoingForward)
            {
                return;
            }

            if (SingleInstance<BattleController>.Instance.SwitchHeroCooldownProcess > 0 
                || SingleInstance<BattleController>.Instance.IsHeroCastingSpell)
            {
                return;
            }

            // Choosing the hero already in front does nothing; a real switch starts a 1 s switch
            // cooldown.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentOrder != heroSequenceIndex)
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ChooseHero(heroSequenceIndex);
                SingleInstance<BattleController>.Instance.EnterSwitchHeroCooldown(1f);
            }
        }
    }
}
