/*
 * Builds an enemy prefab path by joining a folder, a subfolder and the enum's name.
 */
using UnityEngine;

public class EnemyTypeToPrefab
{
	static string folder = "Prefabs/";

	public static string GetAssetPathFromEnemyType(EnemyType type)
	{
		string path = "/Actors/Combined/";
		string address = folder + path + type.ToString();
		return address;
	}
}
