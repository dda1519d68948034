/*
 * Gives an Image, or failing that a TextMeshProUGUI, its own material copy, then sets that copy's
 * "_GreyScale" float. If the object has both, the Image is used. If it has neither, SetGreyScale
 * does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIToggleImageGreyScale : MonoBehaviour
{
    private int hash_GreyScale;

    protected Material matCopy;
    protected Image image;
    protected TextMeshProUGUI tmpText;

    private bool initialized;

    private void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Calls Initialize first, so the method works even when it is called before Awake has run.
    /// </summary>
    public void SetGreyScale(float value)
    {
        Initialize();
        if (image != null)
        {
            image.material.SetFloat(hash_GreyScale, value);
            // Turning the graphic off and back on makes it redraw with the changed material.
            image.enabled = false;
            image.enabled = true;
        }
        else if (tmpText != null)
        {
            tmpText.fontMaterial.SetFloat(hash_GreyScale, value);
            tmpText.enabled = false;
            tmpText.enabled = true;
        }
    }

    private void Initialize()
    {
        // The flag keeps material copies from being made twice when both Awake and SetGreyScale
        // call this method.
        if (!initialized)
        {
            initialized = true;
            image = GetComponent<Image>();
            //if null, it would be a text
            if (image == null)
            {
                tmpText = GetComponent<TextMeshProUGUI>();
            }
            if (image != null)
            {
                matCopy = Instantiate(image.material);
                image.material = matCopy;
            }
            else if (tmpText != null)
            {
                matCopy = Instantiate(tmpText.fontMaterial);
                tmpText.fontMaterial = matCopy;
            }

            hash_GreyScale = Shader.PropertyToID("_GreyScale");
        }
    }

}
