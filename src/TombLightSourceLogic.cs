/*
 * Tomb lantern that starts dark. It is lit by a ball hit, by an outside TurnOn call, or at the
 * start of its own stage when turnOnAtStart is set. When another point light reports turning on
 * during this light's stage, a lit tomb light switches off, so the newer light takes over. LevelID
 * ties each light to one stage, and both stage handlers ignore other stages.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;

public class TombLightSourceLogic : PointLightSourceLogic,IBallHit,ILevelID
{
    #region Fields

    public bool turnOnAtStart = false;
    public bool turnOnOnEnable = false;
    public int LevelID { get; set; }
    #endregion

    #region Properties

    protected bool isTurnedOn = false;
    #endregion

    #region Overide methods

    protected override void OnEnable()
    {
        base.OnEnable();
        OnPointLightTurnedOn += HandleOnStreetLightTurnOn;
        BattleController.OnGoToNextStage += Handle_GameController_OnGoToNextLevel;
        if (turnOnOnEnable)
        {
            TurnOn();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        OnPointLightTurnedOn -= HandleOnStreetLightTurnOn;
        BattleController.OnGoToNextStage -= Handle_GameController_OnGoToNextLevel;
    }
    void Awake()
    {
        // Lights are forced off before the first enable, so turnOnOnEnable or a stage start
        // decides the first lit state.
        TurnOff();
    }
    #endregion

    #region Event receiver
    void HandleOnStreetLightTurnOn(PointLightSourceLogic lightSource)
    {
        // Lights belonging to other stages ignore the notice.
        if (SingleInstance<BattleController>.Instance.CurrentStageId != LevelID) return;

        if(lightSource != this)
        {
            if(isTurnedOn)
            {
                TurnOff();
            }
        }
    }
    void Handle_GameController_OnGoToNextLevel(int curLevel)
    {
        if (LevelID != curLevel) return;
        // Stages after the first are handled here and stage 0 in GameController_OnLevelStart, so
        // each stage start is served by one handler only.
        if (curLevel > 0)
        {
            if (turnOnAtStart)
            {
                TurnOn();
            }
        }
    }
    protected override void GameController_OnLevelStart(int curLevel)
    {
        if (LevelID != curLevel) return;
        if (curLevel == 0)
        {
            if (turnOnAtStart)
            {
                TurnOn();
            }
        }
    }
    #endregion

    #region Public methods

    public void TurnOn()
    {
        isTurnedOn = true;
        // The preset is fetched once for the current day moment and then reused. The lights follow
        // its pointLightData.enabled rather than being forced on.
        if (currentLightingPreset == null)
        {
            currentLightingPreset = Singleton<GlobalConfiguration>.Instance.lightingPresetPool.GetLightingPreset(Singleton<GlobalDayTimeController>.Instance.currentDayMoment);
        }
        if (coreLight != null)
        {
            coreLight.enabled = currentLightingPreset.pointLightData.enabled;
        }
        if(edgeLight!=null)
        {
            edgeLight.enabled = currentLightingPreset.pointLightData.enabled;
        }
        if (delegateOnPointLightTurnedOn != null)
        {
            delegateOnPointLightTurnedOn(this);
        }
    }
    public void TurnOff()
    {
        isTurnedOn = false;
        if (coreLight != null)
        {
            coreLight.enabled = false;
        }
        if (edgeLight != null)
        {
            edgeLight.enabled = false;
        }
    }
    #endregion

    #region Override methods
    public override void PreviewLightingPreset(LightingPreset lightPreset)
    {
        if (isTurnedOn)
        {
            // The passed preset is not read; the current on or off state is reapplied with
            // currentLightingPreset.
            TurnOn();
        }
        else
        {
            TurnOff();
        }
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        // A lit light ignores hits, so repeated hits do not re-send the turned-on notice.
        if (!isTurnedOn)
        {
            TurnOn();
        }
    }
    #endregion
}
