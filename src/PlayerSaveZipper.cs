using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Packs the sections of the current player's save for upload as user data: each section's JSON,
/// gzip-compressed and Base64-encoded in a small JSON object, under the same keys
/// PlayerSave.ConvertToJson uses. Being JSON, a zipped section read as a plain one (as
/// PlayFabManager.GetPlayerDataFromJson first does) gives a default section instead of an error.
/// </summary>
public class PlayerSaveZipper
{
    [Serializable]
    private class ZippedSection
    {
        public string zip;
    }

    private PlayerSave Save => Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave;

    public string ZipBasicData() { return Zip(Save.basicData); }
    public string ZipItemsData() { return Zip(Save.itemsData); }
    public string ZipHeroData() { return Zip(Save.heroData); }
    public string ZipUpData() { return Zip(Save.upData); }
    public string ZipMapData() { return Zip(Save.mapData); }
    public string ZipTutorialData() { return Zip(Save.tutorialData); }
    public string ZipQuestBasicData() { return Zip(Save.questBasic); }
    public string ZipQuestProgressData() { return Zip(Save.questProgress); }
    public string ZipZombieData() { return Zip(Save.zombieData); }

    /// <summary>
    /// Every section, keyed as in PlayerSave.ConvertToJson.
    /// </summary>
    public Dictionary<string, string> GetZip()
    {
        return new Dictionary<string, string>
        {
            { PlayerSave.basicDataKey, ZipBasicData() },
            { PlayerSave.itemsDataKey, ZipItemsData() },
            { PlayerSave.heroDataKey, ZipHeroData() },
            { PlayerSave.upDataKey, ZipUpData() },
            { PlayerSave.mapDataKey, ZipMapData() },
            { PlayerSave.tutorialDataKey, ZipTutorialData() },
            { PlayerSave.questBasicDataKey, ZipQuestBasicData() },
            { PlayerSave.questProgressDataKey, ZipQuestProgressData() },
            { PlayerSave.zombieDataKey, ZipZombieData() },
        };
    }

    /// <summary>
    /// Writes every section found in data, zipped or plain JSON, over the matching section of the
    /// current save: the caller reads only some sections as plain JSON and leaves the rest to this.
    /// Returns false when a section cannot be read.
    /// </summary>
    public bool UnZip(Dictionary<string, UserDataRecord> data)
    {
        PlayerSave save = Save;
        var sections = new Dictionary<string, object>
        {
            { PlayerSave.basicDataKey, save.basicData },
            { PlayerSave.itemsDataKey, save.itemsData },
            { PlayerSave.heroDataKey, save.heroData },
            { PlayerSave.upDataKey, save.upData },
            { PlayerSave.mapDataKey, save.mapData },
            { PlayerSave.tutorialDataKey, save.tutorialData },
            { PlayerSave.questBasicDataKey, save.questBasic },
            { PlayerSave.questProgressDataKey, save.questProgress },
            { PlayerSave.zombieDataKey, save.zombieData },
        };
        foreach (var section in sections)
        {
            UserDataRecord record;
            if (!data.TryGetValue(section.Key, out record) || record == null || string.IsNullOrEmpty(record.Value))
                continue;
            string json;
            if (!TryUnzip(record.Value, out json))
                json = record.Value;
            try
            {
                JsonUtility.FromJsonOverwrite(json, section.Value);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
        return true;
    }

    public static string Zip(object section)
    {
        byte[] raw = Encoding.UTF8.GetBytes(JsonUtility.ToJson(section));
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
                gzip.Write(raw, 0, raw.Length);
            return JsonUtility.ToJson(new ZippedSection { zip = Convert.ToBase64String(output.ToArray()) });
        }
    }

    /// <summary>
    /// False when value is not a zipped section, as for plain JSON.
    /// </summary>
    public static bool TryUnzip(string value, out string json)
    {
        json = null;
        try
        {
            ZippedSection section = JsonUtility.FromJson<ZippedSection>(value);
            if (section == null || string.IsNullOrEmpty(section.zip))
                return false;
            byte[] zipped = Convert.FromBase64String(section.zip);
            using (var input = new GZipStream(new MemoryStream(zipped), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8))
                json = reader.ReadToEnd();
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
        catch (FormatException)
        {
            return false;
        }
        catch (InvalidDataException)
        {
            return false;
        }
    }
}
