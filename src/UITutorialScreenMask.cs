/*
 * A single-instance screen mask that starts invisible and lets clicks through. Show fades it to an
 * alpha of 0.5, or 0.8 with darkMask, and makes it catch clicks. Clicks then raise the static
 * OnScreenMaskClicked event while interactable is true. Hide fades it out over 0.3 seconds and
 * stops it blocking clicks.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITutorialScreenMask : SingleInstance<UITutorialScreenMask>,IPointerDownHandler
{
    public static event Action OnScreenMaskShown;
    public static event Action OnScreenMaskClicked;
    public static event Action OnScreenMaskHide;

    public bool darkMask = false;


	bool inTutorial =false;
	bool interactable = true;

    private Animator anim;
    private Image image;
    private int originalSiblingIndex;

    protected UITutorialScreenMask() { }

    private void Awake()
    {
        image = GetComponent<Image>();
		EnableImage ();
		// The image is enabled but its renderer alpha is set to zero, so later CrossFadeAlpha
		// calls fade it in from invisible.
		image.canvasRenderer.SetAlpha (0.0f);
		image.raycastTarget = false;        
        // The starting sibling index is stored for ResetToOriginalSiblingIndex.
        originalSiblingIndex = transform.GetSiblingIndex();
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData data)
    {
        if (!interactable)
            return;

        if (OnScreenMaskClicked != null)
            OnScreenMaskClicked();
    }

    

    public void Hide()
    {
        // The last argument makes the fade ignore Time.timeScale.
        image.CrossFadeAlpha(0f, 0.3f, true);
        image.raycastTarget = false;
        if (OnScreenMaskHide != null)
            OnScreenMaskHide();   
    }

	public void Show()
	{     
        float alphaValue = 0.5f;
        if (darkMask) alphaValue = 0.8f;  

		image.CrossFadeAlpha (alphaValue, 0.3f, true);
		image.raycastTarget = true;

        if (OnScreenMaskShown != null)
            OnScreenMaskShown();
	}

	public void EnableImage(){
		image.enabled = true;
	}

	public void DisableImage(){
		image.enabled = false;
	}

    public void ResetToOriginalSiblingIndex()
    {
        transform.SetSiblingIndex(originalSiblingIndex);
    }

}
