/*
 * Shows a snow effect around the polar bear hero while it is aboard the ship, unless the weather
 * is rainy, and keeps it aligned with the current stage. The prefab's own position serves as an
 * offset from the stage position, and the effect is moved again at each level start.
 */
using UnityEngine;

public class HeroPolarBearLogic : HeroLogic
{
    public GameObject snowFXPrefab;
    private GameObject snowFXInstance;
    /// <summary>
    /// Prefab's authored position, kept as an offset that is added to the current stage position.
    /// </summary>
    private Vector3 snowFXAnchor;

    protected override void GameController_OnLevelStart(int curLevel)
    {
        if (snowFXInstance != null)
        {
            snowFXInstance.transform.position = snowFXAnchor + SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
        }
    }

    public override void EnterShip()
    {
        base.EnterShip();
        ShowSnowFx(SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather != Weather.rainy);
    }

    public override void ExitShip()
    {
        base.ExitShip();
        ShowSnowFx(false);
    }

    private void ShowSnowFx(bool show)
    {
        if (show)
        {
            if (snowFXPrefab != null && snowFXInstance == null)
            {
                snowFXAnchor = snowFXPrefab.transform.position;
                snowFXInstance = Object.Instantiate(snowFXPrefab, snowFXAnchor, snowFXPrefab.transform.rotation);
            }
            if (snowFXInstance != null)
            {
                snowFXInstance.SetActive(true);
                snowFXInstance.transform.position = snowFXAnchor + SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
            }
        }
        else if (snowFXInstance != null)
        {
            snowFXInstance.SetActive(false);
            // Dropping the reference means the next show instantiates a fresh copy from the
            // prefab.
            snowFXInstance = null;
        }
    }
}
