using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scales the image with a sine wave: scale = 1 + sin(t × pulseRate) × pulseMagnitude.
/// </summary>
public class UI_Pulse : MonoBehaviour {
    Image myImage;
    [Range(0,10)]
    public float pulseRate = 6;
    /// <summary>
    /// The default of 1 is the top of this range. A magnitude of 1 or
    /// more can drive the scale to zero or below.
    /// </summary>
    [Range(0,1)]
    public float pulseMagnitude = 1;

    public bool startAsPulsing = true;

    private void OnEnable()
    {
        myImage = GetComponent<Image>();

        // Each call to startPulsing adds another coroutine. StopAllCoroutines stops them all.
        if(startAsPulsing)
        StartCoroutine(pulse());
    }
    private void OnDisable()
    {
        stopPulsing();
    }

    public void startPulsing()
    {
        StartCoroutine(pulse());
    }

    public void stopPulsing()
    {
        StopAllCoroutines();
    }

    public IEnumerator pulse()
    {   
        float counter = 0.0f;
        while(true)
        {
            myImage.transform.localScale = Vector3.one + Vector3.one * Mathf.Sin(counter * pulseRate) * pulseMagnitude;
            counter += Time.deltaTime;
            yield return null;
        }
    }
}
