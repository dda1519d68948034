/*
 * Shows a finger prompt on the battle reload button while the current hero's name matches
 * triggerHeroName. Start finds the button once. ShowHint builds the finger under that button, and
 * HideHint destroys it. Update hides a shown hint during a tutorial, a pause or a cinematic, and a
 * click on the reload button also hides it. OnDisable destroys any finger still left. The
 * activation, pause and tutorial flags and hintInstance are inherited from HintComponent.
 */
using UnityEngine;

public class SwitchHeroHint : HintComponent
{

    public GameObject fingerPrefab;

    public string triggerHeroName = "Ice";

    public float fingerPositionOffsetY = 100;

    public int fingerAnimID = 3;

    private BattleButtonReload battleButton;
    private HintAnimLogic fingerAnimator;
    private Vector3 fingerPostion;

    private void Start()
    {
        // FindObjectOfType returns the first active BattleButtonReload in the scene. ShowHint uses
        // this reference, so it needs Start to have run first.
        battleButton = FindObjectOfType<BattleButtonReload>();
        fingerPostion = battleButton.GetComponent<RectTransform>().anchoredPosition;
        fingerPostion.y += fingerPositionOffsetY;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleButtonReload.OnReloadButtonClicked += Handle_BattleButtonReload_OnReloadButtonClicked;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleButtonReload.OnReloadButtonClicked -= Handle_BattleButtonReload_OnReloadButtonClicked;
        if (hintInstance != null)
        {
            Destroy(hintInstance);
        }
    }

    private void Update()
    {
        if (!IsActivated)
        {
            return;
        }
        // Any blocking state hides the hint but does not reshow it. Reshowing is left to whoever
        // calls ShowHint.
        if (inTutorial || isGamePaused || inCinematic)
        {
            if (isShowingHint)
            {
                HideHint();
            }
        }
    }

    private void Handle_BattleButtonReload_OnReloadButtonClicked()
    {
        if (isShowingHint)
        {
            HideHint();
        }
    }

    public override void ShowHint()
    {
        if (!isShowingHint)
        {
            // hack for gain rocket will trigger wrong function, switch hero, while doing rocket switch hero.
            Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
            // With the default "Ice", any other current hero returns early and isShowingHint stays
            // false, so a later ShowHint call can still succeed.
            if (triggerHeroName != player.CurrentHero.Name)
            {
                return;
            }

            isShowingHint = true;
            if (hintInstance == null)
            {
                hintInstance = Instantiate<GameObject>(fingerPrefab);
                RectTransform fingerRect = hintInstance.GetComponent<RectTransform>();
                // The finger is first parented to the button's parent and its scale reset to one,
                // then moved under the button itself. This gives the button-relative anchoring
                // below.
                fingerRect.SetParent(battleButton.transform.parent);
                fingerRect.localScale = Vector3.one;
                fingerRect.SetParent(battleButton.button.transform);
                fingerRect.anchoredPosition = Vector2.zero;
                // The finger sits fingerPositionOffsetY above the button's anchor: 100 units with
                // the default setting.
                fingerRect.anchoredPosition += Vector2.up * fingerPositionOffsetY;
                fingerAnimator = hintInstance.GetComponentInChildren<HintAnimLogic>();
                fingerAnimator.SetTrigAnim(fingerAnimID);
                // During a cinematic the finger is created inactive, but isShowingHint is still
                // true, so HideHint can remove it later.
                if (inCinematic)
                {
                    hintInstance.SetActive(false);
                }
            }
        }
    }

    public override void HideHint()
    {
        if (isShowingHint)
        {
            isShowingHint = false;
            if (hintInstance != null)
            {
                // Once destroyed, hintInstance compares equal to null, so the next ShowHint builds
                // a new finger.
                Destroy(hintInstance);
            }
        }
    }
}
