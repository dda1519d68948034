/*
 * Makes a UI Image flash by writing a colour into the "_AdditiveColor" property of a material copy
 * owned by this component. Awake swaps in the copy and caches the property ID. Each Shine call
 * starts ShineCoroutine, which either sets the colour for a fixed time or fades it to black, once
 * or repeating. The isShining flag blocks a second coroutine from starting and ends the loop once
 * cleared. Reset and OnDisable put the colour back to black.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UISpriteShine : MonoBehaviour
{
    #region VARIABLES
    /// <summary>
    /// Options for one Shine call; as a struct it is passed by value, so the coroutine's edits to
    /// repeatInterval stay local.
    /// </summary>
    [System.Serializable]
    public struct Param
    {
        public bool gradual;
        public bool doRepeat;
        public float repeatInterval;

        #region constructor
        public Param(bool _repeat)
        {
            gradual = false;
            doRepeat = _repeat;
            repeatInterval = 1f;
        }

        public Param(bool _repeat, bool _gradual)
        {
            gradual = _gradual;
            doRepeat = _repeat;
            repeatInterval = 1f;
        }
        #endregion
    }

    /// <summary>
    /// One instant, non-repeating flash; being public and static, changing it alters every
    /// parameterless Shine call on all instances.
    /// </summary>
    public static UISpriteShine.Param defaultParam = new UISpriteShine.Param(false, false);

    public Color shiningColor = new Color(1f, 1f, 1f, 0.5f);
    public float shiningDuration = 0.1f;

    private Image image;

    private int additiveColorID;

    private Material spriteMat;

    /// <summary>
    /// Serves both as the re-entry guard in Shine and as the loop condition in ShineCoroutine, so
    /// clearing it ends a repeating shine after its current wait.
    /// </summary>
    bool isShining = false;
    #endregion

    #region COMPIOTENT METHOD

    private void Awake()
    {
        image = GetComponent<Image>();
        // The copy keeps other Images that share the original material from flashing along with
        // this one.
        spriteMat = new Material(image.material);
        image.material = spriteMat;
        additiveColorID = Shader.PropertyToID("_AdditiveColor");
    }

    private void OnDisable()
    {
        // Reset returns early when the object is inactive in the hierarchy, so the colour and flag
        // are also cleared directly below.
        Reset();
        image.material.SetColor(additiveColorID, Color.black);
        isShining = false;
    }

    #endregion

    #region PUBLIC METHOD
    /// <summary>
    /// shining once
    /// </summary>
    public void Shine()
    {
        // Skipped while a shine is already running or when the GameObject itself is inactive.
        if (!isShining && gameObject.activeSelf)
            StartCoroutine(ShineCoroutine(defaultParam));
    }

    /// <summary>
    /// shining one or more time
    /// </summary>
    /// <param name="param"></param>
    public void Shine(Param param)
    {
        if (!isShining && gameObject.activeSelf)
            StartCoroutine(ShineCoroutine(param));
    }

    public void Reset()
    {
        if (!gameObject.activeInHierarchy)
            return;

        image.material.SetColor(additiveColorID, Color.black);
        isShining = false;
    }
    #endregion

    #region COROUTINE
    private IEnumerator ShineCoroutine(Param param)
    {
        isShining = true;

        // A Param built with the parameterless struct constructor has repeatInterval 0, which
        // would become 0.5 seconds here.
        if (param.repeatInterval <= 0f)
            param.repeatInterval = 0.5f;

        WaitForSeconds waitForShine = new WaitForSeconds(shiningDuration);
        WaitForSeconds waitForNextShine = new WaitForSeconds(param.repeatInterval);
        float timer;


        if (param.gradual)
        {
            while (isShining)
            {
                timer = 0.0f;
                while (timer < shiningDuration)
                {
                    // Fades from shiningColor to black; with shiningDuration 0.1 and timer 0.05, t
                    // is 0.5, so the default (1,1,1,0.5) becomes (0.5,0.5,0.5,0.75).
                    image.material.SetColor(additiveColorID, Color.Lerp(shiningColor, Color.black, timer / shiningDuration));
                    // Uses unscaled time, so the fade still runs while Time.timeScale is 0.
                    timer += Time.unscaledDeltaTime; //unscaled
                    yield return null;
                }
                timer = 0.0f;

                if (!param.doRepeat)
                    isShining = false;
                else
                {
                    image.material.SetColor(additiveColorID, Color.black);
                    yield return waitForNextShine;
                }
            }
        }
        else
        {
            while (isShining)
            {
                image.material.SetColor(additiveColorID, shiningColor);
                yield return waitForShine;

                if (!param.doRepeat)
                    isShining = false;
                else
                {
                    image.material.SetColor(additiveColorID, Color.black);
                    yield return waitForNextShine;
                }
            }
        }

        // Clears the colour and the flag once the loop ends, so Shine can start again.
        Reset();
    }
    #endregion
}
