/*
 * Saves and loads the player's save and a separate meta-info object as JSON files in the
 * persistent data folder, with the platform name in each file name so each platform keeps its own
 * pair. Both loaders first write a default file when none exists, then read the file back and fall
 * back to a fresh object when the text is empty. LoadMeta also swallows parse errors, picks a
 * language from the system language once per meta object, and derives loginMethod from the two
 * account flags. The language flag is set only on the returned object, so it is kept only if the
 * caller saves it.
 */
using System;

using UnityEngine;
using System.IO;

public static class PlayerSaveIO
{
    // player
    private static string path_meta = string.Format ("{0}/player_meta_{1}.json", Application.persistentDataPath, Application.platform);
    private static string path = string.Format ("{0}/playersave_{1}.json", Application.persistentDataPath, Application.platform);

    /// <summary>
    /// Writes the default save to disk at once, so Load can read the new file back through the same
    /// path as an existing one.
    /// </summary>
    public static PlayerSave CreateNewSave ()
    {
        if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.HIGH)) {
            Debug.Log ("Create a new player save");
        }
        PlayerSave save = new PlayerSave ();

        Save (save);

        return save;
    }

    /// <summary>
    /// Failures are logged rather than thrown, so callers keep running when the file is locked or
    /// unwritable.
    /// </summary>
    public static void DeleteMetaInfo () {
        try {
            File.Delete (path_meta);
        } catch (Exception ex) {
            if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.HIGH)) {
                Debug.LogError ("Failed to delete player meta save. Error: " + ex);
            }
        }
    }

    public static void DeleteSave () {
        try {
            File.Delete (path);
        } catch (Exception ex) {
            if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.HIGH)) {
                Debug.LogError ("Failed to delete player save. Error: " + ex);
            }
        }
    }

    public static void Save (PlayerSave playerSave)
    {
        JsonIO.ExportObjectToJsonFile (playerSave, path, true);
    }

    public static void Save (PlayerMetaInfo metaInfo) {
        JsonIO.ExportObjectToJsonFile (metaInfo, path_meta, true);
    }

    public static PlayerMetaInfo LoadMeta () {
        PlayerMetaInfo info = null;

        // A missing file gets a default object written first; execution then falls through and
        // reads that file back like any other.
        FileInfo playerSaveMetaFile = new FileInfo (path_meta);
        if (!playerSaveMetaFile.Exists) {
            if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.PLAYER, DebugLogUtility.Degree.HIGH)) {
                Debug.Log ("Create a new player meta info file");
            }
            info = new PlayerMetaInfo ();
            Save (info);
        }

        var jsonStr = JsonIO.ImportJsonFromFile (path_meta);

        if (!string.IsNullOrEmpty (jsonStr)) {
            try {
                // JsonUtility throws ArgumentException on malformed JSON; info then keeps its
                // earlier value, the fresh default or null, and null is replaced below.
                info = JsonUtility.FromJson<PlayerMetaInfo> (jsonStr);
            } catch (ArgumentException) {
            }
        }

        if (info == null) {
            info = new PlayerMetaInfo ();
        }

        // Runs only while autoAssignedLanguage is false, so a language the player picks later is
        // not overwritten by the system language.
        if (!info.autoAssignedLanguage) {
            info.autoAssignedLanguage = true;
            switch (Application.systemLanguage) {
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                    info.language = Language.zhCN;
                    break;
                case SystemLanguage.ChineseTraditional:
                    info.language = Language.zhTW;
                    break;
                case SystemLanguage.English:
                    info.language = Language.enUS;
                    break;
                case SystemLanguage.French:
                    info.language = Language.fr;
                    break;
                case SystemLanguage.German:
                    info.language = Language.de;
                    break;
                case SystemLanguage.Spanish:
                    info.language = Language.es;
                    break;
                case SystemLanguage.Japanese:
                    info.language = Language.ja;
                    break;
                case SystemLanguage.Russian:
                    info.language = Language.ru;
                    break;
                case SystemLanguage.Thai:
                    info.language = Language.th;
                    break;

                case SystemLanguage.Portuguese:
                    info.language = Language.ptPT;
                    break;
                // Any system language not listed above, for example Italian, falls back to enUS.
                default:
                    info.language = Language.enUS;
                    break;
            }
        }

        // A social account takes precedence over a device id when both flags are set; with neither
        // set, loginMethod keeps its loaded value.
        if (info.useSocialAccount) {
            info.loginMethod = PlayerMetaInfo.LoginMethod.nativeSocial;
        } else if (info.useDeviceId) {
            info.loginMethod = PlayerMetaInfo.LoginMethod.deviceId;
        }

        return info;
    }
    public static PlayerSave Load ()
    {
        PlayerSave playerSave = null;

        FileInfo playerSaveFile = new FileInfo (path);
        if (!playerSaveFile.Exists) {
            // The returned save is discarded; the file it wrote is read back below.
            CreateNewSave ();
        }

        var jsonStr = JsonIO.ImportJsonFromFile (path);

        if (!string.IsNullOrEmpty (jsonStr)) {
            // Unlike LoadMeta, parse errors are not caught here, so malformed save text throws out
            // of Load.
            playerSave = JsonUtility.FromJson<PlayerSave> (jsonStr);
        }

        if (playerSave == null) {
            playerSave = new PlayerSave ();
        }

        var jsonFromFile = File.ReadAllText(path);

        return playerSave;
    }
}
