/*
 * Shared base for in-battle action buttons: it slides the button between its scene position and an
 * off-screen spot, greys it out or restores it, and gates use on energy or, under blood magic,
 * hero health. Subclasses call Init from their stage-start handler, and until then initialized is
 * false, heroCount reads 0 and CanAffordEnergy reads false. Stage start, battle over and hero
 * switch arrive through static events subscribed in OnEnable. Battle over calls Kill, which
 * disables the component and so drops those subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleButton : MonoBehaviour {
    // battle button logic
    public Button button;
    protected int energyConsume;
    public bool passedTutorial;
    protected bool isActivated = true;
    protected bool isShown = true;
    /// <summary>
    /// Reads 0 before Init, so the player's hero list is only touched once the button is set up.
    /// </summary>
    protected int heroCount {
        get {
            if(!initialized) {
                return 0;
            }
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count;
        }
    }
    public bool forceHidden {
        get;
        set;
    }
    protected bool isBallMissing {
        get {
            return SingleInstance<BattleController>.Instance.MainBall == null;
        }
    }
    /// <summary>
    /// The duration for buttons to appear.
    /// </summary>
    public float appearDuration = 0.3f;

    /// <summary>
    /// UI elements
    /// </summary>
    protected TMPro.TextMeshProUGUI energyText;
    protected Image buttonIcon;
    protected Image buttonIconBG;
    protected Image cooldownMask;
    protected MoveToAnimation moveAnim;
    protected Material buttonIconMat;
    protected Material energyIconMat;
    protected string normalTextureID;
    protected Sprite normalTexture;
    protected bool initialized;

    /// <summary>
    /// Cooldown process.
    /// </summary>
    protected float buttonTimer;
    protected float cooldown;

    /// <summary>
    /// ExitCooldown writes -99, well below zero, so this returns false after it until EnterCooldown
    /// runs again.
    /// </summary>
    virtual public bool InCooldown {
        get {
            return buttonTimer > 0;
        }
    }

    public bool CanAffordEnergy {
        get {
            if(!initialized) {
                return false;
            }

            // Under blood magic the cost comes out of hero HP and must be strictly exceeded: HP 10
            // against cost 10 fails, while energy 10 against cost 10 passes in the else branch.
            if(SingleInstance<BattleController>.Instance.bloodMagic) {
                return Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyHealth.CurrentHP > energyConsume;
            }
            else {
                return Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy >= energyConsume;
            }
        }
    }

    protected virtual void OnEnable() {
        BattleController.OnStageStart += HandleOnStageStart;
        BattleController.OnBattleOver += HandleOnBattleOver;
        HeroSequence.OnSwitchedHero += Handle_HeroSequence_OnSwitchedHero;
    }

    protected virtual void OnDisable() {
        BattleController.OnStageStart -= HandleOnStageStart;
        BattleController.OnBattleOver -= HandleOnBattleOver;
        HeroSequence.OnSwitchedHero -= Handle_HeroSequence_OnSwitchedHero;
    }

    protected Vector3 initPositoin;
    protected Vector3 hiddenPosition;
    /// <summary>
    /// Runs before Init, so the resting position is wherever the button sits in the scene, and the
    /// hidden spot is offset from that.
    /// </summary>
    protected virtual void Awake() {
        initPositoin = transform.position;
        hiddenPosition = initPositoin + Vector3.right * 500;
        // hidden position is 500 units far away from the initial position to the right.
        energyText = GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
        buttonIcon = button.GetComponent<Image>();
        moveAnim = this.GetOrAddComponent<MoveToAnimation>();
        moveAnim.ignoreTimeScale = true;
    }

    protected virtual void Init() {
        initialized = true;

        cooldownMask = button.transform.Find("CooldownMask").GetComponent<Image>();
        cooldownMask.fillAmount = 0f;

        // Activate and Deactivate write _GreyScale into buttonIcon.material, so the icon gets its
        // own material copy and those writes stay off other graphics that share the original.
        buttonIconMat = Material.Instantiate(buttonIcon.material);
        buttonIcon.material = buttonIconMat;

        button.onClick.AddListener(() => {
            OnButtonClick();
        });

        // Init ends hidden, and subclass Update loops decide when to Show.
        Hide();
    }

    public virtual void EnterCooldown() {
        buttonTimer = cooldown;
    }

    public virtual void ExitCooldown() {
        buttonTimer = -99;
    }

    protected virtual void HandleOnStageStart(int levelid) {
    }

    void HandleOnBattleOver(int curLevel, bool result) {
        Kill();
    }

    protected virtual void Handle_HeroSequence_OnSwitchedHero(Hero hero) {
    }

    protected virtual void CheckEnergy(Player player) {
    }

    protected virtual void UpdateTexture(Sprite _normalTexture) {
        normalTexture = _normalTexture;
    }

    protected virtual void OnButtonClick() {
    }

    protected void SetTexture(Sprite normal, Sprite disable) {
        normalTexture = normal;
    }

    public void SetEnergy(int energy) {
        energyConsume = energy;
        energyText.text = energyConsume.ToString();
    }

    /// <summary>
    /// Show and Hide flip isShown at once while the slide takes appearDuration seconds, so callers
    /// that guard on isShown do not restart the move every frame.
    /// </summary>
    public virtual void Show() {
        isShown = true;
        moveAnim.Reset();
        moveAnim.MoveTo(initPositoin, appearDuration, EaseType.none);
    }

    public virtual void Hide() {
        isShown = false;
        moveAnim.Reset();
        moveAnim.MoveTo(hiddenPosition, appearDuration, EaseType.none);
    }

    protected virtual void Activate() {
        isActivated = true;
        button.interactable = true;
        buttonIcon.material.SetFloat("_GreyScale", 0);
    }

    protected virtual void Deactivate() {
        isActivated = false;
        button.interactable = false;
        buttonIcon.material.SetFloat("_GreyScale", 1);
    }

    protected virtual void EnterTransparent() {
        button.interactable = false;
        Color clr = buttonIcon.color;
        clr.a = 0.5f;
        buttonIcon.color = clr;
    }

    /// <summary>
    /// A deactivated button stays non-interactable after leaving transparency, and only the alpha
    /// is restored.
    /// </summary>
    protected virtual void ExitTransparent() {
        if(isActivated) {
            button.interactable = true;
        }
        Color clr = buttonIcon.color;
        clr.a = 1f;
        buttonIcon.color = clr;
    }

    /// <summary>
    /// Setting enabled to false stops Update and triggers OnDisable, which unsubscribes the static
    /// event handlers, so a killed button stays inert until it is enabled again.
    /// </summary>
    protected virtual void Kill() {
        Deactivate();
        Hide();
        enabled = false;
    }
}
