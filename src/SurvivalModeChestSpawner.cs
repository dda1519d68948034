using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drops a bonus chest onto its position in survival mode, holding either a given item or one
/// drawn from randomDropItemList. The chest opens on landing (or on a tap when it is clickable);
/// once its item is gone the bonus round ends and the stage moves to its next phase.
/// </summary>
public class SurvivalModeChestSpawner : MonoBehaviour
{
    public GameObject chestPrefab;
    public List<DropItemInfo> randomDropItemList = new List<DropItemInfo>();
    public float dropHeight = 20f;
    public float dropChestTime = 0.5f;

    public bool SpawnChestOfSpecifiedItem(DropItemInfo dropItemInfo)
    {
        return SpawnChest(dropItemInfo);
    }

    public bool SpawnChestWithRandomDrop()
    {
        if (randomDropItemList.Count == 0)
        {
            return false;
        }
        return SpawnChest(CustomMethods.GetRandomItemFromList(randomDropItemList));
    }

    bool SpawnChest(DropItemInfo dropItemInfo)
    {
        if (chestPrefab == null)
        {
            return false;
        }
        GameObject chestGO = Instantiate(chestPrefab, transform.position + Vector3.up * dropHeight, chestPrefab.transform.rotation);
        TreasureLogic chest = chestGO.GetComponent<TreasureLogic>();
        DropItemLogic dropLogic = chestGO.GetComponent<DropItemLogic>();
        if (chest == null || dropLogic == null)
        {
            Destroy(chestGO);
            return false;
        }
        dropLogic.specifiedDropOnDeath = true;
        dropLogic.specifiedDropItemInfo = dropItemInfo;
        chest.delgateOnTreasureOpened += OnChestOpened;

        MoveToAnimation moveAnim = chestGO.AddComponent<MoveToAnimation>();
        moveAnim.MoveTo(transform.position, dropChestTime, EaseType.easeOutQuad, null, OnChestLand);
        return true;
    }

    void OnChestLand(GameObject chestGO)
    {
        TreasureLogic chest = chestGO.GetComponent<TreasureLogic>();
        chest.OnLand();
        if (chestGO.GetComponent<Clickable>() == null)
        {
            chest.Open(1f);
        }
    }

    void OnChestOpened(GameObject chestGO, GameObject item)
    {
        IDroppable droppable = item != null ? item.GetComponent<IDroppable>() : null;
        if (droppable != null)
        {
            droppable.delegataeOnDisappeared += OnChestItemDisappeared;
        }
        else
        {
            Finish();
        }
    }

    void OnChestItemDisappeared(GameObject item)
    {
        Finish();
    }

    void Finish()
    {
        SingleInstance<BattleController>.Instance.ExitBonusLevel();
        SingleInstance<BattleController>.Instance.CurrentStage.EnterNextPhase();
    }
}
