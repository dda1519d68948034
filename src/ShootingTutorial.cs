/*
 * Teaches the first cannon shot. Init blocks input when the battle begins unless the shoot flag is
 * already saved. On the matching stage, EnterTutorial saves the flag, plays two chats, restores
 * input and places a finger. Starting to aim while in the tutorial stops the sequence and
 * completes it. A ballista hit on a zombie disables the component, and OnDisable then unsubscribes
 * every handler.
 */
using System.Collections;
using UnityEngine;

public class ShootingTutorial : TutorialComponent
{
    public GameObject UIFingerPrefab;
    private GameObject fingerInstance;
    public Vector2 fingerPosition;

    protected override void OnEnable()
    {
        base.OnEnable();

        BattleController.OnBattleBegan += Init;
        BattleController.OnStageStart += HandleOnStageStart;
        CannonLogic.OnCannonStartAiming += HandleOnCannonStartAiming;
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += HandleDialogOnKnockDown;
    }

    void HandleDialogOnKnockDown(PinballPhysicalLogic obj, GameObject zombie, ref bool keepDefaultLogic)
    {
        enabled = false; //disable tutorial component since dialog is getting handle elsewhere 
    }
    protected override void OnDisable()
    {
        base.OnDisable();

        BattleController.OnBattleBegan -= Init;
        BattleController.OnStageStart -= HandleOnStageStart;
        CannonLogic.OnCannonStartAiming -= HandleOnCannonStartAiming;
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= HandleDialogOnKnockDown;
    }


    public override void Init()
    {
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
            return;
        }
        
        // Input stays blocked until the second chat in TutorialCoroutine ends.
        SingleInstance<InputController>.Instance.canInput = false;
    }
    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.shoot;
    }


    public override void EnterTutorial()
    {
        base.EnterTutorial();

        // The flag is saved at entry, so leaving mid-tutorial does not replay it.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.shoot = true;

        StartCoroutine(TutorialCoroutine());
    }

    protected override IEnumerator TutorialCoroutine()
    {
        // Waits for any mentor line to close, then makes the right avatar fully opaque white
        // before the chats.
        yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.rightAvatar.color = new Color(1, 1, 1, 1);
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d2j", true, true, 2);

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d2i", position: 3);
        // Input returns only after both chats have finished.
        SingleInstance<InputController>.Instance.canInput = true;

        yield return null;


        if (UIFingerPrefab != null)
        {
            fingerInstance = Instantiate(UIFingerPrefab);
            RectTransform r = fingerInstance.GetComponent<RectTransform>();
            r.SetParent(SingleInstance<BattleUILogic>.Instance.transform);
            r.localScale = Vector3.one;
            r.anchoredPosition = fingerPosition;
        }
    }

    public override void CompleteTutorial()
    {
        base.CompleteTutorial();
        if (fingerInstance != null)
        {
            Destroy(fingerInstance);
        }
    }

    /// <summary>
    /// If aiming starts before the coroutine reaches the finger, StopAllCoroutines prevents the
    /// finger from being created.
    /// </summary>
    void HandleOnCannonStartAiming(CannonLogic cannon)
    {
        if (inTutorial)
        {
            StopAllCoroutines();
            CompleteTutorial();
        }
    }

    void HandleOnStageStart(int level)
    {
        // The saved flag is checked again here, because it is set only in EnterTutorial.
        if (level == LevelID && !CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            EnterTutorial();
        }
    }
}
