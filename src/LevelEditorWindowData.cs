/*
 * Asset holding the level editor's folder list, stored at the fixed path below.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelEditorWindowData : ScriptableObject 
{
	public static string path = "Assets/ZombieRollerZ/Data/LevelEditorData.asset";
	public List<LevelFolderMetaData> folderList;
}
