/*
 * Keeps a running damage total for each source name while counting is on, and draws the top
 * entries as an overlay in debug builds. Zombie-damage events feed CountDamage. CountDamage adds
 * to a per-name total and, at most once every three seconds, reorders the totals by damage. Update
 * runs a battle clock that the DPS view divides by. The battle-over event stops counting but
 * leaves the overlay up, so StartCounting must run before any damage is recorded.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageCounter : Singleton<DamageCounter> {

	public enum DataMode {
		totalDamage,
		dps
	}

	/// <summary>
	/// Source names are cut to 40 characters, so two names that match in their first 40 characters
	/// share one total.
	/// </summary>
	const int DAMAGE_SOURCE_NAME_LENGTH_MAX = 40;
	const int GUI_DAMAGE_DATA_AMOUNT = 8;

	public DataMode dataMode = DataMode.dps;
	public bool isCounting;
	public bool showResult;

	float timer;
	float lastSortDamageOrderTime;

	struct DamageData {
		public string source;
		public int damage;
	}

	Dictionary<string, int> damageDictionary = new Dictionary<string, int>(50);
	List<DamageData> damageList = new List<DamageData>(50);

	void OnEnable() {
		DamagableZombieLogic.OnZombieDamaged += DamagableZombieLogic_OnZombieDamaged;
		BattleController.OnBattleOver += BattleController_OnBattleOver;
	}

	void OnDisable() {
		DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;
		BattleController.OnBattleOver -= BattleController_OnBattleOver;
	}

	void Update () {
		if (!isCounting) {
			return;
		}
		BattleController bc = SingleInstance<BattleController>.Instance;
		// The clock starts only after some damage is recorded. It also pauses outside the in-stage
		// state, while paused and during cinematics, so DPS covers only active fighting time.
		if (damageDictionary.Count > 0 && bc.CurrentBattleState == BattleController.State.inStage && !bc.GamePaused && !bc.InCinematic) {
			timer += Time.deltaTime;
		}
	}

	public void StartCounting() {
		isCounting = true;
		// Resetting the sort clock here means the first reorder happens on the first hit that
		// lands more than three seconds later.
		lastSortDamageOrderTime = Time.time;
		showResult = true;
	}

	public void StopCounting() {
		isCounting = false;
	}

	public void Clear() {
		damageDictionary.Clear();
		timer = 0;
	}
	
	public void CountDamage(CalculatedDamageData damageData) {
		if (!isCounting) {
			return;
		}
		// Damage with a null source is filed under "none".
		string args = (damageData.source != null) ? damageData.source.name : "none";
		if (args.Length > DAMAGE_SOURCE_NAME_LENGTH_MAX) {
			args = args.Substring(0, DAMAGE_SOURCE_NAME_LENGTH_MAX);
		}
		int value = 0;
		if (damageDictionary.TryGetValue(args, out value)) {
			damageDictionary[args] = value + damageData.damage;

		} else {
			damageDictionary.Add(args, damageData.damage);
		}

		// sort
		if (Time.time - lastSortDamageOrderTime > 3) {
			lastSortDamageOrderTime = Time.time;
			// This copies the totals out, sorts them by descending damage and refills the
			// dictionary in that order, since OnGUI enumerates the dictionary and draws at most
			// eight rows. Example: totals A=50 and B=200 are re-added as B, then A.
			damageList.Clear();
			foreach (var kvp in damageDictionary) {
				damageList.Add(new DamageData() {
					source = kvp.Key,
					damage = kvp.Value
				});
			}
			damageList.Sort((DamageData d1, DamageData d2) => {
				return d2.damage.CompareTo(d1.damage);
			});
			damageDictionary.Clear();
			foreach (var damageData2 in damageList) {
				damageDictionary.Add(damageData2.source, damageData2.damage);
			}
		}
	}

	void DamagableZombieLogic_OnZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageData) {
		if (!isCounting) {
			return;
		}
		CountDamage(damageData);
	}

	void BattleController_OnBattleOver(int arg1, bool arg2) {
		StopCounting();
	}

	void OnGUI() {
				if (!showResult || !Debug.isDebugBuild) {
			return;
		}
		// Sizes scale with screen height against 450 pixels. At 900 pixels guiScale is 2, so rows
		// are 30 high with font size 14, drawn in the right half of the screen.
		float guiScale = Screen.height / 450f;
		float height = 15 * guiScale;
		GUI.skin.box.fontSize = Mathf.CeilToInt(7 * guiScale);

		GUILayout.BeginArea(new Rect(Screen.width / 2f + 5, 50, Screen.width / 2f - 10, Screen.height));
		GUILayout.Space(10 * guiScale);
		int i = 0;
		foreach (KeyValuePair<string, int> kvp in damageDictionary) {
			int damage = kvp.Value;
			if (dataMode == DataMode.dps) {
				float t = timer;
				// The one-second floor limits early readings: 250 damage after 0.4 s shows 250,
				// while after 10 s it shows 25.
				t = Mathf.Max(1, t);
				damage = Mathf.RoundToInt(damage / t);
			}
			GUILayout.Box(string.Format("{0}  {1}", kvp.Key, damage), GUILayout.Height(height));

			i++;
			if (i >= GUI_DAMAGE_DATA_AMOUNT) {
				break;
			}
		}
		GUILayout.EndArea();
	}
}
