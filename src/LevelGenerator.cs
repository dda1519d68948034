/*
 * Loads a run's level scenes additively and records each one in the ScenesGroup given to the
 * constructor. The level pool is parsed from the configuration file named levelPool and kept in a
 * static field, so every instance shares it. GeneateLevels filters the specified level names, then
 * waits on LoadSingleScene for each in turn; that method checks the name against the pool, loads
 * the scene and advances the loading bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// All the code related to assembly the level 
/// </summary>
public class LevelGenerator
{
	public static string levelSceneFolderPath = "Assets/Resources/Data/Level/Scene/";
	
	public static string levelPoolPath = "Assets/Resources/Data/Level/levelPool.json";
	
	public static string levelDataPrefix = "level_";
	
	public static LevelPool levelPool;

	readonly ScenesGroup sceneGroup;

	public LevelGenerator(ScenesGroup _sceneGroup)
	{

		// Built only while null, so a failed load is retried by the next instance.
		if (levelPool == null) levelPool = InitLevelPool();
		sceneGroup = _sceneGroup;

	}

	/// <summary>
	/// Init the level pool
	/// </summary>
	/// <returns>Null when the creation fail.</returns>
	public static LevelPool InitLevelPool()
	{
		LevelPool levelPool = null;
		// A missing or empty file logs an error and returns null; a parse failure is logged by
		// JsonIO.Deserialization, which returns default.
		string json = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("levelPool");
		if (!string.IsNullOrEmpty(json))
        {
            levelPool = JsonIO.Deserialization<LevelPool>(json);
        }
        else
        {
            Debug.LogError("Failed to initialize level pool. Error: there is some issue loading data file.");
        }

		return levelPool;
	}


	/// <summary>
	/// Generate linear-level pattern
	/// generate from the selected file
	/// </summary>
	/// <returns></returns>
	public IEnumerator GeneateLevels(DynamicLevelGenerationData _dynamicLevelData)
	{
		// ====================== Load specified levels ====================== 
		int stageAmount = _dynamicLevelData.fixedLevelAmount;
		// This only guards against a zero or negative amount; the number of levels actually loaded
		// is taken from the filtered list below.
		if (stageAmount <= 0)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
				Debug.LogError("Level nums can't be equal or less than zero");
			yield break;
		}
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
			Debug.Log(string.Format("try generate {0} levels", stageAmount));

		// ====================== Loading the scene of each level ======================

		List<string> levelDatas = new List<string>(stageAmount);

		for (int i = 0; i < _dynamicLevelData.SpecifiedLevels.Count; i++)
		{
			SpecifiedLevelData specifiedLevel = _dynamicLevelData.SpecifiedLevels[i];
			// Elite and solo runs skip levels flagged ignoredInEliteMode.
			if ((SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo) && specifiedLevel.ignoredInEliteMode)
				continue;

			// These three prologue levels are dropped when the current player should not play the
			// prologue.
			if(!Singleton<GlobalGameController>.Instance.CurrentPlayer.ShouldPlayPrologueLevel && (specifiedLevel.name.Equals("Prologue_Ultimate_01") || specifiedLevel.name.Equals("Pre_prologue_0_0") || specifiedLevel.name.Equals("Prologue_2ndGen")))
				continue;
			levelDatas.Add(specifiedLevel.name);
		}
		stageAmount = levelDatas.Count;
		for (int i = 0; i < levelDatas.Count; i++)
		{
			// Each load runs on the BattleController and is awaited, so scenes load one at a time
			// in list order.
			yield return SingleInstance<BattleController>.Instance.StartCoroutine(LoadSingleScene(levelDatas[i], i, stageAmount));
		}
	}

	/// <summary>
	/// Load a single level
	/// Load the level scene
	/// </summary>
	/// <returns></returns>
	IEnumerator LoadSingleScene(string name, int index, int stageAmount)
	{
		// Names missing from the pool log an error and load nothing, and the loading bar is not
		// advanced for them.
		LevelMeta tempLevelData = levelPool.GetLevelData(name);
		if (tempLevelData != null)
		{
			float time = Time.time;
			AsyncOperation sceneLoad = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
			yield return sceneLoad;
			if (sceneLoad.isDone)
			{
				// The scene is fetched by the pool entry's name, so that name must match the scene
				// name loaded above.
				Scene tempLevel = SceneManager.GetSceneByName(tempLevelData.name);
				sceneGroup.Add(tempLevel);
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) 
					Debug.LogFormat("{0} is loaded in {1} seconds: ", tempLevelData.name, (Time.time - time));
				yield return null;
			}
			else
			{
				Debug.Log("Failed to load " + tempLevelData.name);
			}

			if (Singleton<UIGlobalCanvas>.Instance.loadingPage != null)
			{
				// Fills 0.2 to under 0.6: with stageAmount 3, index 0 gives 0.2 + 0.4*1/4 = 0.3
				// and the last, index 2, gives 0.2 + 0.4*3/4 = 0.5.
				Singleton<UIGlobalCanvas>.Instance.loadingPage.UpdateProgress(0.2f + (0.4f*(index + 1)) / (stageAmount + 1));
			}
		}
		else
		{
			Debug.LogError(string.Format("The name of the level {0} is invalid", name));
        }
	}

}
