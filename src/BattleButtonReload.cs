/*
 * Drives the ball-retrieval button, whose cooldown lives in BattleController rather than in the
 * base timer. Releasing the cannon starts the full cooldown. A click or the retrieve-ball input
 * starts a short cooldown, plays a sound and raises OnReloadButtonClicked. Each frame, Update
 * slides the button in or out according to battle state and greys it out while it is cooling down
 * or the player is short of energy.
 */
using UnityEngine;

public class BattleButtonReload : BattleButton {
    public static event System.Action OnReloadButtonClicked;

    private float bonusCooldown;
    private bool isCannonActivated;
    protected override void OnEnable() {
        base.OnEnable();
        CannonLogic.OnCannonReleased += RetrieveBallCooldownOnRelease;
        InputController.onRetrieveBallInput += OnButtonClick;
    }

    protected override void OnDisable() {
        base.OnDisable();
        CannonLogic.OnCannonReleased -= RetrieveBallCooldownOnRelease;
        InputController.onRetrieveBallInput -= OnButtonClick;
    }

    protected override void Awake() {
        base.Awake();
        // Base Awake puts the hidden spot to the right, and this button slides off to the left
        // instead.
        hiddenPosition = initPositoin + Vector3.left * 500;

        bonusCooldown = Singleton<ResearchPool>.Instance.getFloat(researchType.ship_launcher_default, upgradeType.ship_ballista_retrieval);
    }

    /// <summary>
    /// passedTutorial is re-read from the save on every stage start, while Init runs only on the
    /// first one.
    /// </summary>
    protected override void HandleOnStageStart(int levelid) {
        passedTutorial = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.reshoot;

        if(!initialized) {
            Init();
            cooldown = 1f;
        }
    }

    protected void RetrieveBallCooldownOnRelease(GameObject ball) {
        EnterCooldown();
    }

    void Update() {
        if(!initialized) {
            Hide();
            return;
        }
        if(passedTutorial == false || heroCount <= 0) {
            if(isShown) {
                Hide();
            }

            if(isActivated) {
                Deactivate();
            }
            return;
        }

        // is shown
        BattleController bc = SingleInstance<BattleController>.Instance;

        // The button hides during cinematics, spell casts, strategy mode, outside the inStage
        // state, when forced, or while the cannon holds the ball and is activated or moving
        // forward. The cooldown and energy checks below still run while it is hidden.
        if(bc.InCinematic || forceHidden || bc.IsHeroCastingSpell || (bc.Cannon.HasBall && (bc.Cannon.IsActivated || bc.Cannon.IsGoingForward)) ||
                (bc.InStrategyMode || SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage)) {
            if(isShown) {
                Hide();
            }
        } else {
            if(isShown == false) {
                Show();
            }
        }

        // update cooldown process
        if(InCooldown) {
            if(isActivated) {
                Deactivate();
            }
            // The controller's retrieve-ball progress is clamped to 0..1 before it fills the mask.
            cooldownMask.fillAmount = Mathf.Clamp(bc.RetrieveBallCooldownProcess, 0f, 1f);
        } else {
            cooldownMask.fillAmount = 0f;
            //passed tutorial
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

    public override bool InCooldown {
        get {
            return SingleInstance<BattleController>.Instance.RetrieveBallCooldownProcess > 0;
        }
    }

    public override void EnterCooldown() {
        // The research bonus shortens the controller's reloading time, e.g. 3 s minus a 0.5 s
        // bonus gives a 2.5 s cooldown.
        float cooldownTime = SingleInstance<BattleController>.Instance.reloadingCooldownAttribute.CurrentValue - bonusCooldown;
        SingleInstance<BattleController>.Instance.EnterRetrieveBallCooldown(cooldownTime);
    }

    public override void ExitCooldown() {
        SingleInstance<BattleController>.Instance.ResetRetrieveBallCooldown();
    }

    protected override void OnButtonClick() {
        // Button clicks and the retrieve-ball input event both enter here, so both must pass these
        // checks.
        if(isShown && isActivated && !InCooldown) {
            SingleInstance<BattleController>.Instance.EnterRetrieveBallCooldown(0.25f);
            SingleInstance<BattleController>.Instance.playBallRetrievalSound();

            OnReloadButtonClicked?.Invoke();
        }
    }
}
