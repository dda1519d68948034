/*
 * Drives the skill button for the current hero's ultimate skill. SetSkill copies energy cost, icon
 * and cooldown from the hero's spell caster, on the first stage start and on every hero switch,
 * and the hero's element colour tints the background. Update shows the active-time ring while a
 * skill runs, and hides the button when the energy tutorial flag is off, there is no ball or the
 * hero cannot cast. It also draws cooldown as a shrinking mask and greys the button when energy is
 * short. A click or skill input raises OnSkillButtonClicked when all gates pass.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleButtonSkill : BattleButton {
    public static event System.Action OnSkillButtonClicked;

    // Display configuration
    public Image highlightGlow;
    public Image activeTimer;

    // UI elements
    public int skillButtonOrder;

    // skill related
    private UltimateSkill currentSkill;
    private Rect cooldownMaskInitRect;
    private bool isSkillActivated {
        get {
            return currentSkill != null && currentSkill.IsActivated;
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        InputController.onSkillInput += OnButtonClick;
    }

    protected override void OnDisable() {
        base.OnDisable();
        InputController.onSkillInput -= OnButtonClick;
    }

    /// <summary>
    /// Unlike the base Init, the Button is looked up among the children, the icon is its Icon child
    /// and the background is the Button's own Image. The mask's starting rect is kept as the
    /// full-height reference for drawing cooldown.
    /// </summary>
    protected override void Init() {
        initialized = true;

        button = GetComponentInChildren<Button>();
        energyText = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
        buttonIconBG = button.GetComponent<Image>();
        buttonIcon = button.transform.Find("Icon").GetComponent<Image>();
        cooldownMask = button.transform.Find("CooldownMask").GetComponent<Image>();
        cooldownMaskInitRect = cooldownMask.rectTransform.rect;

        buttonIconMat = Material.Instantiate(buttonIcon.material);
        buttonIcon.material = buttonIconMat;

        button.onClick.AddListener(() => {
            OnButtonClick();
        });

        Hide();
    }

    protected override void Handle_HeroSequence_OnSwitchedHero(Hero hero) {
        base.Handle_HeroSequence_OnSwitchedHero(hero);
        SetSkill(hero);
        buttonIcon.sprite = normalTexture;
        buttonIconBG.color = ElementColor.GetElementColor(hero.Element);
    }

    protected override void HandleOnStageStart(int levelid) {
        if(!initialized) {
            Init();
            // Only the button with order 0 can appear, and the others are forced hidden for the
            // rest of the battle.
            if(skillButtonOrder != 0) {
                forceHidden = true;
            }
            SetSkill(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            buttonIcon.sprite = normalTexture;
            buttonIconBG.color = ElementColor.GetElementColor(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element);
        }
    }

    protected override void Awake() {
        base.Awake();
        Hide();
        activeTimer.enabled = false;
    }

    void Update() {
        if(!initialized || currentSkill == null) {
            Hide();
            return;
        }

        if(isSkillActivated) {
            if(currentSkill.showActiveTimer) {
                if(!activeTimer.enabled) {
                    activeTimer.enabled = true;
                    highlightGlow.enabled = false;
                }
                // Ring fill is remaining active time over total active time, e.g. 2 s left of 8 s
                // gives 0.25.
                activeTimer.fillAmount = Mathf.Clamp01(currentSkill.RemainingActiveTime / currentSkill.Duration);
            } else {
                // A running skill without an active timer keeps the button hidden and skips every
                // check below until the skill ends.
                Hide();
                return;
                // do nothing until it finished
            }
        } else {
            if(currentSkill.showActiveTimer) {
                // The glow comes back when the timer ring goes away only if energy already covers
                // the next cast.
                if(activeTimer.enabled) {
                    activeTimer.enabled = false;
                    if(CanAffordEnergy) {
                        highlightGlow.enabled = true;
                    }
                }
            } else {
                if(activeTimer.enabled) {
                    activeTimer.enabled = false;
                }
            }
        }

        // Before the energy tutorial is done, or with no heroes, the button stays hidden and
        // inactive.
        if(!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.energy || heroCount == 0) {
            if(isShown) {
                Hide();
            }
            if(isActivated) {
                Deactivate();
            }

            return;
        }
        // if there is no ball, hide button
        if(isBallMissing || SingleInstance<BattleController>.Instance.InCinematic ||
            SingleInstance<BattleController>.Instance.IsHeroCastingSpell || !SingleInstance<BattleController>.Instance.canCastSkill || SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage
            || Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHeroLogic == null ||
            !Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHeroLogic.onShip || forceHidden) {
            if(isShown) {
                Hide();
            }
        } else {
            if(isShown == false) {
                Show();
            }
        }

        // check cooldown
        if(currentSkill.InCooldown) {
            if(isActivated) {
                Deactivate();
            }

            // show cooldown progress
            cooldownMask.rectTransform.sizeDelta = new Vector2(cooldownMaskInitRect.width, cooldownMaskInitRect.height * Mathf.Clamp(1f - (Time.time - currentSkill.LastUseSkillTime) / cooldown, 0f, 1f));
            return;
        } else {
            cooldownMask.rectTransform.sizeDelta = new Vector2(cooldownMaskInitRect.width, 0f);
            // check energy
            if(CanAffordEnergy) {
                if(!isActivated) {
                    Activate();
                }
            } else {
                if(isActivated) {
                    Deactivate();
                }
            }
        }
    }

    protected override void Activate() {
        // While the skill runs, Activate and Deactivate leave greyscale and glow untouched. The
        // sound plays on each switch into the active state, because Update calls this only when
        // isActivated was false.
        if(isSkillActivated) {
            return;
        }
        base.Activate();
        buttonIconBG.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
        SingleInstance<BattleController>.Instance.playHasEnoughEnergySound();
        if(highlightGlow != null) {
            highlightGlow.enabled = true;
        }
    }

    protected override void Deactivate() {
        if(isSkillActivated) {
            return;
        }
        base.Deactivate();
        buttonIconBG.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
        if(highlightGlow != null) {
            highlightGlow.enabled = false;
        }
    }

    protected override void OnButtonClick() {
        if(SingleInstance<BattleController>.Instance.MainBall == null) {
            if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.HIGH)) {
                Debug.LogError("Failed to use skil. There must be a mainabll.");
            }
            return;
        }
        // InCooldown here is the base buttonTimer test, and the event needs at least one
        // subscriber for a click to do anything.
        if(isShown && isActivated && !isSkillActivated && !InCooldown && OnSkillButtonClicked != null) {
            OnSkillButtonClicked();
            SingleInstance<InputController>.Instance.resetControllerXY();
        }
    }

    public void SetSkill(Hero hero) {
        // store spell caster info
        currentSkill = hero.MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill;
        // A hero without a current skill leaves the previous cost, icon and cooldown in place, but
        // currentSkill becomes null, so Update keeps the button hidden.
        if(currentSkill != null) {
            SetEnergy(currentSkill.EnergyCost);

            normalTexture = currentSkill.SkillMeta.Icon;
            cooldown = currentSkill.Cooldown;
            UpdateTexture(normalTexture);
        }
    }
}
