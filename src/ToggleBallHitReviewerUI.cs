/*
 * Swaps the combo indicator for a ball-hit review panel during one level. On that level's start
 * event it hides the indicator and, if no panel exists yet, creates one under the battle UI top
 * panel, centred horizontally. On the level's finish it shows the indicator again and destroys the
 * panel.
 */
using UnityEngine;

public class ToggleBallHitReviewerUI : MonoBehaviour, ILevelID
{
    public UIBallHitZombieReview uiPrefab;

    UIBallHitZombieReview instance;
    UIComboIndicator comboGroup;

    #region MonoBehaviour

    public int LevelID { get; set; }

    private void OnEnable()
    {
        BattleController.OnStageStart += GameController_OnLevelStart;
        BattleController.OnStageFinished += GameController_OnLevelFinished;
    }

    private void OnDisable()
    {
        BattleController.OnStageStart -= GameController_OnLevelStart;
        BattleController.OnStageFinished -= GameController_OnLevelFinished;
    }

    /// <summary>
    /// The indicator is looked up once, may be null, and is null-checked at each use.
    /// </summary>
    void Awake()
    {
        comboGroup = FindObjectOfType<UIComboIndicator>();
    }

    #endregion

    private void GameController_OnLevelFinished(int levelID)
    {
        if (levelID == LevelID)
        {
            if (comboGroup != null) comboGroup.gameObject.SetActive(true);
            // Destroy gets the component's GameObject so the whole UI is removed.
            if (instance != null) Destroy(instance.gameObject);
        }
    }

    private void GameController_OnLevelStart(int levelID)
    {
        if (levelID == LevelID)
        {
            if (comboGroup != null) comboGroup.gameObject.SetActive(false);

            // An existing panel is reused, so repeated start events create at most one.
            if (instance == null)
            {
                Transform parent = SingleInstance<BattleUILogic>.Instance.topPanel;

                if (uiPrefab != null)
                {
                    instance = Instantiate(uiPrefab);
                    instance.transform.SetParent(parent, false);

                    Vector3 localPosition = instance.transform.localPosition;
                    localPosition.x = 0;

                    instance.transform.localPosition = localPosition;
                }
            }
        }

    }
}
