/*
 * Loads prefabs from Unity Resources using a metadata bundle of names and genres, and caches the
 * non-General ones by name in an instance dictionary. The metadata comes either from configuration
 * text supplied by GlobalGameController or from a JSON file under Assets/Resources/Data. The
 * static bundle field holds it, and UploadPrefabMetaDataBundle writes it back to that file.
 * GetResourcePath turns each entry into a Resources key, and static helpers load, instantiate or
 * locate resources by such keys.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;


public class GlobalGameAssetManager : Singleton<GlobalGameAssetManager> {

    public Dictionary<string, GameObject> prefabs;

    /// <summary>
    /// Shared by every static loader; the LoadPrefab overloads read it from file when it is null.
    /// </summary>
    public static PrefabMetaDataBundle prefabMetaDataBundle;

    /// <summary>
    /// Set once the file has been read, even when the file was empty.
    /// </summary>
    public static bool loadedPrefabMetaBundle = false;

    protected GlobalGameAssetManager() { }

    public static string prefabMetaDataBundlePath
    {
        get
        {
            // This is a file path for JsonIO, not a key for Resources.Load.
            return Path.Combine("Assets/Resources/", "Data");
        }
    }

    public void LoadAllAssets()
    {
        // The returned string is deserialized directly as JSON. When it is empty, the error is
        // logged and the loop below uses whatever bundle the static field already holds.
        string prefab_meta_file = GlobalGameController.Instance.m_Configuration.GetConfigurationFile("prefabs");
        if (!string.IsNullOrEmpty(prefab_meta_file))
        {
            prefabMetaDataBundle = JsonIO.Deserialization<PrefabMetaDataBundle>(prefab_meta_file);
        }
        else
        {
            Debug.LogError("Failed to load global game asset manager's prefab meta data bundle. Error: there is some issue with data file");
        }

        prefabs = new Dictionary<string, GameObject>();
        for (int i = 0; i < prefabMetaDataBundle.bundle.Count; i++)
        {
            PrefabMeta.Data data = prefabMetaDataBundle.bundle[i];
            try
            {
                // General entries are skipped. For the others, a missing resource still adds a
                // null value, which GetPrefab later reports.
                if (data.genre != PrefabsGenre.General)
                {
                    GameObject go = LoadPrefab(data);
                    prefabs.Add(data.name, go);
                }
            }
            catch (System.ArgumentException argumentException)
            {
                // A repeated name makes Dictionary.Add throw, so the first prefab is kept and the
                // duplicate is only logged.
                Debug.LogError(argumentException);
                Debug.LogError(string.Format("Global Game Assets already has {0}", data.name));
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    public static void CopyMaterial(Material source, Material target)
    {
        // Copies only the main texture with its offset and scale; the target's other material
        // settings are left as they were.
        target.mainTexture = source.mainTexture;
        target.mainTextureOffset = source.mainTextureOffset;
        target.mainTextureScale = source.mainTextureScale;
    }

    public static GameObject LoadAndInstantiate(string path)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab != null)
        {
            // Uses the prefab's own stored position and rotation. Null is returned when nothing
            // exists at the path in a Resources folder.
            GameObject inst = Object.Instantiate(prefab, prefab.transform.position, prefab.transform.rotation);
            return inst;
        }

        return null;
    }

    public static GameObject LoadAndInstantiate(string path, Vector3 pos)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab != null)
        {
            GameObject inst = Object.Instantiate(prefab, pos, prefab.transform.rotation);
            return inst;
        }

        return null;
    }

    public static GameObject LoadAndInstantiate(string path, Vector3 pos, Transform parent)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab != null)
        {
            GameObject inst = Object.Instantiate(prefab, pos, prefab.transform.rotation);
            prefab = null;
            // SetParent keeps the world position, so pos is still the world position after
            // parenting.
            inst.transform.SetParent(parent);
            return inst;
        }

        return null;
    }

    public Sprite GetSpriteByPath(string path)
    {
        Sprite s = Resources.Load<Sprite>(path);
        if (s == null)
        {
            Debug.LogError("Failed to load ui sprite. UI Sprites are not intantiated. " + path);
        }

        return s;
    }

    public static void Init()
    {
        // Replaces any bundle already held with an empty one.
        prefabMetaDataBundle = new PrefabMetaDataBundle();
    }

    public static void UploadPrefabMetaDataBundle()
    {
        if (prefabMetaDataBundle == null)
        {
            return;
        }

        JsonIO.ExportObjectToJsonFile(prefabMetaDataBundle, prefabMetaDataBundlePath, true);

        Debug.Log("Updated prefab meda data bundle");
    }

    public static void LoadPrefabMetaDataBundle()
    {
        if (prefabMetaDataBundle == null)
        {
            GlobalGameAssetManager.Init();
        }

        string json_content = JsonIO.ImportJsonFromFile(prefabMetaDataBundlePath);
        // An empty file keeps the bundle already held, which is empty if Init has just run.
        if (json_content.Length > 0)
        {
            prefabMetaDataBundle = JsonIO.Deserialization<PrefabMetaDataBundle>(json_content);
        }

        if (!loadedPrefabMetaBundle)
        {
            loadedPrefabMetaBundle = true;
        }
    }

    public static void ClearPrefabMetaDataBundle()
    {
        if (prefabMetaDataBundle == null)
        {
            return;
        }
        prefabMetaDataBundle.bundle.Clear();
    }

    public static GameObject LoadPrefab(string name)
    {
        if (prefabMetaDataBundle == null)
        {
            LoadPrefabMetaDataBundle();
        }

        // A null result from FindData is logged by the next overload, which then returns null.
        PrefabMeta.Data data = prefabMetaDataBundle.FindData(name);
        return LoadPrefab(data);

    }

    public static GameObject LoadPrefab(PrefabMeta.Data data)
    {
        if (prefabMetaDataBundle == null)
        {
            LoadPrefabMetaDataBundle();
        }

        if (data == null)
        {
            Debug.LogError("Failed to load prefab from meta data");
            return null;
        }

        return LoadPrefab(data.name, data.genre);
    }

    public static GameObject LoadPrefab(string name, PrefabsGenre prefabGenre)
    {
        string path = GetResourcePath(name, prefabGenre);
        // Resources.Load returns null when no prefab exists at the path.
        GameObject prefab = Resources.Load<GameObject>(path);
        return prefab;
    }

    public GameObject GetPrefab(string _name)
    {
        GameObject prefab = null;
        prefabs.TryGetValue(_name, out prefab);
        if (prefab == null)
        {
            Debug.LogError(string.Format("Failed to get prefab of {0}", _name));
        }
        return prefab;
    }

    public static string GetResourcePath(PrefabMeta.Data meta)
    {
        if (meta == null)
        {
            Debug.LogError("Meta file is invalid or null");
            return string.Empty;
        }

        return GetResourcePath(meta.name, meta.genre);
    }

    public static string GetResourcePath(string name, PrefabsGenre prefabGenre)
    {
        string prefabGenreFolderPath;
        // Prop maps to the plural folder Props, and every other genre uses its enum name. For
        // example, Tree as a Prop gives Prefabs/Props/Tree, and as General gives
        // Prefabs/General/Tree.
        if (prefabGenre == PrefabsGenre.Prop)
        {
            prefabGenreFolderPath = string.Format("Props/");
        }
        else
        {
            prefabGenreFolderPath = string.Format("{0}/", prefabGenre);
        }

        return string.Format("Prefabs/{0}{1}", prefabGenreFolderPath, name);
    }

    public static string GetFullPrefabPath(string resourcePath)
    {
        // Turns a Resources key into the asset's file path, so Prefabs/Props/Tree becomes the data
        // path followed by /Resources/Prefabs/Props/Tree.prefab.
        return Application.dataPath + "/Resources/" + resourcePath + ".prefab";
    }
}
