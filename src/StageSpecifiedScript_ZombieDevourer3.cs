/*
 * Drives one boss stage around the zombie devourer, and each handler acts only when the event's id
 * matches LevelID. On entering the stage it turns off main-light shadows, then waits for a
 * cinematic to begin and end before a tutorial points at the boss health bar and runs a dialog.
 * Phase 1 turns on the stage lights, starts a cinematic and makes the food object invulnerable.
 * Phase 2 gives the devourer the food as its target and shows the boss title. When the devourer
 * eats, it is retargeted at the ship, made attackable and the border is shown.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Needs zombieDevourer to carry a ZombieDevourerSpellCaster and a LevelLogic on a parent. LevelID
/// must be set before events arrive, because every handler filters on it.
/// </summary>
public class StageSpecifiedScript_ZombieDevourer3 : MonoBehaviour, ILevelID
{
    //Components
    public Light spotLight;
    public Light stageDirectionalLight;

    //Mechanics
    public GameObject zombieFood;
    public GameObject zombieDevourer;
    public GameObject border;

    //Tutorial
    public GameObject fingerPrefab;

    //PRIVATE VAR
    private LevelLogic m_Stage;

    #region MONOBEHAVIOUR

    public int LevelID { get; set; }

    #region Despawn/Respawn
    /// <summary>
    /// Only the stage-entry and phase events stay subscribed while the object is enabled. The
    /// cinematic handlers are added and removed one step at a time as the chain advances.
    /// </summary>
    private void OnEnable()
    {
        BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
    }

    /// <summary>
    /// Each handler in the cinematic chain removes itself before adding the next one. So the
    /// tutorial coroutine starts at most once per stage entry, even if more cinematics follow.
    /// </summary>
    void BattleController_OnEnterCinematic(int stageId)
    {
        BattleController.OnEnterCinematic -= BattleController_OnEnterCinematic;
        BattleController.OnExitCinematic += BattleController_OnExitCinematic;
    }

    void BattleController_OnExitCinematic(int stageId)
    {
        BattleController.OnExitCinematic -= BattleController_OnExitCinematic;
        StartCoroutine(TutorialCoroutine());
    }

    /// <summary>
    /// Skipped entirely once the dialog topic is in the save's finished list, so the tutorial
    /// repeats on later entries until that dialog is recorded.
    /// </summary>
    IEnumerator TutorialCoroutine()
    {
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.finishedDialogTopics.Contains("c3_d8b"))
        {
            UIZombieHpBar hpbar = SingleInstance<BattleUILogic>.Instance.bossHpBarAnchor.GetComponentInChildren<UIZombieHpBar>();

            // The mask's sibling index is saved so it can be put back later. Moving the mask to
            // last draws it above the other UI under the same parent.
            int lastSibilingIndexOfTutorialMask = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
            SingleInstance<UITutorialScreenMask>.Instance.transform.SetAsLastSibling();
            SingleInstance<UITutorialScreenMask>.Instance.Show(); 
            SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, hpbar.GetComponentInChildren<TextMeshProUGUI>().transform.position, 512);

            //Display Finger Animation   
            GameObject fingerInstance = Instantiate(fingerPrefab);
            RectTransform rect = fingerInstance.GetComponent<RectTransform>();
            rect.SetParent(SingleInstance<UITutorialScreenMask>.Instance.transform, false);
            // Flipping y mirrors the finger vertically, and the whole scale is cut to 70%. For
            // example, (1,1,1) becomes (0.7,-0.7,0.7).
            Vector3 scale = rect.localScale;
            scale.y = -scale.y;
            rect.localScale = scale * 0.7f;

            // Places the finger 80 units below the health bar text, which is the same point the
            // focus mask is centred on.
            rect.position = hpbar.GetComponentInChildren<TextMeshProUGUI>().transform.position + new Vector3(0, -80);
            fingerInstance.GetComponentInChildren<Animator>().SetInteger("trigAnim", 3);

            //Engage the Dialog
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c3_d8b", true, false, 2);

            // Runs only after the dialog coroutine finishes and undoes each setup step: the mask
            // is hidden, the finger destroyed, the sibling order restored and the focus mask
            // turned off.
            SingleInstance<UITutorialScreenMask>.Instance.Hide();
            Destroy(fingerInstance);
            SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(lastSibilingIndexOfTutorialMask);
            SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, new Vector2(), 512);
        }
    }

    private void OnDisable()
    {
        BattleController.OnExitCinematic -= BattleController_OnExitCinematic;

        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
    }
    #endregion

    // Use this for initialization
    void Awake()
    {
        // Check if zombieDevourer is null
        if (zombieDevourer == null)
        {
            // Without a devourer the component disables itself and skips the subscriptions below,
            // which would otherwise throw on the missing object.
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) Debug.LogError("Zombie Devourer is not set up correctly. This sript is automatically disabled");
            enabled = false;
            return;
        }
        ZombieDevourerSpellCaster devourerSpellCaster = zombieDevourer.GetComponent<ZombieDevourerSpellCaster>();
        // The spell caster's delegate is how the devourer reports eating. The handler removes
        // itself after its first call.
        devourerSpellCaster.delegateOnZombieDevourerEatZombie += this.delegateOnZombieDevourerEatZombie;

        m_Stage = GetComponentInParent<LevelLogic>();
        m_Stage.delegateOnToggleNextlevelHiddenObjects += this.delegateOnToggleNextlevelHiddenObjects;
    }


    void Start()
    {
    }


    #endregion

    #region ON EVENT

    void delegateOnToggleNextlevelHiddenObjects(LevelLogic _stage, bool active)
    {
        if (active)
        {
        }
    }

    void BattleController_OnEnterNextStage(int stageID)
    {
        if (stageID == LevelID)
        {
            // Subscribing to OnEnterCinematic here, rather than in OnEnable, ties the tutorial
            // chain to entering this specific stage.
            SingleInstance<BattleController>.Instance.mainLight.mainDirectionalLight.shadows = LightShadows.None;
            BattleController.OnEnterCinematic += BattleController_OnEnterCinematic;
        }
    }

    void LevelLogic_OnEnterPhase(LevelLogic level, int phase)
    {
        if (level.LevelID == LevelID)
        {
            if (phase == 1)
            {
                spotLight.enabled = true;
                stageDirectionalLight.enabled = true;
                SingleInstance<BattleController>.Instance.mainLight.mainDirectionalLight.shadows = LightShadows.None;
                SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, false);
                zombieFood.GetComponent<IInvulnerable>().EnterInvulnerable(100000000);
            }
            else if (phase == 2)
            {
                StartCoroutine(this.EnterPhaseTwoCoroutine());
            }
        }
    }

    IEnumerator EnterPhaseTwoCoroutine()
    {
        // WaitForSeconds counts scaled time, so multiplying by Time.timeScale makes these waits
        // last about that many real seconds. At timeScale 0.5, 3.5 * 0.5 = 1.75 scaled seconds
        // pass in 3.5 real seconds.
        yield return new WaitForSeconds(0.1f * Time.timeScale);
        zombieDevourer.GetComponent<ZombieDevourerSpellCaster>().foodTarget = zombieFood;
        yield return new WaitForSeconds(3.5f * Time.timeScale);
        SingleInstance<PinballUtility>.Instance.ShowCinematicTitle(Singleton<TextDatabase>.Instance.uielementData.z_Devourer_n, 2f, -150);
    }

    void delegateOnZombieDevourerEatZombie(ZombieDevourerSpellCaster devourerSpellCaster, GameObject food)
    {
        
        // Sends to every IAttackable handler on the devourer's object and casts each one to
        // IAttackTarget. Those handlers must also implement IAttackTarget, or the cast throws.
        ExecuteEvents.Execute<IAttackable>(
            target: devourerSpellCaster.gameObject,
            eventData: null,
            functor: (x, y) => ((IAttackTarget)x).SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim.gameObject));
        zombieDevourer.GetComponent<IAttackable>().IsAttackable = true;
        if (border != null)
        {
            border.SetActive(true);
        }

        // Removing itself means the retarget and the border reveal run only for the first meal.
        devourerSpellCaster.delegateOnZombieDevourerEatZombie -= this.delegateOnZombieDevourerEatZombie;
    }

    #endregion

}
