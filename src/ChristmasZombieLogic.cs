using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This is a component for regular zombies' chistmass event, all regular zombie
/// should be able to wear christmass hat.
/// 
/// The instance holds reference for a christmass hat instance that should be instantiated
/// along with this component.
/// 
/// The component destroys itself if the zombie doesn't hold reference to a hat bone.
/// Boss zombies are excluded.
/// </summary>
public class ChristmasZombieLogic : MonoBehaviour, IDeath
{
    /// <summary>
    /// Resources path; the prefab must sit under a Resources folder at this path.
    /// </summary>
    const string hat_prefabPath = "Prefabs/Update/Xmas/prop_xmas_hat";

    static GameObject hat_prefab;

    GameObject hat_instance;

    /// <summary>
    /// Disabling the zombie removes this component, so a pooled zombie comes back without the hat
    /// logic.
    /// </summary>
    void OnDisable()
    {
        ClearHat();

        Destroy(this);
    }

    // Use this for initialization
    void Start()
    {
        GenericCharacterBody body = GetComponent<GenericCharacterBody>();

        if (body == null || body.hat == null)
        {
            Destroy(this);
            return;
        }

        if (hat_prefab == null)
        {
            hat_prefab = Resources.Load<GameObject>(hat_prefabPath);
        }

        // This is to prevent for extrude GameObject allocation.
        BattleController.Instance.gameObjectPool.PushToPoolDictionary(new PooledObject(hat_prefab, 10));

        hat_instance = BattleController.Instance.gameObjectPool.Spawn(hat_prefab, body.hat.position, Quaternion.identity, body.hat);
        hat_instance.transform.localRotation = hat_prefab.transform.localRotation;
        hat_instance.transform.localScale = Vector3.one;

        ZA_Manager zac = GetComponent<ZA_Manager>();

        if (zac != null)
        {
            // Removes the zombie's other attachments so they do not overlap the hat.
            zac.clearAttachments();
        }
    }

    public static bool CanZombieWearHat(ZombieLogic zombieLogic)
    {
        if (zombieLogic == null)
        {
            return false;
        }
        if (!zombieLogic.CompareTag(GlobalSettings.tag_zombie))
        {
            return false;
        }
        GenericCharacterBody body = zombieLogic.GetComponent<GenericCharacterBody>();
        if (body == null || body.hat == null)
        {
            return false;
        }
        if (zombieLogic.isBoss)
        {
            return false;
        }
        // Only these zombie names can wear hats; the spelling must match zombieName exactly.
        switch (zombieLogic.zombieName)
        {
            case "Farmer":
            case "Male":
            case "Boy":
            case "Ranger":
            case "Warrior01":
                return true;
        }
        return false;
    }

    void ClearHat()
    {
        if (hat_instance != null)
        {
            try
            {
                BattleController.Instance.gameObjectPool.AddObjectToPool(hat_instance);
            } catch
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.LOW))
                {
                    Debug.LogErrorFormat("Failed to remove hat instance from {0}", this.name);
                }
            }
            hat_instance = null;
        }
    }

    void IDeath.OnDeath(int deadWay, bool random)
    {
        if (hat_instance != null)
        {
            // The hat is detached first so it survives the zombie's body and can play its own
            // break and drop.
            hat_instance.transform.SetParent(null);
            hat_instance.GetComponent<IDeath>().OnDeath(0, true);
            hat_instance = null;
        }
    }

    void IDeath.OnDisappear()
    {
    }
}
