/*
 * Puts costumes on one character and takes them off. Awake looks up the hero's default costume
 * item and records the first child Animator's GameObject as the default skin. EquipCostume, given
 * an id or a Costume, loads the prefab, removes the previous costume, places the new costume logic
 * under this transform and may swap the skin. It then applies materials to renderer groups and
 * moves props to anchors, both matched by string id. In BattleScene it waits until the hero is in
 * the player's hero sequence before running the costume buff, then raises the static
 * onEquippedCostume event. Override skins are cached per costume and toggled on and off; ResetSkin
 * hides them and shows the default skin again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using ZombieRollerz;

public class CostumeHandler : MonoBehaviour
{
    /// <summary>
    /// Renderers that share one material slot; every renderer in a group whose id equals a
    /// MaterialData id gets that material.
    /// </summary>
    [Serializable]
    public struct CostumeRenderer
    {
        public Renderer[] renderers;
        public string id;
    }

    /// <summary>
    /// Named attachment point; any prop whose id equals this id is reparented here.
    /// </summary>
    [Serializable]
    public struct PropAnchor
    {
        public Transform anchor;
        public string id;
    }

    public CostumeRenderer[] costumeRenderers;
    public PropAnchor[] propAnchors;

    /// <summary>
    /// Found in Awake and stays null if the controller is not initialized or the lookup fails.
    /// </summary>
    private Costume defaultCostume;
    /// <summary>
    /// Set together with currentCostumeLogic by EquipCostume and cleared by UnequipCostume.
    /// </summary>
    private Costume currentCostume;
    private CostumeLogic currentCostumeLogic;

    /// <summary>
    /// Used only in Awake to pick the default costume, the first costume item whose HeroId equals
    /// this value.
    /// </summary>
    public int heroId = 10001;
    private GameObject defaultSkin = null;
    /// <summary>
    /// Override skin instances keyed by costume ItemId; each is instantiated once and then only
    /// activated or deactivated, so equipping the same costume again reuses it.
    /// </summary>
    private Dictionary<string, GameObject> overrideSkinDictionary = new Dictionary<string, GameObject>(2);

    public delegate void OnEquippedCostume(CostumeHandler costumeHandler, Costume costume);

    /// <summary>
    /// Static, so one subscription hears every handler; the handler argument tells which character
    /// changed.
    /// </summary>
    static public event OnEquippedCostume onEquippedCostume;

    public Costume CurrentCostume
    {
        get 
        {
            return currentCostume;
        }
    }

    public CostumeLogic CurrentCostumeLogic
    {
        get
        {
            return currentCostumeLogic;
        }
    }

    private void Awake()
    {
        if (GlobalGameController.initialized)
        {
            try
            {
                // Because && short-circuits, the cast to Costume runs only on items whose Type is
                // costume.
                Item item = Singleton<ItemPool>.Instance.items.Find((Item itm) => { return itm.Type == ItemType.costume && ((Costume)itm).HeroId == heroId; });
                defaultCostume = (Costume)item;
            }
            catch
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                {
                    Debug.LogErrorFormat("Failed to find the default costume item of hero <{0}>", heroId);
                }
            }
        }

        // Its GameObject is treated as the default skin, hidden while an override skin is shown.
        Animator animator = GetComponentInChildren<Animator>();
        if (animator != null)
        {
            defaultSkin = animator.gameObject;
        }
        else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
        {
            Debug.LogErrorFormat("Costume handler {0} has some problems. It doesn't have at least 1 animator.");
        }
    }

    private void OnDisable()
    {
        // Re-enabling does not restart the buff; only EquipCostume starts it.
        if (currentCostumeLogic != null)
        {
            currentCostumeLogic.CurrentBuff.Stop();
        }
    }

    public IEnumerator EquipCostume(string costumeId)
    {
        // Compared by ItemId; unlike the Costume overload, this returns without raising
        // onEquippedCostume.
        if (currentCostume != null && costumeId == currentCostume.ItemId)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogErrorFormat("Failed to equip costume <{0}>. It's already equipped", costumeId);
            }
            yield break;
        }

        Item tempItem = Singleton<ItemPool>.Instance.items.Find((Item itm) => { return itm.Type == ItemType.costume && itm.ItemId == costumeId; });
        if (tempItem != null)
        {
            // Yielding on the inner coroutine makes the caller wait for the whole equip, including
            // the battle wait.
            yield return StartCoroutine(EquipCostume((Costume)tempItem));
        }
        else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
        {
            Debug.LogErrorFormat("Failed to equip a unknown costume. The costume <{0}> can not be found.", costumeId);
        }
    }

    public IEnumerator EquipCostume(Costume costume)
    {
        if (costume == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogError("Failed to equip a unknown costume. The costume is null.");
            }
            yield break;
        }
        else if (currentCostume != null && costume == currentCostume)
        {
            if (costume != null && onEquippedCostume != null)
            {
                onEquippedCostume(this, costume);
            }
            yield break;
        }

        // The prefab must be loaded before Prefab is checked; if loading fails, the old costume
        // stays equipped because UnequipCostume has not run yet.
        yield return StartCoroutine(costume.LoadPrefab());

        if (costume.Prefab == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogErrorFormat("Failed to equip the costume <{0}>. The costume is null.", costume.ItemId);
            }
            yield break;
        }

        UnequipCostume();

        // Assigned before the logic check, so if InstantiateCostume returns null this costume
        // stays current with null logic, and a later UnequipCostume only unloads its prefab.
        currentCostume = costume;
        currentCostumeLogic = costume.InstantiateCostume();

        if (currentCostumeLogic == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogErrorFormat("Failed to equip the costume <{0}>. The costume logic is null.", costume.ItemId);
            }
            yield break;
        }

        // Local transform is reset so the costume logic sits exactly at the handler's origin.
        currentCostumeLogic.transform.SetParent(transform);
        currentCostumeLogic.transform.localPosition = Vector3.zero;
        currentCostumeLogic.transform.localRotation = Quaternion.identity;
        currentCostumeLogic.transform.localScale = Vector3.one;

        // A skin swap needs both the flag and a prefab; UnequipCostume later resets the skin on
        // the flag alone.
        if (currentCostumeLogic.overrideSkin && currentCostumeLogic.overrideSkinPrefab != null)
        {
            OverrideSkin(currentCostume.ItemId, currentCostumeLogic.overrideSkinPrefab);
        }

        // Every material entry is checked against every renderer group; with materialDataArray
        // {("body", M1)} and groups ("body", [r1, r2]) and ("head", [r3]), r1 and r2 get M1 and r3
        // keeps its material.
        foreach (CostumeLogic.MaterialData materialData in currentCostumeLogic.materialDataArray)
        {
            for (int i = 0; i < costumeRenderers.Length; i++)
            {
                if (costumeRenderers[i].id == materialData.id)
                {
                    for (int j = 0; j < costumeRenderers[i].renderers.Length; j++)
                    {
                        costumeRenderers[i].renderers[j].sharedMaterial = materialData.material;
                    }
                }
            }
        }

        // Entries with a null prop are skipped; if two anchors share an id, the prop ends up under
        // the later one.
        foreach (CostumeLogic.PropData propData in currentCostumeLogic.propDataArray)
        {
            for (int i = 0; i < propAnchors.Length; i++)
            {
                if (propAnchors[i].id == propData.id && propData.prop != null)
                {
                    propData.prop.transform.SetParent(propAnchors[i].anchor);
                    propData.prop.transform.localPosition = Vector3.zero;
                    propData.prop.transform.localRotation = Quaternion.identity;
                }
            }
        }

        // The buff runs only in BattleScene and only for ItemIds that do not contain "default",
        // tested with an OrdinalIgnoreCase comparison.
        if (costume != null && GlobalGameController.currentScene == "BattleScene" && !CustomMethods.ContainsString(costume.ItemId, "default", StringComparison.OrdinalIgnoreCase))
        {
            HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
            HeroLogic heroLogic = GetComponent<HeroLogic>();
            if (heroSequence != null && heroLogic != null)
            {
                // WaitUntil is polled every frame; until the hero is assigned and in the sequence,
                // neither the buff nor the equip event happens.
                yield return new WaitUntil(() =>
                {
                    return heroLogic.MyHero != null && heroSequence.ContainsHero(heroLogic.MyHero);
                });
                currentCostumeLogic.CurrentBuff.Run(transform.gameObject);
                EffectableObject effectableObject = transform.GetComponent<EffectableObject>();
                if (effectableObject != null)
                {
                    // Called only after the costume materials are set and the buff has started.
                    effectableObject.InitBackupMaterial();
                }
            }
            else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Failed to start the buff on the costume.");
            }
        }

        if (costume != null && onEquippedCostume != null)
        {
            onEquippedCostume(this, costume);
        }
    }

    private void UnequipCostume()
    {
        // Returns at once when nothing is equipped.
        if (currentCostume == null)
        {
            return;
        }

        bool skinChangedFlag = false;
        if (currentCostumeLogic != null)
        {
            // Read before the logic object is destroyed, because the skin reset depends on it
            // afterwards.
            skinChangedFlag = currentCostumeLogic.overrideSkin;

            if (GlobalGameController.currentScene == "BattleScene")
            {
                // Stopped only in BattleScene, the only scene where EquipCostume starts it.
                currentCostumeLogic.CurrentBuff.Stop();
            }

            Destroy(currentCostumeLogic.gameObject);
        }

        // Unloaded only after the instantiated logic is destroyed.
        currentCostume.UnloadPrefab();
        currentCostume = null;
        currentCostumeLogic = null;

        if (skinChangedFlag)
        {
            ResetSkin();
        }
    }

    /// <summary>
    /// costumeName is the cache key; EquipCostume passes the costume's ItemId.
    /// </summary>
    public void OverrideSkin(string costumeName, GameObject overrideSkin)
    {
        if (overrideSkin == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogErrorFormat("Failed to override default skin, the override skin is empty.");
            }
            return;
        }

        if (defaultSkin != null)
        {
            defaultSkin.SetActive(false);
        }

        GameObject tempObject = null;
        try
        {
            // A cached instance is reused; otherwise a new one is created as a child of this
            // transform and cached.
            if (overrideSkinDictionary.TryGetValue(costumeName, out tempObject))
            {
                tempObject.gameObject.SetActive(true);
            }
            else
            {
                tempObject = Instantiate(overrideSkin, transform);
                overrideSkinDictionary.Add(costumeName, tempObject);
                tempObject.gameObject.SetActive(true);
            }
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogErrorFormat("Costume handler {0} can not activate override skin instance.", name);
            }
        }

        // The character's animator is switched to the override skin's Animator. MapCore also sets
        // the Normal update mode and plays the map idle, and BattleScene plays a fancy dance when
        // the hero is not in the sequence. Missing components end up in the catch.
        try
        {
            CharacterAnimLogic logic = GetComponent<CharacterAnimLogic>();
            Animator animator = tempObject.GetComponent<Animator>();
            logic.SetAnimator(animator);
            if (GlobalGameController.currentScene == "MapCore")
            {
                animator.updateMode = AnimatorUpdateMode.Normal;
                logic.OnAnimIdle(IdleAnimWay.map);
            }
            else if (GlobalGameController.currentScene == "BattleScene")
            {
                Hero myHero = GetComponent<HeroLogic>().MyHero;
                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ContainsHero(myHero))
                {
                    logic.OnAnimDance(DanceType.fancy);
                }
            }
        }
        catch
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogErrorFormat("Costume handler {0} can not set animator.", name);
            }
        }
    }

    public void ResetSkin()
    {
        // Hides every cached override skin, not only the current costume's; the instances stay
        // cached.
        foreach (var item in overrideSkinDictionary)
        {
            item.Value.SetActive(false);
        }

        // With no default skin, nothing is shown and the animator is left unchanged.
        if (defaultSkin != null)
        {
            defaultSkin.SetActive(true);
            try
            {
                CharacterAnimLogic logic = GetComponent<CharacterAnimLogic>();
                logic.SetAnimator(defaultSkin.GetComponent<Animator>());
                if (GlobalGameController.currentScene == "MapCore")
                {
                    logic.OnAnimIdle(IdleAnimWay.map);
                }
            }
            catch
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogErrorFormat("Costume handler {0} can not set animator.", name);
                }
            }
        }
    }
}
