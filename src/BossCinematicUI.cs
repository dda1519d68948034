/*
 * Shows a boss name as a one-off title card that destroys itself afterwards. On wake it finds its
 * label and animator and attaches itself to the battle UI, or to the overlay canvas if there is no
 * battle UI. ShowBossName starts a countdown, and Update hides and destroys the card once the
 * countdown passes zero.
 */
using UnityEngine;
using TMPro;

public class BossCinematicUI : MonoBehaviour {
    /// <summary>
    /// Resource path of the prefab this component sits on, for callers that load and spawn it.
    /// </summary>
    public static string path = "Prefabs/UI/BossCinematicUI";

    private UIAnimationLogic anim;
    private TextMeshProUGUI bossNameLabel;
    /// <summary>
    /// Seconds left before the card hides itself; zero means no countdown is running.
    /// </summary>
    private float showTextTimer;	

	// Use this for initialization
	void Awake () {
        bossNameLabel = GetComponentInChildren<TextMeshProUGUI>();
        anim = GetComponentInChildren<UIAnimationLogic>();
        RectTransform rect = GetComponent<RectTransform>();
        // Passing false to SetParent keeps the prefab's local layout instead of its world
        // position, so it stays anchored inside the new canvas.
        if (SingleInstance<BattleUILogic>.Instance != null){
            rect.SetParent(SingleInstance<BattleUILogic>.Instance.transform,false);
        } else if(SingleInstance<UI_CanvasOverlay>.Instance != null){
            rect.SetParent(SingleInstance<UI_CanvasOverlay>.Instance.transform, false);
        }
	}
	
	// Update is called once per frame
	void Update () {
        // The hide step runs only once the timer has gone below zero. A duration of exactly zero
        // leaves the timer at zero, so the card stays up until HideBossName is called.
        if ( showTextTimer > 0f){
            showTextTimer -= Time.deltaTime;
        } else if(showTextTimer < 0f){
            showTextTimer = 0f;
            HideBossName( );
        }
	}

    public void ShowBossName (string _name, float duration){
        bossNameLabel.enabled = true;
        
        bossNameLabel.text = _name;
        anim.ZoomOut_Fast();
        // For example, a duration of 2 starts a countdown of about two seconds of frame time
        // before the card hides and is destroyed.
        showTextTimer = duration;
    }

    public void HideBossName ( )
    {
        bossNameLabel.enabled = false;
        // Destroys the whole card, not just the label, so each ShowBossName needs a freshly
        // spawned instance.
        Destroy(gameObject, 0f);
    }
}
