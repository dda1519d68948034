/*
 * Singleton pause overlay for battles. OnBattlePaused shows or hides the foreground and
 * background, and showing also refreshes the primary challenge. Init builds the challenge list
 * from BattleController's challenges and level mods. It then either centers Resume when the map is
 * still locked in the tutorial data, or shifts the buttons down when there are more than three
 * rows. The button actions resume, quit by losing the battle without revive, or switch into and
 * out of a revive-only layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePausePanel : SingleInstance<GamePausePanel>
{
	public GameObject foreground;

	public GameObject background;

	public GameObject btn_quit;

	public GameObject btn_resume;

	public GameObject btn_revive;

	[Header("Challenges")]
	public RectTransform challengesGroup;

	public UI_LevelChallengeItemInBattle primaryChallenge;

	public UI_LevelChallengeItemInBattle levelModPrefab;

	private bool didQuit;

	public bool DidQuit => didQuit;

	private void OnEnable()
	{
		BattleController.OnBattlePaused += HandleOnBattlePaused;
	}

	private void OnDisable()
	{
		BattleController.OnBattlePaused -= HandleOnBattlePaused;
	}

	private void Awake()
	{
		// The challenge list, primary challenge and revive button stay hidden until Init or
		// ShowReviveButton turns them on.
		challengesGroup.gameObject.SetActive(value: false);
		primaryChallenge.gameObject.SetActive(value: false);
		btn_revive.gameObject.SetActive(value: false);
	}

	private void HandleOnBattlePaused(bool paused)
	{
		if (paused)
		{
			Show();
		}
		else if (!paused)
		{
			Hide();
		}
	}

	public void Init()
	{
		int primaryChallengeRows = 0;
		// The primary challenge shows only in weekly or elite levels, when a challenge exists and
		// currentLevelPointData.c is 0. primaryChallengeRows counts it as one listed row.
		if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite)
		{
			// Only the first challenge is shown as the primary, and it counts as one row.
			if (SingleInstance<BattleController>.Instance.challenges.Count > 0 && Singleton<GlobalGameController>.Instance.currentLevelPointData.c == 0)
			{
				primaryChallengeRows = 1;
				LevelChallenge levelChallenge = SingleInstance<BattleController>.Instance.challenges[0];
				challengesGroup.gameObject.SetActive(value: true);
				primaryChallenge.gameObject.SetActive(value: true);
				primaryChallenge.SetObjective(levelChallenge, false);
			}
		}
		if (SingleInstance<BattleController>.Instance.levelMods.Count > 0)
		{
			challengesGroup.gameObject.SetActive(value: true);
			int count = SingleInstance<BattleController>.Instance.levelMods.Count;
			for (int i = 0; i < count; i++)
			{
				LevelChallenge levelChallenge = SingleInstance<BattleController>.Instance.levelMods[i];
				// Each Init call instantiates one new item per level mod under challengesGroup.
				UI_LevelChallengeItemInBattle uI_LevelChallengeItemInBattle = UnityEngine.Object.Instantiate(levelModPrefab, challengesGroup);
				// Only the final mod item receives true.
				bool lastItem = i == count - 1;
				uI_LevelChallengeItemInBattle.SetObjective(levelChallenge, lastItem);
			}
		}
		// When the map is not yet unlocked, Quit is hidden and Resume is centered. The early
		// return skips the row shift below.
		if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlock_map && btn_quit != null)
		{
			btn_quit.SetActive(value: false);
			RectTransform resumeRect = btn_resume.GetComponent<RectTransform>();
			// A centered pivot with x set to 0 places Resume at the horizontal middle of its
			// anchor.
			resumeRect.pivot = new Vector2(0.5f, 0.5f);
			Vector2 anchoredPosition = resumeRect.anchoredPosition;
			anchoredPosition.x = 0f;
			resumeRect.anchoredPosition = anchoredPosition;
			return;
		}
		int rowCount = SingleInstance<BattleController>.Instance.levelMods.Count + primaryChallengeRows;
		if (rowCount > 3)
		{
			// For example, 4 mods plus a primary give 5 rows, so the shift is (5 − 3) × −215 =
			// −430. With 3 rows or fewer, the buttons stay in place.
			int buttonShift = (rowCount - 3) * -215;
			btn_resume.GetComponent<RectTransform>().anchoredPosition += new Vector2(0f, buttonShift);
			btn_quit.GetComponent<RectTransform>().anchoredPosition += new Vector2(0f, buttonShift);
			btn_revive.GetComponent<RectTransform>().anchoredPosition += new Vector2(0f, buttonShift);
		}
	}

	public void UpdateChallenges()
	{
		// Only a primary challenge that is assigned and shown is refreshed.
		if (!(primaryChallenge == null) && primaryChallenge.gameObject.activeSelf)
		{
			primaryChallenge.UpdateInfo();
		}
	}

	private void Show()
	{
		foreground.SetActive(value: true);
		background.SetActive(value: true);
		UpdateChallenges();
	}

	private void Hide()
	{
		foreground.SetActive(value: false);
		background.SetActive(value: false);
	}

	public void ResumeGame()
	{
		// Hide is invoked by name after 0.02 s, so the string must match the method name.
		// UnpauseBattle runs first.
		Invoke("Hide", 0.02f);
		SingleInstance<BattleController>.Instance.UnpauseBattle();
	}

	public void BackToMenu()
	{
		Hide();
		// DidQuit reports true after either BackToMenu or BackToMap, which act identically.
		didQuit = true;
		SingleInstance<BattleController>.Instance.LoseBattleAndNoRevive();
	}

	public void BackToMap()
	{
		Hide();
		didQuit = true;
		SingleInstance<BattleController>.Instance.LoseBattleAndNoRevive();
	}

	public void ShowReviveButton()
	{
		// The revive layout shows only Revive, and ReviveHeroes restores Quit and Resume.
		btn_revive.SetActive(value: true);
		btn_quit.SetActive(value: false);
		btn_resume.SetActive(value: false);
	}

	public void ReviveHeroes()
	{
		btn_revive.SetActive(value: false);
		btn_quit.SetActive(value: true);
		btn_resume.SetActive(value: true);
		ResumeGame();
		// The revive coroutine is hosted on BattleController, so it follows that object's lifetime
		// rather than this panel's.
		SingleInstance<BattleController>.Instance.StartCoroutine(SingleInstance<BattleController>.Instance.ReviveHeroInSitu());
	}
}
