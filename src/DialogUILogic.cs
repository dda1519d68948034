/*
 * Component on a single dialog box. Each frame it tints the box background grey by screen height,
 * from white at the bottom of the screen to darker near the top. When the exit tween completes, it
 * advances the battle to the next stage and destroys the whole dialog group.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogUILogic : MonoBehaviour {

    Transform dialogBack;
    Transform dialogText;
    Transform dialogAvatar;

    Image dialogBackImage;

    /// <summary>
    /// Left at zero, so the bottom of the screen maps to full white.
    /// </summary>
    float minBackGrayscale;
    float maxBackGrayscale = 130f;
    float curDialogBackRgb;

    Vector3 screenPosition;

    // Use this for initialization
    void Start () {
        dialogBack = transform.GetChild(0);
        if(dialogBack == null)
        {
            Debug.LogError("Cannot find dialogBack");
        }
        dialogText = transform.GetChild(1);
        if (dialogText == null)
        {
            Debug.LogError("Cannot find dialogText");
        }
        dialogAvatar = transform.GetChild(2);
        if (dialogAvatar == null)
        {
            Debug.LogError("Cannot find dialogAvatar");
        }
        dialogBackImage = dialogBack.GetComponent<Image>();
    }
	
	// Update is called once per frame
	void Update () {

        // A null camera converts the position as screen-space overlay UI.
        screenPosition = RectTransformUtility.WorldToScreenPoint(null, GetComponent<RectTransform>().position);

        // Lerp clamps the height fraction to 0-1. Halfway up the screen gives 255 - 65 = 190, or
        // about 0.75 brightness; the top of the screen gives 125.
        curDialogBackRgb = Mathf.Lerp(
            255f - minBackGrayscale,
            255f - maxBackGrayscale,
            screenPosition.y / Screen.height
            );

        dialogBackImage.color = new Color(
            curDialogBackRgb / 255f,
            curDialogBackRgb / 255f,
            curDialogBackRgb / 255f,
            dialogBackImage.color.a
            );
    }
    /// <summary>
    /// Called as an iTween oncomplete message. If several boxes carry this component and finish
    /// together, each one advances the stage.
    /// </summary>
    void DestroyItself()
    {
        SingleInstance<BattleController>.Instance.GoToNextStage();
        Destroy(transform.parent.gameObject);
    }
}
