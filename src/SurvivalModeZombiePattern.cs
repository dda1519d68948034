/*
 * Describes a zombie formation on a grid with a spawn weight and a leader chance. Initialize must
 * run before Formation or currentWeight is read: it resets the weight and builds the formation
 * from the non-empty points, centred on x, with z flipped and sorted. Unit decides when an entry
 * may spawn and at which tier.
 */
using System.Collections.Generic;
using UnityEngine;

public class SurvivalModeZombiePattern : ScriptableObject {
	public int minTier;
	[Header("Leader")]
	public float baseSpawnLeaderRate;
	public float spawnLeaderRateIncrement = 0.01f;
	public int width = 6;
	public List<Point> points;
	[System.Serializable]
	public class Point {
		public IntVector2 coordinate;
		public Unit unit;

		public bool IsPointEmpty {
			get {
				return (string.IsNullOrEmpty(unit.zombieName));
			}
		}
	}
	[System.Serializable]
	public struct Unit {
		public string zombieName;
		public int min_tier;
		public int t2_threshold;
		public int t3_threshold;
		public ElementType element;
		//Whether this zombie is a part of random movable pattern
		public bool randomDirection;
		public bool disableSequencePattern;
		public bool disableFormationPattern;
		public string param_1;
		public bool canBecomeLeader;

		public bool CanSpawn(int tierDifficulty) {
			return min_tier <= tierDifficulty;
		}

		public int GetTier(int tierDifficulty) {
			// A threshold of 0 turns that tier off. With t2 set to 3, t3 set to 0 and a difficulty
			// of 5, the result is 2.
			if (t3_threshold > 0 && t3_threshold <= tierDifficulty) {
				return 3;
			} else if (t2_threshold > 0 && t2_threshold <= tierDifficulty) {
				return 2;
			} else {
				return 1;
			}
		}
	}

	public SurvivalModeSpawnerAttribute spawnAttribute;

	List<Point> formation;

	float weight;

	public float SpawnLeaderRate {
		get {
			// Grows linearly with the survival tier: base 0.05, increment 0.01 and tier 4 give
			// 0.08.
			return baseSpawnLeaderRate + (spawnLeaderRateIncrement * (Singleton<GlobalGameController>.Instance.currentSurvivalModeTier-1));
		}
	}

	public List<Point> Formation {
		get {
			return formation;
		}
	}

	public float currentWeight {
		get {
			return weight;
		}
		set {
			// Every assignment is clamped to the attribute's weight range.
			weight = Mathf.Clamp(value, spawnAttribute.minWeight, spawnAttribute.maxWeight);
		}
	}

	public void Initialize() {
		weight = spawnAttribute.initWeght;

		// Point is a class, so rewriting these coordinates also changes the matching entries in
		// points.
		formation = points.FindAll(p => !p.IsPointEmpty);
		for (int i = 0; i < formation.Count; i++) {
			IntVector2 newCoordinate = formation [i].coordinate;

			// With width 6, columns 0 to 5 become -3 to 2.
			newCoordinate.x = newCoordinate.x - (width/2);
			newCoordinate.z = newCoordinate.z * (-1);

			formation [i].coordinate = newCoordinate;
		}
		// Orders points by z first, then by x within a row.
		formation.Sort(SortFormation);
	}

	int SortFormation(Point p1, Point p2) {
		if (p1.coordinate.z != p2.coordinate.z) {
			return p1.coordinate.z.CompareTo(p2.coordinate.z);
		}
		return p1.coordinate.x.CompareTo(p2.coordinate.x);
	}
}
