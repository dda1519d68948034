/*
 * Gives a prop a pulsing glow by blending an additive colour and a rim colour between the shine
 * colours and black, pushing the colour mod through the base colour logic every frame.
 * ShowActivateState starts the loop once; ShowNormalState stops it and resets the colours. Each
 * cycle fades over colorChangeDuration, holds near black for colorChangeInterval, then fades back;
 * with the defaults 0.5 s, 3 s, 0.5 s.
 */
using UnityEngine;
using System.Collections;

public class PropChangeColorLogic : ChangeColorLogic
{
    public const string colorModName = "activeStateColorMod";

    [Header("Prop Change Color")]
    [Tooltip("Is the speical color enabled on start")]
    public bool activateOnEnable;

    EffectableObjectColorMod activateStateColorMod;

    public Color color_shine = new Color(1, 0.78431374f, 0.039215688f, 0.39215687f);
    public Color color_black = Color.black;
    public Color rimColor = new Color(0.99215686f, 0.76862746f, 0.03529412f, 1);
    public float rimVal = 1f;
    [Tooltip("Duration to change from A to B")]
    public float colorChangeDuration = 0.5f;
    [Tooltip("Wait time between each color change loop")]
    public float colorChangeInterval = 3f;

    bool isShowingActivateState;

    protected override void Awake()
    {
        base.Awake();

        // Built once in Awake from the current shine and rim colours; the loop below updates its
        // additive and rim colours each frame.
        activateStateColorMod = new EffectableObjectColorMod(colorModName, false, Color.white, true, color_shine);
        activateStateColorMod.rim = new RimProperty() { changeRim = true, rimColor = rimColor, rimPower = rimVal };
    }

    private void OnEnable()
    {
        if (activateOnEnable) {
            ShowActivateState();
        }
    }
    /// <summary>
    /// Resets colours when disabled, so the next enable starts from the normal look.
    /// </summary>
    private void OnDisable()
    {
        ShowNormalState();
    }

    public void ShowActivateState()
    {
        // Prevents a second loop, since Update in the cannon calls this every ready frame.
        if (!isShowingActivateState)
        {
            StartCoroutine(ShowActivateStateCoroutine());
        }
    }
    public void ShowNormalState()
    {
        // Stops every coroutine on this component, including the glow loop.
        StopAllCoroutines();
        isShowingActivateState = false;
        ResetColorChange();
    }

    IEnumerator ShowActivateStateCoroutine()
    {
        isShowingActivateState = true;
        float time = colorChangeDuration;
        float timer = 0f;
        bool fromAToB = true;
        WaitForSeconds waitForInterval = new WaitForSeconds(colorChangeInterval);

        while (isShowingActivateState)
        {
            // calculate timer
            if (fromAToB)
            {
                timer += Time.deltaTime;
                if (timer >= time)
                {
                    fromAToB = !fromAToB;
                    // An interval of zero still yields once before reversing.
                    if (colorChangeInterval >= 0)
                    {
                        yield return waitForInterval;
                    }
                }
            }
            else
            {
                timer -= Time.deltaTime;
                if (timer <= 0)
                {
                    fromAToB = !fromAToB;
                }
            }

            // change color
            activateStateColorMod.additive = Color.Lerp(color_shine, color_black, timer / time);
            activateStateColorMod.rim.rimColor = Color.Lerp (rimColor, Color.black, timer / time);
            PushColorChange(activateStateColorMod);

            yield return null;
        }
    }
}
