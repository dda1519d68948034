/*
 * Shows the player's gold in a label that appears when the amount changes and hides itself once it
 * settles. The counter is inactive until the battle-began event sets it up. From then on, Update
 * compares the displayed value with the bank value and takes one of three steps: on the first
 * frame of a change it reveals the label, then it eases the number toward the target, and once the
 * two match it counts down and hides the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinCounter : MonoBehaviour {

    public Image coins_icon;
    public Text coins_label;
    public GameObject panel;
    public float smoothTime = 0.5f;
    public float maxSpeed = 100f;
    public float hideLableTime = 3f;

    int PlayerCoins {
        get {
            // Reads the gold count straight from the current player's bank on every access.
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold];
        }
    }

    bool initialized;

    /// <summary>
    /// Displayed value as a float, so SmoothDamp can move it in fractions between frames.
    /// </summary>
    float currentCoins;
    bool isShowing;
    float hideLabelTimer;
    /// <summary>
    /// Velocity that SmoothDamp reads and updates between calls.
    /// </summary>
    float curVel;

	void OnEnable () {
        BattleController.OnBattleBegan += HandleOnBattleBegan;
	}

    void OnDisable (){
        BattleController.OnBattleBegan -= HandleOnBattleBegan;
    }

    void Update (){
        if ( initialized){
            float target = PlayerCoins;
            // Within 0.1 of the target the value counts as settled. Only in this state does the
            // hide timer run, so the label stays up for the whole count plus hideLableTime
            // seconds.
            if ( UnityEngine.Mathf.Abs(currentCoins - target) < 0.1f){
                coins_label.text = Mathf.RoundToInt( currentCoins ).ToString ();
                hideLabelTimer -= Time.deltaTime;
                if(hideLabelTimer < 0.0f ){
                    hideLabelTimer = 0.0f;
                    isShowing = false;
                    coins_label.enabled = false;
                    coins_icon.enabled = false;
                }
            }else if(!isShowing){
                isShowing = true;
                coins_label.enabled = true;
                coins_icon.enabled = true;
                hideLabelTimer = hideLableTime;
            }else{
                // The count moves at no more than maxSpeed coins per second. A jump from 100 to
                // 150 therefore takes about smoothTime seconds or longer.
                currentCoins = Mathf.SmoothDamp( currentCoins, target, ref curVel, smoothTime, maxSpeed );
                coins_label.text = Mathf.FloorToInt( currentCoins ).ToString ();
            }
        }
    }

    void HandleOnBattleBegan (){
        Show ( false );
        initialized = true;
        // Starts from the current balance, so nothing counts up at battle start. Because
        // hideLabelTimer starts at zero, the first settled frame drops it below zero and hides the
        // label right away.
        currentCoins = PlayerCoins;
        AdjustUIPoisiton ();
    }

    void Hide(){
        Hide ( true );
    }

    void Hide ( bool hideLabel){
        coins_icon.enabled = !hideLabel;
        panel.SetActive(false);
    }

    /// <summary>
    /// Activates the panel and sets the icon to the given flag. Show(false) leaves the icon hidden
    /// until a change reveals it.
    /// </summary>
    void Show ( bool showLable ){
        coins_icon.enabled = showLable;
        panel.SetActive(true);
    }

    void AdjustUIPoisiton(){
        RectTransform rect = GetComponent<RectTransform> ();
        Vector2 off = rect.offsetMax;
        // Screens wider than 640 pixels get a top offset of 10. Narrower ones move the counter
        // down with -120.
        if ( Screen.width > 640 ){
            off.y = 10f;
        } else {
            off.y = -120f;
        }
        rect.offsetMax = off;
    }
    
}
