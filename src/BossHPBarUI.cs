/*
 * Draws a boss health bar inside the battle UI. Awake places the bar first among the battle UI's
 * children, so later siblings draw over it. Once Initialize binds a boss, Update pushes that
 * boss's hit points into the bar every frame, and shows zero after the boss reference becomes
 * null.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossHPBarUI : MonoBehaviour {
    public static string path = "Prefabs/UI/BossHPBar";
    public float height = 35f;
    bool initialized;
    DamagableZombieLogic boss;
    Image hpFill;
    UIBar uibar;
    // Use this for initialization
    void Awake () {
        hpFill = transform.GetChild(0).GetComponent<Image>();
        // Assumes a battle UI singleton already exists when this spawns.
        transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        RectTransform rect = GetComponent<RectTransform>();
        rect.SetSiblingIndex(0);
        uibar = GetComponentInChildren<UIBar>();
	}
	
	// Update is called once per frame
	void Update () {
	    // Until Initialize runs, the bar is left untouched.
	    if(initialized){
            if(boss != null){
                uibar.SetValue(boss.hitPoint);
            } else {
                uibar.SetValue(0);
            }
        }
	}

    

    public void Initialize ( DamagableZombieLogic _boss)
    {
        initialized = true;
        boss = _boss;
        // The maximum is read once here and is not refreshed later by Update.
        uibar.MaxValue = _boss.maxHitPoint;
        // Snaps the bar to its current value so it does not animate up from empty.
        uibar.UpdateInstantly();
    }
}
