/*
 * Debug-only button that, when held, switches a debug mode on the Test object. The pointer-down
 * and pointer-up handlers start and cancel a hold timer, and Update fires the toggle once the
 * timer runs out while the button is still held. The type field picks whether the normal or the
 * optimization debug mode is switched.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DebugButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    public Type type;
    public float pointerTime = 0.5f;
    float pointerTimer;
    bool holdButton;

	// Use this for initialization
	void Awake () {
        // Outside development builds the button removes itself, so it can stay in release scenes.
        if ( Debug.isDebugBuild == false)
            Destroy(gameObject);
	}

	// Update is called once per frame
	void Update () {
        if ( holdButton){
            if ( pointerTimer > 0f){
                // Unscaled time keeps the hold working while the game is paused with timeScale at
                // zero.
                pointerTimer -= Time.unscaledDeltaTime;
            } else {
                pointerTimer = 0;
                ToggleDebug ();
                // Clearing holdButton makes each hold toggle only once; the pointer must be
                // released and pressed again to toggle back.
                holdButton = false;
            }
        }
	}

    void ToggleDebug (){
        // Looks up the Test object on every toggle, which assumes one exists in the scene.
        if ( type == Type.normal)
            UnityEngine.GameObject.FindObjectOfType<Test>().ToggleDebugMode();
        else
            UnityEngine.GameObject.FindObjectOfType<Test>().ToggleOptimizationDebugMode();
    }

    public void OnPointerDown(PointerEventData data)
    {
        // The guard keeps repeated down events from restarting a hold already in progress.
        if(!holdButton){
            holdButton = true;
            pointerTimer = pointerTime;
        }
    }

    public void OnPointerUp(PointerEventData data){
        if (holdButton){
            holdButton = false;
            pointerTimer = 0;
        }
    }

    public enum Type{ 
        normal,
        optimization
    }
}
