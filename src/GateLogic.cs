/*
 * Drives a gate that needs gateHp drops before it opens. Each drop plays the drop animation. On
 * the drop that brings the count to zero, it spawns the ground particle, moves the current stage
 * to phase 2 and opens the gate. OnOpenGate runs its body only once because isGateOpen guards it.
 * Opening triggers the open animation, can disable the collider and plays the drop sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GateLogic : MonoBehaviour, ILevelID {
    public bool isGateOpen;

    public Collider gateCollider;

    private Animator gateAnimator;
    public AudioClip sfx_drop_gate;
    public int gateHp = 2;
    public GameObject particleGateTouchesGround;

    private int gateCurHp = 2;
    private Transform particleGateTouchesGroundTransform;
    public bool disableColliderWhenOpenGate = true;

    public int LevelID { get; set; }
    private void Awake() {
        gateAnimator = transform.GetComponentInChildren<Animator>();
        if (gateAnimator == null) {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                Debug.LogError("Cannot find Gate Animator");
        }

        // Particles spawn at this named child, so the prefab needs a child called
        // GateDropParticleTransform.
        particleGateTouchesGroundTransform = transform.Find("GateDropParticleTransform");

        gateCurHp = gateHp;

        if (gateCollider == null) {
            gateCollider = GetComponentInChildren<Collider>();
        }
    }

    public void OnGateDrop() {
        // With gateHp 2, the first call leaves 1 and the second reaches 0 and opens the gate.
        if (gateCurHp > 0) {
            gateCurHp--;
            gateAnimator.SetTrigger("trigDrop");
        }

        if (gateCurHp == 0) {
            Instantiate(particleGateTouchesGround, particleGateTouchesGroundTransform.position, particleGateTouchesGround.transform.rotation);
            SingleInstance<BattleController>.Instance.CurrentStage.EnterPhase(2); // open gate
            OnOpenGate();
        }
    }

    public void OnOpenGate() {
        if (!isGateOpen) {
            gateAnimator.SetTrigger("trigOpen");
            if (disableColliderWhenOpenGate) {
                gateCollider.enabled = false;
            }
            // Audio
            AudioManager.PlayAudio(GetComponent<AudioSource>(), sfx_drop_gate, false, 0.5f);

            Instantiate(particleGateTouchesGround, particleGateTouchesGroundTransform.position, particleGateTouchesGround.transform.rotation);
            isGateOpen = true;
        }
    }
}
