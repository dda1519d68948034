/*
 * Shows a finger hint over the battle UI once the cannon has been activated and left idle for
 * longer than enableHintTime real seconds. The hint is removed when aiming starts or the cannon
 * deactivates. Update checks the suppressing states every frame: a tutorial, pause, a cinematic,
 * spell casting, a non-stage state or near-zero time scale. ReshootBallTutorial sets aimMode and
 * enableHintTime to switch between an immediate aim animation and the normal delayed hint.
 */
using UnityEngine;

public class ShootingHint : HintComponent
{
    public GameObject fingerPrefab;
    public Vector2 fingerPosition;

    private bool isCannonActivated;
    /// <summary>
    /// Holds a realtimeSinceStartup value. The idle delay is measured from it.
    /// </summary>
    private float lastActivateCannonTime;
    /// <summary>
    /// When true, chat and mentor display no longer suppress the hint, and the finger plays the
    /// "AimHint" state.
    /// </summary>
    public bool aimMode;
    public float size = 0.7f;
    public float enableHintTime = 2f;

    protected override void OnEnable()
    {
        base.OnEnable();
        CannonLogic.OnCannonActivated += Handle_CannonLogic_OnCannonActivated;
        CannonLogic.OnCannonStartAiming += Handle_CannonLogic_OnCannonStartAiming;
        CannonLogic.OnCannonDeactivated += Handle_CannonLogic_OnCannonDeactivated;
    }


    protected override void OnDisable()
    {
        base.OnDisable();
        CannonLogic.OnCannonActivated -= Handle_CannonLogic_OnCannonActivated;
        CannonLogic.OnCannonStartAiming -= Handle_CannonLogic_OnCannonStartAiming;
        CannonLogic.OnCannonDeactivated -= Handle_CannonLogic_OnCannonDeactivated;
    }

    void Update()
    {
        if (!IsActivated)
        {
            return;
        }

        if (inTutorial || isGamePaused || inCinematic || SingleInstance<BattleController>.Instance.IsHeroCastingSpell
           || SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage 
           || Time.timeScale < 0.01f //disable hint while inventory open
           )
        {
            if (isShowingHint)
            {
                HideHint();
            }

            // While the hint is suppressed, the activation time moves forward by unscaled time, so
            // suppressed time does not count. Example: activated at 10 s, suppressed for 5 s, so
            // the value becomes 15 and with a 2 s delay the hint appears after 17 s.
            lastActivateCannonTime += Time.unscaledDeltaTime;
        }
        else
        {
            if (isCannonActivated)
            {
                if (!Singleton<DialogEventManager>.Instance.inChat || aimMode)
                {
                    if (!Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing || aimMode)
                    {
                        // realtimeSinceStartup ignores timeScale, so slow motion does not delay
                        // the hint.
                        if ((Time.realtimeSinceStartup - lastActivateCannonTime) > enableHintTime && !isShowingHint)
                        {
                            ShowHint();
                        }
                    }
                }
            }
        }
    }

    private void Handle_CannonLogic_OnCannonDeactivated(CannonLogic obj)
    {
        isCannonActivated = false;
        if (isShowingHint)
        {
            HideHint();
        }
    }

    private void Handle_CannonLogic_OnCannonStartAiming(CannonLogic obj)
    {
        // Starting to aim counts as using the cannon, so the hint stays off until the next
        // activation.
        isCannonActivated = false;
        if (isShowingHint)
        {
            HideHint();
        }
    }

    private void Handle_CannonLogic_OnCannonActivated(CannonLogic obj)
    {
        lastActivateCannonTime = Time.realtimeSinceStartup;
        isCannonActivated = true;
    }

    /// <summary>
    /// The finger is parented to the battle UI and then placed by anchoredPosition. During a
    /// cinematic it is created inactive.
    /// </summary>
    public override void ShowHint()
    {
        if (!isShowingHint)
        {
            base.ShowHint();
            isShowingHint = true;
            if (fingerPrefab != null)
            {
                hintInstance = Instantiate(fingerPrefab);
                RectTransform r = hintInstance.GetComponent<RectTransform>();
                r.SetParent(SingleInstance<BattleUILogic>.Instance.transform);
                r.localScale = Vector3.one * size;
                r.anchoredPosition = fingerPosition;
                if(inCinematic)
                {
                    hintInstance.SetActive(false);
                }
                if(aimMode)
                {
                    // Layer -1 and time 0 restart "AimHint" from its beginning.
                    hintInstance.GetComponentInChildren<Animator>().Play("AimHint", -1, 0f);
                }
            }
        }
    }

    public override void HideHint()
    {
        if (isShowingHint)
        {
            base.HideHint();
            isShowingHint = false;
            if (hintInstance != null)
            {
                Destroy(hintInstance);
            }
        }
    }
}
