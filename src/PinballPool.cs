/*
 * Creates pinball objects from prefabs and keeps a name-to-prefab cache so each prefab found by
 * name is loaded from Resources once. Spawn works out which prefab to use, creates the object
 * through BattleController's gameObjectPool, falls back to plain instantiation if that call
 * throws, then activates the object and initialises its PinballGameLogic with the same parameters.
 * Add puts an instance to sleep, hides it and parents it under this object. CollectAll empties the
 * cache and destroys the pinballs found in the scene. IsUsable only reports the flag that
 * TogglePool sets.
 */
using System.Collections.Generic;
using UnityEngine;

public class PinballPool : Singleton<PinballPool>
{
    protected bool initialized = false;
    private PinballDatabase pinballDatabase = null;

    private bool usable = false;
    private Dictionary<string, GameObject> prefabDictionary = new Dictionary<string, GameObject>(10);

    protected PinballPool() {}

    private int amount = 1;

    public bool IsUsable
    {
        get
        {
            return usable;
        }
    }

    public void TogglePool(bool result)
    {
        usable = result;
    }

    public void Add(GameObject instance)
    {
        instance.GetComponent<Rigidbody>().Sleep();
        instance.transform.SetParent(transform);
        instance.SetActive(false);
    }

    public GameObject Spawn(string _name)
    {
        SpawnPinballParam param = new SpawnPinballParam 
        {
            name = _name
        };
        return Spawn(param);
    }

    /// <summary>
    /// An explicit param.prefab wins over the name. Otherwise the cache is checked, then
    /// "Prefabs/Items/pinball_{name}" is loaded; the name "fire" loads
    /// "Prefabs/Items/pinball_fire". Only loads that succeed are cached, so a missing prefab is
    /// looked up again on every call. A null or empty name with no prefab returns null.
    /// </summary>
    public GameObject Spawn(SpawnPinballParam param)
    {
        GameObject prefab = null;
        if (param.prefab != null)
        {
            prefab = param.prefab;
        }
        else if (!string.IsNullOrEmpty(param.name) && !prefabDictionary.TryGetValue(param.name, out prefab))
        {
            prefab = Resources.Load<GameObject>(string.Format("Prefabs/Items/pinball_{0}", param.name));
            if(prefab != null)
            {
                prefabDictionary.Add(param.name, prefab);
            }
        }

        if (prefab == null)
        {
            return null;
        }
        else
        {
            GameObject instance = null;
            // Any exception from the pooled spawn falls back to Object.Instantiate, which has the
            // same position and prefab rotation.
            try
            {
                instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(prefab, param.position, prefab.transform.rotation);
            }
            catch (System.Exception)
            {
                instance = GameObject.Instantiate(prefab, param.position, prefab.transform.rotation);
            }

            instance.SetActive(true);
            // The prefab must carry a PinballGameLogic component, because Init is called on the
            // result of GetComponent.
            PinballGameLogic logic = instance.GetComponent<PinballGameLogic>();
            logic.Init(param);
            return instance;
        }
    }
    
    public void Clear()
    {
    }

    public void CollectAll()
    {
        // Clearing the cache makes the next Spawn by name reload from Resources. FindObjectsOfType
        // returns only active objects, so instances hidden by Add are not destroyed here.
        prefabDictionary.Clear();

        PinballGameLogic[] pinballGameLogics = GameObject.FindObjectsOfType<PinballGameLogic>();
        foreach (PinballGameLogic logic in pinballGameLogics)
        {
            GameObject.Destroy(logic.gameObject);
        }
    }
}
