/*
 * Resizes a plus/minus marker to cancel its parent's scale and shows only the marker that matches
 * the sign given to SetHat.
 */
using UnityEngine;

public class ChainReactionHat : MonoBehaviour
{
    public GameObject minus;
    public GameObject plus;

    public void SetHat(bool positive)
    {
        // Scaling by 1 / parent x-scale keeps the hat near unit world size: a parent at scale 2
        // gives a local scale of 0.5. Only the x axis is read, so this assumes the parent is
        // scaled evenly.
        var parentScale = 1 / gameObject.transform.parent.lossyScale.x;
        gameObject.transform.localScale = new Vector3(parentScale,parentScale,parentScale);

        if (positive)
        {
            plus.SetActive(true);
            minus.SetActive(false);
        }
        else
        {
            plus.SetActive(false);
            minus.SetActive(true);
        }
    }

}
