/*
 * Shows a finger hint on the reload button that asks the player to switch to the hero of the next
 * element in targetElements. On the matching stage, each phase resets a count of ball hits on
 * enemy-layer objects. The third such hit shows the hint and stops counting until the next phase.
 * Switching to the target element hides the hint and advances step, and after the last element the
 * component disables itself.
 */
using UnityEngine;

public class ChooseElementHint : HintComponent
{
	public GameObject fingerPrefab;

    public float fingerPositionOffsetY = 300;
    public int fingerAnimID = 3;
    public float showHintDelay = 3;
    public ElementType[] targetElements;

    private BattleButtonReload battleButton;
    private HintAnimLogic fingerAnimator;
    private Vector3 fingerPostion;
    private int step;
    private ElementType targetElement;

    private int ballHitCount;
    private bool isCountingBallHit = true;
    private LayerMask enemyLayer;

    void Start()
    {
        battleButton = FindObjectOfType<BattleButtonReload>();
        fingerPostion = battleButton.GetComponent<RectTransform>().anchoredPosition;
        fingerPostion.y += fingerPositionOffsetY;

        // Holds the layer index from NameToLayer. The hit check shifts that index into a bit to
        // compare it with the target's layer.
        enemyLayer = LayerMask.NameToLayer("Enemy");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        HeroSequence.OnSwitchedHero += HeroSequence_OnSwitchedHero;
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
        PinballPhysicalLogic.OnBallHitObject += PinballPhysicalLogic_OnBallHitObject;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        PinballPhysicalLogic.OnBallHitObject -= PinballPhysicalLogic_OnBallHitObject;
        // Destroying the hint here keeps it from staying on screen while the component is
        // disabled.
        if (hintInstance != null)
        {
            Destroy(hintInstance);
        }
    }

    void Update()
	{
        // Only hides the hint; Update never shows it again.
        if(inTutorial || isGamePaused || inCinematic)
        {
            if(isShowingHint)
            {
                HideHint();
            }
        }
	}

    public override void ShowHint()
    {
        if(!isShowingHint)
        {
            isShowingHint = true;
            // Once step has passed the last element, no hint is shown.
            if(step < targetElements.Length)
            {
                targetElement = targetElements[step];
            }
            else
            {
                isShowingHint = false;
                return;
            }
            // When the current hero already has the target element, no hint is shown and step
            // stays the same, so the same element is asked for after the next phase's third hit.
            if(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element == targetElement)
            {
                isShowingHint = false;
                return;
            }
            // Grants 2 energy only when the hint is really shown, after the checks that cancel it.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(2);
            if (hintInstance == null)
            {
                hintInstance = Instantiate(fingerPrefab);
                RectTransform rect = hintInstance.GetComponent<RectTransform>();
                // Parented to the button's parent first to set scale 1 there. It is then moved
                // under the button itself while keeping its world scale, and placed
                // fingerPositionOffsetY above the button's anchor.
                rect.SetParent(battleButton.transform.parent);
                rect.localScale = Vector3.one;
                rect.SetParent(battleButton.button.transform);
                rect.anchoredPosition = Vector2.zero;
                rect.anchoredPosition += Vector2.up * fingerPositionOffsetY;
                

                fingerAnimator = hintInstance.GetComponentInChildren<HintAnimLogic>();
                fingerAnimator.SetTrigAnim(fingerAnimID);

                // A hint created during a cinematic starts out inactive.
                if(inCinematic)
                {
                    hintInstance.SetActive(false);
                }
            }
        }
    }

    public override void HideHint()
    {
        if(isShowingHint)
        {
            isShowingHint = false;
            if (hintInstance != null)
            {
                Destroy(hintInstance);
            }
        }
    }

    private void LevelLogic_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        if(levelLogic.LevelID == LevelID)
        {
            isCountingBallHit = true;
            ballHitCount = 0;
        }
    }

    private void HeroSequence_OnSwitchedHero(Hero hero)
    {
        // Only a switch to the targeted element while the hint is showing advances step. Other
        // switches change nothing.
        if(isShowingHint && hero.Element == targetElement)
        {
            HideHint();
            step++;
            if(step >= targetElements.Length)
            {
                enabled = false;
            }
        }
    }

    private void PinballPhysicalLogic_OnBallHitObject(GameObject sender, GameObject target)
    {
        // Comparing single shifted bits amounts to comparing layer indices, for example 1 << 8 on
        // both sides gives 256 == 256. A hit count above 2 means the third hit.
        if(isCountingBallHit && SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID && (1 << target.layer) == (1 << enemyLayer))
        {
            ballHitCount++;
            if(ballHitCount > 2)
            {
                isCountingBallHit = false;
                ShowHint();
            }
        }
    }
}
