/*
 * Slides a UI element between its resting local position and a hidden position above it, following
 * battle state that it checks every frame once a battle has begun. Awake sets up a local,
 * unscaled-time MoveToAnimation, Start records the resting position, and the OnBattleBegan event
 * switches on polling. From then on Update hides the element during cinematics, forced hides, hero
 * spellcasting, states other than inStage and clearStage, and bonus levels when hideInBonusLevel
 * is set, and shows it otherwise.
 */
using System.Collections;
using UnityEngine;

public class GenericUIAnimation : MonoBehaviour 
{
    /// <summary>
    /// Added to initPosition to get the hidden spot, for example (0,-200,0) + (0,500,0) gives
    /// (0,300,0).
    /// </summary>
    public Vector3 hiddenPositionOffset = new Vector3(0f, 500f, 0f);
    public float appearDuration = 0.3f;

    private RectTransform rect;
    /// <summary>
    /// Any value set in the inspector is overwritten by the localPosition read in Start.
    /// </summary>
    public Vector3 initPosition;
    private Vector3 hiddenPosition
    {
        get
        {
            return initPosition + hiddenPositionOffset;
        }
    }
    public bool hideInBonusLevel;

    private MoveToAnimation moveAnim;
    private bool initialized = false;
    private bool isShown = true;
    public bool IsShown
    {
        get
        {
            return isShown;
        }
    }


    void Awake()
    {
        moveAnim = this.GetOrAddComponent<MoveToAnimation>();
        // Unscaled time keeps the slide moving even when Time.timeScale is zero.
        moveAnim.ignoreTimeScale = true;
        moveAnim.isLocal = true;
    }
    void Start () 
    {
        rect = GetComponent<RectTransform>();
        initPosition = rect.localPosition;
        if (GlobalGameController.isLargePhone)
        {
            // On large phones the position is written back one frame later, which undoes any
            // change made to localPosition during that first frame.
            StartCoroutine(ResetLocalPosition());
        }
    }

    IEnumerator ResetLocalPosition()
    {
        yield return null;
        rect.localPosition = initPosition;
    }
	
    void OnEnable()
    {
        // The event is static, so pairing this with the removal in OnDisable stops disabled or
        // destroyed objects from receiving it.
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
    }
	
    void Update () 
    {
        // Until a battle begins the element is left wherever it is.
        if (initialized)
        {
            if (SingleInstance<BattleController>.Instance.InCinematic 
                || SingleInstance<BattleController>.Instance.forceHideGenericUI 
                || SingleInstance<BattleController>.Instance.IsHeroCastingSpell)
            {
                Hide();
            }
            else if ((SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage 
                    && SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.clearStage)
                    || (hideInBonusLevel && SingleInstance<BattleController>.Instance.InBonusLevel))
            {
                Hide();
            }
            else
            {
                Show();
            }
        }


    }

    void BattleController_OnBattleBegan()
    {
        initialized = true;
    }

    /// <summary>
    /// Show and Hide are called every frame from Update, so the isShown guard starts a slide only
    /// when the state changes. isShown starts true because the UI begins at initPosition, so the first Hide slides it away.
    /// </summary>
    public void Show()
    {
        if (!isShown)
        {
            isShown = true;
            moveAnim.MoveTo(initPosition, appearDuration, EaseType.none);
        }
    }

    public void Hide()
    {
        if (isShown)
        {
            isShown = false;
            moveAnim.MoveTo(hiddenPosition, appearDuration, EaseType.none);
        }
    }
}
