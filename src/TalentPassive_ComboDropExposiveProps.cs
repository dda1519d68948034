/*
 * Drops an explosive crate every requiredComboNum combos. Start resets the counter, subscribes to
 * ComboManager.OnComboAdded and loads the crate prefab if it is not already held. Each counted
 * combo may call SpawnExplosiveProp, which drops the crate above a random alive zombie, or above a
 * random spot in the stage's main zone when there is none. End unsubscribes and releases the
 * prefab, so the next Start reloads it.
 */
using UnityEngine;

public class TalentPassive_ComboDropExposiveProps : TalentPassive
{

    GameObject item_bomb_prefab;
    int count = 0;
    public int requiredComboNum = 15;
    public string item_bomb_prefab_path = "Prefabs/Items/WIP/NewProps/Crates/prop_explosive_crate_3_3_free";
    // required: bomb item

    public TalentPassive_ComboDropExposiveProps(Talent.SerializedData _data)
    {
        data = _data;
        // requiredComboNum must be nonzero, since the handler takes count modulo it.
        if (!int.TryParse(data.param_1, out requiredComboNum))
        {
            requiredComboNum = 15;
        }
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], requiredComboNum);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);
        count = 0;
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        if (item_bomb_prefab == null)
        {
            item_bomb_prefab = Resources.Load<GameObject>(item_bomb_prefab_path);
        }

    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        item_bomb_prefab = null;
    }

    // drop item spawn method
    private void SpawnExplosiveProp()
    {
        if (item_bomb_prefab == null)
        {
            return;
        }
        Vector3 location = Vector3.zero;
        LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;

        if (stage.alivedZombies.Count > 0)
        {
            // Random.Range with ints excludes the upper bound, so any index from 0 to Count - 1
            // can be picked.
            location = stage.alivedZombies[UnityEngine.Random.Range(0, stage.alivedZombies.Count)].transform.position;
        }
        else
        {
            location = Rect2D.GetRandomLocation(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 3);
        }
        // Spawned 20 units above the chosen point, with the prefab's own rotation.
        GameObject prop = Object.Instantiate(item_bomb_prefab, location + Vector3.up * 20, item_bomb_prefab.transform.rotation);
    }

    private void ComboManager_OnComboAdded(int curCombo)
    {
        count++;
        if (count % requiredComboNum == 0)
        {
            // Reset on each trigger, so the default 15 drops a crate on every 15th combo counted
            // since Start or the last drop.
            count = 0;
            SpawnExplosiveProp();
        }
    }
}
