/*
 * Grows a stone from zero to its starting scale after a delay, stopping within 0.1 of it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathStone : MonoBehaviour
{

    public IEnumerator ScaleUpWithDelay(float delay, float duration)
    {
        Vector3 finalScale = transform.localScale;
        transform.localScale = new Vector3(0, 0, 0);

        float step;

        // The step is fixed from one frame's deltaTime, so each frame closes the same fraction of
        // the gap.
        step = (Vector3.Distance(transform.localScale, finalScale) / duration) * Time.deltaTime;
        yield return new WaitForSeconds(delay);
        while (Vector3.Distance(transform.localScale, finalScale) > 0.1)
        {
            transform.localScale = Vector3.Lerp(transform.localScale, finalScale, step);
            yield return null;
        }
    }
}
