/*
 * Alternates a color tint on IChangeColorMod with a scale pulse, and the gap between blinks
 * shrinks each cycle. At the end it resets both color and scale. A caller must run PlayAnimation
 * with StartCoroutine. Awake records the starting scale and OnEnable restores it, which also
 * undoes a run stopped partway.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PrepExplosionAnimation : MonoBehaviour
{
  public bool endless;
  private float currentInterval;
  public int duration = 3;
  public float animationDuration= .2f;
  public float interval = 0.2f;
  public float intervalDecayMultiplier = .8f;
  public float sizeChangeDifference = 0.1f;
  public float minShineInterval = .05f;

  public EffectableObjectColorMod explosionTintColorMod;

  private Vector3 initScale;

  // Use this for initialization
  void Awake()
  {
    initScale = transform.localScale;
  }

  private void OnEnable()
  {
    transform.localScale = initScale;
  }

  /// <summary>
  /// Runs for _duration seconds when that is positive, otherwise for the duration field, and
  /// endless ignores the countdown. Each phase uses up animationDuration, and a pause follows each
  /// untinted phase. Example with defaults: the interval shrinks by 0.8 every phase, so the pauses
  /// run 0.128, about 0.082, about 0.052, then 0.05.
  /// </summary>
  public IEnumerator PlayAnimation(int _duration = -1)
  {
    float remainingTime = duration;
    if (_duration > 0)
      remainingTime = _duration;
    var showTint = true;
    var changeColorMod = GetComponent<IChangeColorMod>();
    currentInterval = interval;
    // Target sizes are uniform and are built from the x scale alone.
    var initSize = transform.localScale.x;
    var targetSize = Vector3.one;
    while (remainingTime > 0|| endless)
    {
      if (showTint)
      {
        if (changeColorMod != null)
        {
          changeColorMod.PushColorChange(explosionTintColorMod);
        }
        if (sizeChangeDifference > 0)
        {
          targetSize = Vector3.one * (initSize * (1 + sizeChangeDifference));
        }
      }
      else
      {
        if (changeColorMod != null)
        {
          changeColorMod.RemoveColorChange(explosionTintColorMod.name);
        }
        if (sizeChangeDifference > 0)
        {
          targetSize = Vector3.one * (initSize * (1 - sizeChangeDifference));
        }
      }
      var animationDurationTimer = animationDuration;
      // Eases the scale toward the target at 25 times deltaTime per frame for animationDuration
      // seconds.
      yield return new WaitUntil(() => {
        if (animationDurationTimer <= 0)
        {
          return true;
        }
        animationDurationTimer -= Time.deltaTime;

        if (sizeChangeDifference > 0)
        {
          transform.localScale = Vector3.Lerp(transform.localScale, targetSize, 25 * Time.deltaTime);
        }
        return false;
      });
      remainingTime -= animationDuration;

      // Decay the interval each cycle to make the blinking speed up over time
      currentInterval *= intervalDecayMultiplier;
      currentInterval = Mathf.Max(minShineInterval, currentInterval);

      showTint = !showTint;

      if (showTint)
      {
        var intervalTimer = 0f;
        while (intervalTimer < currentInterval)
        {
          intervalTimer += Time.deltaTime;
          yield return null;
        }
        remainingTime -= currentInterval;
      }
    }
    // Reached only when the loop ends. With endless set, a stopped coroutine never gets here.
    if (changeColorMod != null)
    {
      changeColorMod.ResetColorChange();
    }
    if (sizeChangeDifference > 0)
    {
      transform.localScale = Vector3.one * initSize;
    }
  }

  /// <summary>
  /// PlayAnimation resets currentInterval from interval when it starts, so this only affects a run
  /// already in progress.
  /// </summary>
  public void SetInterval(float _shineInterval)
  {
    currentInterval = _shineInterval;
  }
}
