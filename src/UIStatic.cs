/*
 * Static helpers and shared values for UI code: colour presets, tutorial focusing of a button,
 * rect and canvas position maths, and dropdown text translation. The focus helper shows the
 * tutorial mask, overlays a replacement button matched to the original's sprite, pivot and size,
 * and forwards pointer events to the original. HideReplaceButton undoes only part of that setup.
 * ToggleButtonFully pairs Button.interactable with the grey-scale effect defined in
 * UIToggleImageGreyScale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public enum UIRectPoint {bottom, bottomLeft, left, topLeft, top, topRight, right, bottomRight}

public static class UIStatic
{  
    /// <summary>
    /// Colour components are in the 0 to 1 range, so byte values are divided by 255.
    /// </summary>
    public static Color UI_color_positive = new Color(78/255f, 0.8984375f, 0.86328125f, 1);
    public static Color UI_color_normal = new Color(1, 1, 1, 1);
    public static Color UI_color_negative = new Color(207/255f, 0.80859375f, 0.80859375f, 1);

    public static string[] loadingImageNames = new string[] { "bell", "elementtype", "rainingday", "story01", "story02", "story03" };

    public const string STRING_ZERO = "0";

    /// <summary>
    /// The replacement is placed at the original's world position and gets its sprite, pivot and
    /// size. Entering, pressing, clicking, releasing or leaving it is handed on to the original
    /// button, so the original's own handling runs.
    /// </summary>
    public static void FocusMapUIButtonAndRegisterReplaceButton(this UnityEngine.UI.Button button, UnityEngine.UI.Button replaceButton, float focusMaskSize = 512)
    {
		SingleInstance<UITutorialScreenMask>.Instance.Show();

        RectTransform buttonRect = button.gameObject.GetComponent<RectTransform>();
        GameObject focusMask = SingleInstance<MapCanvas>.Instance.ScreenFocusMask(true, button.transform.position, focusMaskSize);
        if (focusMask != null)
        {
            // As the first sibling, the focus mask draws behind the other children of its parent.
            focusMask.transform.SetAsFirstSibling();
        }
        replaceButton.transform.position = button.transform.position;

        //change the target image
        var buttonUIImage = button.GetComponent<Image>();
        replaceButton.GetComponent<Image>().sprite = buttonUIImage.sprite;

        //get pivot
        replaceButton.GetComponent<RectTransform>().pivot = buttonRect.pivot;

        //get the size
        Vector3[] poleCorners = new Vector3[4];
        ((RectTransform)buttonRect.parent).GetLocalCorners(poleCorners);

        // Size is sizeDelta plus the anchor span times the parent's size. For anchors 0 to 1, a
        // parent 800 wide and sizeDelta.x of -20, the width is 780. With equal anchors it is just
        // sizeDelta.x.
        float replaceW = buttonRect.sizeDelta.x + (buttonRect.anchorMax.x-buttonRect.anchorMin.x)*(poleCorners[3].x - poleCorners[0].x);
        float replaceH = buttonRect.sizeDelta.y + (buttonRect.anchorMax.y-buttonRect.anchorMin.y)*(poleCorners[1].y - poleCorners[0].y);
        replaceButton.GetComponent<RectTransform>().sizeDelta = new Vector2(replaceW, replaceH);

        //add trigger to relpaceButton
        EventTrigger trigger = replaceButton.GetOrAddComponent<EventTrigger>();
        // Clearing the entries first keeps repeated calls from adding duplicate forwarders.
        trigger.triggers.Clear();

        EventTrigger.TriggerEvent pointerEnterCallBack = new EventTrigger.TriggerEvent();
        // The event data is cast to PointerEventData before being passed on, which these Button
        // handlers require.
        pointerEnterCallBack.AddListener((eventdata) => { button.OnPointerEnter((UnityEngine.EventSystems.PointerEventData)eventdata); });
        EventTrigger.Entry pointerEnter = new EventTrigger.Entry { callback = pointerEnterCallBack, eventID = EventTriggerType.PointerEnter };
        trigger.triggers.Add(pointerEnter);

        EventTrigger.TriggerEvent pointerDownCallBack = new EventTrigger.TriggerEvent();
        pointerDownCallBack.AddListener((eventdata) => { button.OnPointerDown((UnityEngine.EventSystems.PointerEventData)eventdata); });
        EventTrigger.Entry pointerDown = new EventTrigger.Entry { callback = pointerDownCallBack, eventID = EventTriggerType.PointerDown };
        trigger.triggers.Add(pointerDown);

        EventTrigger.TriggerEvent pointerClickCallBack = new EventTrigger.TriggerEvent();
        pointerClickCallBack.AddListener((eventdata) => { button.OnPointerClick((UnityEngine.EventSystems.PointerEventData)eventdata); });
        EventTrigger.Entry pointerClick = new EventTrigger.Entry { callback = pointerClickCallBack, eventID = EventTriggerType.PointerClick};
        trigger.triggers.Add(pointerClick);

        EventTrigger.TriggerEvent pointerUpCallBack = new EventTrigger.TriggerEvent();
        pointerUpCallBack.AddListener((eventdata) => { button.OnPointerUp((UnityEngine.EventSystems.PointerEventData)eventdata); });
        EventTrigger.Entry pointerUp = new EventTrigger.Entry { callback = pointerUpCallBack, eventID = EventTriggerType.PointerUp };
        trigger.triggers.Add(pointerUp);

        EventTrigger.TriggerEvent pointerExitCallBack = new EventTrigger.TriggerEvent();
        pointerExitCallBack.AddListener((eventdata) => { button.OnPointerExit((UnityEngine.EventSystems.PointerEventData)eventdata); });
        EventTrigger.Entry pointerExit = new EventTrigger.Entry { callback = pointerExitCallBack, eventID = EventTriggerType.PointerExit };
        trigger.triggers.Add(pointerExit);


    }

    public static void HideReplaceButton(this UnityEngine.UI.Button button)
    {
        // This removes only listeners added at runtime, and leaves the EventTrigger entries in
        // place until the next focus call clears them.
        button.onClick.RemoveAllListeners();        
        
        
        button.gameObject.SetActive(false);
    }

	/// <summary>
	/// GetWorldCorners fills the corners clockwise from the bottom-left: 0 bottom-left, 1 top-left,
	/// 2 top-right, 3 bottom-right. The edge points are the midpoints of two corners.
	/// </summary>
	public static Vector3 GetWorldPositionOfUIRect(this Transform ui, UIRectPoint point)
	{
		Vector3[] corners = new Vector3[4];
		RectTransform rt = ui.GetComponent<RectTransform>();
		rt.GetWorldCorners(corners);
		switch (point)
		{
		case UIRectPoint.bottom:
			return (corners [0] + corners [3]) / 2f;
		case UIRectPoint.bottomLeft:
			return corners [0];
		case UIRectPoint.left:
			return ( corners [0] + corners [1] ) / 2f;
		case UIRectPoint.topLeft:
			return corners [1];
		case UIRectPoint.top:
			return (corners [1] + corners [2]) / 2f;
		case UIRectPoint.topRight:
			return corners [2];
		case UIRectPoint.right:
			return ( corners [2] + corners [3] ) / 2f;
		case UIRectPoint.bottomRight:
			return corners [3];
		default:
			// Returns the pivot's world position for any value outside the enum.
			return rt.transform.position;
		}
	}

	public static Vector2 WorldToCanvasPosition(this RectTransform canvas, Camera camera, Vector3 position) 
	{
		// With a 1920x1080 canvas, pivot (0.5,0.5) and a viewport point of (0.75,0.5), the scaled
		// point is (1440,540), and subtracting the pivot offset (960,540) gives (480,0).
		Vector2 canvasPosition = camera.WorldToViewportPoint(position);
		canvasPosition.x *= canvas.sizeDelta.x;
		canvasPosition.y *= canvas.sizeDelta.y;
		canvasPosition.x -= canvas.sizeDelta.x * canvas.pivot.x;
		canvasPosition.y -= canvas.sizeDelta.y * canvas.pivot.y;
		return canvasPosition;
	}

    public static void UpdateTheLanguageOfDropDown(TMP_Dropdown _dropDown)
    {
        string targetText;
        // The caption's current text is used as the lookup key, and text with no entry is left
        // unchanged.
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(_dropDown.captionText.text,out targetText))
        {
            _dropDown.captionText.text = targetText;
        }

        foreach (TMP_Dropdown.OptionData option in _dropDown.options)
        {
            // After translation the option holds the translated text, so a later call changes it
            // only if that text is itself a key.
            if (Singleton<TextDatabase>.Instance.uielementDict.ContainsKey(option.text))
            {
                option.text = Singleton<TextDatabase>.Instance.uielementDict[option.text];
            }
        }
    }

    public static void UpdateTheLanguageOfDropDown(Dropdown _dropDown)
    {
        string targetText;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(_dropDown.captionText.text, out targetText))
        {
            _dropDown.captionText.text = targetText;
        }

        foreach (UnityEngine.UI.Dropdown.OptionData option in _dropDown.options)
        {
            if (Singleton<TextDatabase>.Instance.uielementDict.ContainsKey(option.text))
            {
                option.text = Singleton<TextDatabase>.Instance.uielementDict[option.text];
            }
        }
    }

    public static void ToggleButtonFully(Button button, bool interactable)
    {
        if(button != null)
        {
            button.interactable= interactable;
            // Passes 1 to the grey-scale effects when the button is disabled and 0 when it is
            // enabled.
            int greyScaleValue = interactable ? 0 : 1;
            // Includes the button's own object as well as its active children.
            UIToggleImageGreyScale[] greyScaleEffects = button.GetComponentsInChildren<UIToggleImageGreyScale>();
            foreach(UIToggleImageGreyScale effect in greyScaleEffects)
            {
                effect.SetGreyScale(greyScaleValue);
            }
        }
    }
}
