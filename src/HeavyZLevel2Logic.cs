/*
 * Reacts to phase changes and to a boss phase jump for a single level. The phase handler ignores
 * events whose LevelLogic has a different LevelID. The jump handler drops the crate group into
 * play.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HeavyZLevel2Logic : MonoBehaviour, ILevelID {
    [HideInInspector]
    public GameObject heavyZ;
    public GameObject crateGroup;

    public int LevelID { get; set; }

    void OnEnable() {
        LevelLogic.OnEnterPhase += HandleOnEnterPhase;
    }

    void OnDisable() {
        LevelLogic.OnEnterPhase -= HandleOnEnterPhase;
    }

    void HandleOnEnterPhase (LevelLogic levelLogic, int phase) {
        if (levelLogic.LevelID == LevelID) {
            if (phase == 1) {
            }
        }
    }

    void HeavyZDamagableLogic_OnHeavezJumpedToNextPhase(HeavyZDamagableLogic heavyz) {

        if (crateGroup != null) {
            crateGroup.SetActive(true);
            // Every child of crateGroup needs a Rigidbody, which gets a push of ten times gravity
            // so the crates fall fast.
            for (int i = 0; i < crateGroup.transform.childCount; ++i) {
                crateGroup.transform.GetChild(i).GetComponent<Rigidbody>().AddForce(Physics.gravity * 10, ForceMode.Acceleration);
            }
        }
    }
}
