/*
 * Tracks which honor badges each player holds, using a JSON value from PlayFab title data.
 * HonorBadgeManager.Initialize parses that JSON into PlayerHonorData. Its Init then turns each raw
 * comma-separated string into a SinglePlayerData keyed by player ID. The query methods return
 * nothing until Initialize has run. Monthly leaderboard badges carry a year and month in their ID,
 * which the description and age methods read back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerHonorData
{
	/// <summary>
	/// JsonUtility does not serialize dictionaries, so dataDictionary is filled only by Init from
	/// this list.
	/// </summary>
	public List<string> dataRawList;
	public Dictionary<string, PlayerHonorData.SinglePlayerData> dataDictionary;

	public PlayerHonorData()
	{
		this.dataRawList = new List<string>();
		this.dataDictionary = new Dictionary<string, PlayerHonorData.SinglePlayerData>(5);
	}

	public void Init()
	{
		// Rebuilds the dictionary on each call. Empty entries are skipped, and for a repeated
		// player ID the first entry wins.
		this.dataDictionary = new Dictionary<string, PlayerHonorData.SinglePlayerData>(this.dataRawList.Count);
		int playerCount = 0;
		foreach (string rawEntry in this.dataRawList)
		{
			if (!string.IsNullOrEmpty(rawEntry))
			{
				PlayerHonorData.SinglePlayerData singlePlayerData = new PlayerHonorData.SinglePlayerData();
				singlePlayerData.Init(rawEntry);
				if (!this.dataDictionary.ContainsKey(singlePlayerData.playfabId))
				{
					playerCount++;
					this.dataDictionary.Add(singlePlayerData.playfabId, singlePlayerData);
				}
			}
		}
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
		{
			Debug.LogFormat("Honor Badge Manager is initialized. There are {0} players with badges.", new object[]
			{
				playerCount
			});
		}
	}

	[Serializable]
	public class SinglePlayerData
	{
		/// <summary>
		/// Both fields are filled by Init from the raw string instead of being serialized.
		/// </summary>
		[NonSerialized]
		public string playfabId;

		[NonSerialized]
		public List<string> badgeIds = new List<string>(3);

		public int BadgeAmount
		{
			get
			{
				return (this.badgeIds != null) ? this.badgeIds.Count : 0;
			}
		}

		/// <summary>
		/// Splits on commas: the first part is the player ID, and the remaining non-empty parts are
		/// badges stored in reverse order. For example, "p1,a,,b" gives ID p1 and badges [b, a].
		/// </summary>
		public void Init(string rawData)
		{
			if (!string.IsNullOrEmpty(rawData))
			{
				try
				{
					string[] parts = rawData.Split(new char[]
					{
						','
					});
					for (int i = 0; i < parts.Length; i++)
					{
						if (i == 0)
						{
							this.playfabId = parts[0];
						}
						else if (!string.IsNullOrEmpty(parts[i]))
						{
							this.badgeIds.Add(parts[i]);
						}
					}
					this.badgeIds.Reverse();
				}
				catch
				{
					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
					{
						Debug.LogErrorFormat("Failed to get splitted badge id from badge id text: {0}", new object[]
						{
							rawData
						});
					}
				}
			}
		}
	}
}

public class HonorBadgeManager
{
	public const string KEY = "HonorBadges";

	private bool initilized;

	private PlayerHonorData playerHonorData;

	public void Initialize(string titleData)
	{
		try
		{
			// A null result and a parse error both fall back to an empty PlayerHonorData.
			this.playerHonorData = JsonUtility.FromJson<PlayerHonorData>(titleData) ?? new PlayerHonorData();
		}
		catch (Exception exception)
		{
			this.playerHonorData = new PlayerHonorData();
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
			{
				Debug.LogErrorFormat("Failed to parse player honor data from title data. Exception: {0}", new object[]
				{
					exception
				});
			}
		}
		this.playerHonorData.Init();
		// Set only after Init, so the getters below return 0 or nothing until the dictionary is
		// built.
		this.initilized = true;
	}

	public int GetBadgeAmountOfPlayer(string playerId)
	{
		if (!this.initilized)
		{
			return 0;
		}
		int result = 0;
		PlayerHonorData.SinglePlayerData singlePlayerData;
		if (this.playerHonorData.dataDictionary.TryGetValue(playerId, out singlePlayerData))
		{
			result = singlePlayerData.BadgeAmount;
		}
		return result;
	}

	public IEnumerable<string> GetBadgesOfPlayer(string playerId)
	{
		if (!this.initilized)
		{
			yield break;
		}
		// Yields the player's badges in stored order on the first pass and stops; unknown players
		// yield nothing.
		for (int i = 0; i < this.playerHonorData.dataDictionary.Count; i++)
		{
			PlayerHonorData.SinglePlayerData singlePlayerData;
			if (this.playerHonorData.dataDictionary.TryGetValue(playerId, out singlePlayerData))
			{
				foreach (string badgeId in singlePlayerData.badgeIds)
				{
					yield return badgeId;
				}
				yield break;
			}
		}
		yield break;
	}

	public string GetBadgeDescription(string badgeId)
	{
		TextDatabase instance = Singleton<TextDatabase>.Instance;
		string result = string.Empty;
		// A text entry keyed by the badge ID plus "_d" takes priority over the generated
		// descriptions below.
		string key = badgeId + "_d";
		if (instance.uielementDict.TryGetValue(key, out result))
		{
			return result;
		}
		if (CustomMethods.ContainsString(badgeId, "UI_monthlyleaderboard_", StringComparison.OrdinalIgnoreCase))
		{
			string year = "2019";
			string month = "1";
			try
			{
				// Expects the rest of the ID as year_month. If it cannot be split that way, the
				// defaults above are kept and the error is logged.
				string yearAndMonth = badgeId.Remove(0, "UI_monthlyleaderboard_".Length);
				string[] parts = yearAndMonth.Split(new char[]
				{
					'_'
				});
				year = parts[0];
				month = parts[1];
			}
			catch (Exception exception)
			{
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
				{
					Debug.LogErrorFormat("Failed to get year and month from the badge id {0}. Use 2019 and 1 instead. Exception: {1}", new object[]
					{
						badgeId,
						exception
					});
				}
			}
			string descriptionFormat = instance.uielementData.honorbadge_survivalMonthly_d;
			try
			{
				// The format receives month as {0} and year as {1}. A malformed format string
				// falls back to the unknown-badge text.
				result = string.Format(descriptionFormat, month, year);
			}
			catch (Exception)
			{
				result = instance.uielementData.honorbadge_unknown_d;
			}
		}
		else
		{
			result = instance.uielementData.honorbadge_unknown_d;
		}
		return result;
	}

	public int badgeAgeInMonths(string badgeId)
	{
		// 9999 is returned for IDs that are not monthly leaderboard badges, or whose year or month
		// does not parse as an integer.
		int badgeMonth = 9999;
		if (CustomMethods.ContainsString(badgeId, "UI_monthlyleaderboard_", StringComparison.OrdinalIgnoreCase))
		{
			string yearText = "2019";
			string monthText = "1";
			try
			{
				string yearAndMonth = badgeId.Remove(0, "UI_monthlyleaderboard_".Length);
				string[] parts = yearAndMonth.Split(new char[]
				{
					'_'
				});
				yearText = parts[0];
				monthText = parts[1];
				int year;
				if (!int.TryParse(yearText, out year))
				{
					return 9999;
				}
				int month;
				if (!int.TryParse(monthText, out month))
				{
					return 9999;
				}
				// Counts months from January 1970 so that two months can be subtracted: year Y,
				// month M gives (Y - 1970) * 12 + M.
				badgeMonth = (year - 1970) * 12 + month;
			}
			catch (Exception)
			{
				return 9999;
			}
		}
		else
		{
			return 9999;
		}
		// currentServerTime is added to the 1970 epoch, so the result is the number of whole
		// months between the badge's month and the server's. A badge from the current server month
		// is 0 months old, and one from the month before is 1.
		DateTime dateTime = new DateTime(1970, 1, 1) + Singleton<PlayFabManager>.Instance.currentServerTime;
		return (dateTime.Year - 1970) * 12 + dateTime.Month - badgeMonth;
	}
}
