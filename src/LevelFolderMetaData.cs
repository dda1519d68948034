using System;

/// <summary>
/// One folder of the level editor window's folder list (LevelEditorWindowData).
/// </summary>
[Serializable]
public class LevelFolderMetaData
{
}
