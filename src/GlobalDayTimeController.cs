/*
 * Tracks the current day moment, mirrors it into the global shader integer daymoment (1 for dusk
 * or night, 0 otherwise) and announces each switch through a static event. During a battle, each
 * ultimate skill cast forces night while skillCount tracks casts that overlap. The moment recorded
 * at battle start is restored once every cast has ended, or when a stage finishes.
 */
using UnityEngine;

public class GlobalDayTimeController : Singleton<GlobalDayTimeController>, ISwitchToMoment
{
    #region Public Variables

    #region Public Functions

    public static bool DoesDayMomentSupportLight(DayMoment moment)
    {
        return moment == DayMoment.dusk ||
            moment == DayMoment.night;
    }

    public DayMoment currentDayMoment = DayMoment.noon;

    public void SetInitDayMoment(DayMoment moment)
    {
        // Overwritten by the current moment whenever a battle begins.
        initDayMoment = moment;
    }

    public void SwitchToMoment(DayMoment moment, bool instantly)
    {
        currentDayMoment = moment;
        // Uses the same dusk-or-night test as DoesDayMomentSupportLight, and relies on the
        // property ID taken in Awake.
        if (moment.Equals(DayMoment.night) || moment.Equals(DayMoment.dusk))
        {
            Shader.SetGlobalInt(shader_var_daymoment, 1);
        }
        else
        {
            Shader.SetGlobalInt(shader_var_daymoment, 0);
        }

        if (OnDaymomentSwitched != null)
        {
            OnDaymomentSwitched(moment, instantly);
        }
    }

    public void AddSkillCount(int amount = 1)
    {
        // Raises the count without switching the moment, which delays the restore in
        // HandleOnSkillCasteOver by that many finished casts.
        skillCount += amount;
    }

    #endregion

    #endregion

    #region Protected Variables

    protected GlobalDayTimeController() { }
    protected int shader_var_daymoment;

    #endregion

    #region private Variables

    private LightingPreset currentLightingPreset;
    private LightingPreset initLightingPreset;

    private DayMoment initDayMoment;

    private int skillCount = 0;

    #endregion

    public static event System.Action<DayMoment, bool> OnDaymomentSwitched;

    #region UnityCallbacks
    /// <summary>
    /// Static events of other classes are subscribed here and removed in OnDisable, so a disabled
    /// controller stops reacting to them.
    /// </summary>
    private void OnEnable()
    {
        UltimateSkill.OnSkillFinished += HandleOnSkillCasteOver;
        HeroSpellCaster.OnHeroCastSkillBegin += Handle_HeroSpellCaster_OnHeroCastSkillBegin;

        BattleController.OnBattleBegan += GameController_OnBattleBegan;
        BattleController.OnBattleQuit += BattleController_OnBattleQuit;

        BattleController.OnStageStart += BattleController_OnStageStart;
        BattleController.OnStageFinished += Handle_GameController_OnLevelFinished;
    }

    private void OnDisable()
    {
        UltimateSkill.OnSkillFinished -= HandleOnSkillCasteOver;
        HeroSpellCaster.OnHeroCastSkillBegin -= Handle_HeroSpellCaster_OnHeroCastSkillBegin;

        BattleController.OnBattleBegan -= GameController_OnBattleBegan;
        BattleController.OnBattleQuit -= BattleController_OnBattleQuit;

        BattleController.OnStageStart -= BattleController_OnStageStart;
        BattleController.OnStageFinished -= Handle_GameController_OnLevelFinished;
    }

    private void Awake()
    {
        shader_var_daymoment = Shader.PropertyToID("daymoment");
    }

    private void OnApplicationQuit()
    {
        // Unlike SwitchToMoment, dusk writes 0 here; only night writes 1.
        if (currentDayMoment.Equals(DayMoment.night))
        {
            Shader.SetGlobalInt(shader_var_daymoment, 1);
        }
        else
        {
            Shader.SetGlobalInt(shader_var_daymoment, 0);
        }
    }
    #endregion
    void Handle_HeroSpellCaster_OnHeroCastSkillBegin(Hero hero, UltimateSkill skill)
    {
        skillCount ++;
        // At dusk or night the moment is left unchanged, so dusk stays dusk during a cast.
        if (!DoesDayMomentSupportLight(currentDayMoment))
        {
            SwitchToMoment(DayMoment.night, true);
        }
    }
    
    void HandleOnSkillCasteOver(UltimateSkill skill)
    {
        skillCount --;
        // With a noon start, two overlapping casts count 1 then 2 and switch to night once. The
        // first end leaves 1, and the second reaches 0 and switches back to noon. A night start is
        // never restored here.
        skillCount = Mathf.Max(0, skillCount);
        
        if (!initDayMoment.Equals(DayMoment.night) && skillCount == 0)
        {
            SwitchToMoment(initDayMoment, true);
        }
    }

    private void Handle_GameController_OnLevelFinished(int curLevel)
    {
        if (currentDayMoment != initDayMoment)
        {
            SwitchToMoment(initDayMoment, true);
        }
    }

    private void BattleController_OnStageStart(int stageID)
    {

    }

    private void GameController_OnBattleBegan()
    {
        skillCount = 0;
        // The moment in force when the battle starts becomes the one restored after skills and
        // stages.
        initDayMoment = currentDayMoment;
    }

    private void BattleController_OnBattleQuit()
    {
        skillCount = 0;
        currentDayMoment = DayMoment.noon;
        // Clears the shader value directly without raising OnDaymomentSwitched.
        Shader.SetGlobalInt(shader_var_daymoment, 0);
    }
}
