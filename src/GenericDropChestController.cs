/*
 * Drops a hidden treasure chest onto this object's position during an adventure battle, then holds
 * the stage open until the chest's loot is gone. Awake parks the chest out of sight, and the
 * battle-began handler decides from the difficulty and the save whether a drop is allowed.
 * DropChest then either finishes at once or starts a chain: a delayed fall, landing, camera focus,
 * a click or automatic open, and finally the dropped item disappearing. Each branch of that chain
 * ends in Finish.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(FocusPropCinematic))]
public class GenericDropChestController : MonoBehaviour {

    public TreasureLogic chest;
    public bool spawnOnlyOnce;
    protected bool hasSpawnedOnce;
    public float dropChestDelay = 2;
    public float dropChestTime = 0.5f;
    protected FocusPropCinematic cameraFocus;

    #region Setting

    public bool supportNormal = true;
    public bool supportElite = true;
    protected bool supportDifficulty = true;

    #endregion

    protected virtual void Awake() {
        var levelLogic = transform.GetComponentInParent<LevelLogic>();
        if (levelLogic != null) {
            // The object's name is the key stored in the save's unique item list, so prefixing the
            // stage id keeps same-named chests in different stages apart. For stage id "s2",
            // "DropChest" becomes "s2_DropChest". The Contains check stops the prefix being added
            // twice.
            if (!name.Contains(levelLogic.stageId)) {
                name = string.Format("{0}_{1}", levelLogic.stageId, name);
            }
        }

        if (chest == null) {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                Debug.LogError("Failed to find a reference to the chest.");
            }
        } else {
            var chestPos = chest.transform.position;
            // The chest waits at height 20, hidden, and the move animation later brings it down to
            // this object's position from there.
            chestPos.y = 20f;
            chest.transform.position = chestPos;
            chest.gameObject.SetActive(false);
        }

        cameraFocus = GetComponent<FocusPropCinematic>();
    }

    protected virtual void OnEnable() {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
    }

    protected virtual void OnDisable() {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
    }

    protected virtual void BattleController_OnBattleBegan() {
        // A false supportDifficulty makes DropChest finish at once, and nothing in this class sets
        // it back to true. Solo counts as elite here.
        if (!supportNormal && SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.normal) {
            supportDifficulty = false;
            return;
        }
        else if (!supportElite) {
            if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite || SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo) {
                supportDifficulty = false;
                return;
            }
        }

        if (spawnOnlyOnce && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.uniqueItemsList.Contains(name)) {
            hasSpawnedOnce = true;
        }
    }

    public virtual void DropChest() {

        if (chest == null || !supportDifficulty || (spawnOnlyOnce && hasSpawnedOnce) || SingleInstance<BattleController>.Instance.CurrentLevelMode != LevelMode.adventure) {
            Finish();
            return;
        }

        // With automatic finish off, the stage waits for Finish, which the chain reaches only
        // after the loot is gone.
        SingleInstance<BattleController>.Instance.CurrentStage.autoFinishStage = false;
        StartCoroutine(DelayedDropChestCoroutine());

        // The name is recorded as soon as the drop starts, before the chest lands, and whether or
        // not spawnOnlyOnce is set.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.uniqueItemsList.Add(name);
    }

    protected virtual IEnumerator DelayedDropChestCoroutine() {

        var clickable = chest.GetComponent<Clickable>();
        if (clickable != null) {
            clickable.canClick = false;
        }

        yield return new WaitForSeconds(dropChestDelay);
        chest.gameObject.SetActive(true);
        var moveAnim = chest.gameObject.AddComponent<MoveToAnimation>();
        // With the defaults, the chest appears 2 s after DropChest and eases down over 0.5 s, then
        // OnChestLand runs.
        moveAnim.MoveTo(transform.position, dropChestTime, EaseType.easeOutQuad, null, OnChestLand);
    }

    protected virtual void OnChestLand(GameObject chestGO) {
        chest.OnLand();
        cameraFocus.FocusOnThisObject();
        cameraFocus.OnCameraFocused.AddListener(OnCameraFocused);
    }

    protected virtual void OnCameraFocused() {
        // The open handler is attached before clicking is re-enabled, and a chest without
        // Clickable opens by itself.
        chest.delgateOnTreasureOpened += OnChestOpened;

        Clickable clickable = chest.GetComponent<Clickable>();
        if (clickable != null) {
            clickable.canClick = true;
        } else {
            chest.Open(1f);
        }
    }

    protected virtual void OnChestOpened(GameObject treasure, GameObject item) {

        // A null item still calls Finish, so the stage is not left waiting.
        if (item == null) {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM)) {
                Debug.LogError("drop item == null");
            }
            Finish();
            return;
        }
        
        // An IDroppable item keeps the stage open until it disappears. Any other item finishes the
        // stage at once.
        var droppable = item.GetComponent<IDroppable>();
        if (droppable != null) {
            droppable.delegataeOnDisappeared += OnChestItemDisappeared;
        } else {
            Finish();
        }
    }

    protected virtual void OnChestItemDisappeared(GameObject item) {
        Finish();
    }

    protected virtual void Finish() {
        SingleInstance<BattleUILogic>.Instance.StartCoroutine(SingleInstance<BattleUILogic>.Instance.ShowFinishStageUI(true, BattleController.Result.win));
    }
}
