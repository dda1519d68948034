/*
 * Creates dialog bubbles from one of two prefabs and starts their text display. A bubble goes one
 * of three ways: under a UI anchor, onto the global UI canvas at a given position, or into the
 * world UI dialog panel with a camera-facing component. The hero helpers look up anchors in the
 * battle UI's hero sequence and then go through the anchor path. The canvas reference is fetched
 * lazily and cached.
 */
using UnityEngine;
using System;

public class DialogManager : Singleton<DialogManager>
{
	protected DialogManager()
	{ }

	RectTransform canvas;
	public RectTransform Canvas {
		get {
			// Fetched from the UIGlobalCanvas singleton on first access and cached. Unity's
			// overloaded null check also refetches it if the cached canvas was destroyed.
			if(canvas == null)
			{
				canvas = Singleton<UIGlobalCanvas>.Instance.GetComponent<RectTransform>();
			}

			return canvas;
		}
	}

	public UIDialogBubble uiDialogBubble_lowRight_small;
	public UIDialogBubble uiDialogBubble_upperLeft_mid;

	public enum DialogBubbleStyle
	{
		none = 0,
		upperLeft_mid = 1,
		lowerRight_small =2
	}

	/// <summary>
	/// The default wait bounds handed to each bubble's StartDialog.
	/// </summary>
	const float defaultMinWait = .2f;
	const float defaultMaxWait = 999;

	/// <summary>
	/// The default minimum wait for the world-canvas overloads; it has the same value as
	/// defaultMinWait.
	/// </summary>
	const float minAfter = .2f;
	public UIDialogBubble ShowDialogByAnchor(RectTransform anchor, Vector2 offset, string txt, DialogBubbleStyle bubbleStyle, Color fontColor, Color bubbleColor, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait)
	{
		UIDialogBubble uiDialogBubblePrefab = uiDialogBubble_lowRight_small;
		// Only upperLeft_mid picks the upper-left prefab, so both none and lowerRight_small fall
		// through to the small lower-right bubble.
		if (bubbleStyle == DialogBubbleStyle.upperLeft_mid)
			uiDialogBubblePrefab = uiDialogBubble_upperLeft_mid;


		UIDialogBubble uiDialogBubble = Instantiate(uiDialogBubblePrefab) as UIDialogBubble;
		RectTransform tf = anchor.GetComponent<RectTransform>();

		// Passing false keeps the prefab's local layout relative to the anchor instead of
		// preserving its world placement.
		uiDialogBubble.transform.SetParent(anchor, false);


		// Anchored bubbles always use the typing style and pass false for the fourth argument,
		// where the world-canvas path passes true.
		uiDialogBubble.StartDialog(
			txt, 
			_minWait,
			_maxWait
			, false,
			bubbleColor,
			fontColor,
			UIDialogBubble.Style.typing
		);		

		return uiDialogBubble;
	}

	public UIDialogBubble ShowDialog(Vector3 position, Vector2 offset, string txt,DialogBubbleStyle bubbleStyle,  Color fontColor, Color bubbleColor, UIDialogBubble.Style _style = UIDialogBubble.Style.typing, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait)
	{
		UIDialogBubble uiDialogBubblePrefab = uiDialogBubble_lowRight_small;
		if(bubbleStyle == DialogBubbleStyle.upperLeft_mid)
			uiDialogBubblePrefab = uiDialogBubble_upperLeft_mid;

		
		// Only x and y are offset, and z is dropped. For example, position (100, 200, 5) with
		// offset (-50, 0) gives (50, 200).
		Vector2 finalPosition = new Vector2(position.x + offset.x, position.y + offset.y);

		UIDialogBubble uiDialogBubble = Instantiate(uiDialogBubblePrefab) as UIDialogBubble;
		RectTransform tf = uiDialogBubble.GetComponent<RectTransform>();
		// The bubble is still unparented here, so this value equals its local position. SetParent
		// with false then keeps it as the position relative to Canvas.
		tf.position = finalPosition;
		
		tf.SetParent(Canvas, false);
		tf.localScale = Vector3.one;


		uiDialogBubble.StartDialog(
			txt, 
			_minWait,
			_maxWait
			, false,
			bubbleColor,
			fontColor,
			_style		
		);		

		return uiDialogBubble;
	}

	public const float worldCanvasSmallBubbleSize = 0.7f;

	public UIDialogBubble ShowDialogInWorldCanvas(Vector3 position, Vector2 offset, string txt, DialogBubbleStyle bubbleStyle, UIDialogBubble.Style _style = UIDialogBubble.Style.typing, float _minWait = minAfter, float _maxWait = defaultMaxWait, float bubbleSize = 1)
	{
		// Forwards to the full overload with no begin or end callbacks.
		return ShowDialogInWorldCanvas(position, offset, txt, bubbleStyle, null, null, _style, _minWait, _maxWait, bubbleSize);
	}

	public UIDialogBubble ShowDialogInWorldCanvas(Vector3 position, Vector2 offset, string txt, DialogBubbleStyle bubbleStyle, float bubbleSize = 1)
	{
		// Forwards with no callbacks, the typing style and the default wait bounds, leaving only
		// the size adjustable.
		return ShowDialogInWorldCanvas(position, offset, txt, bubbleStyle, null, null, UIDialogBubble.Style.typing, minAfter, defaultMaxWait, bubbleSize);
	}

	public UIDialogBubble ShowDialogInWorldCanvas(Vector3 position, Vector2 offset, string txt, DialogBubbleStyle bubbleStyle, Action OnDialogBegan, Action OnDialogOver, UIDialogBubble.Style _style = UIDialogBubble.Style.typing, float _minWait = minAfter, float _maxWait = defaultMaxWait, float bubbleSize = 1)
	{
		UIDialogBubble uiDialogBubblePrefab = uiDialogBubble_lowRight_small;
		if (bubbleStyle == DialogBubbleStyle.upperLeft_mid)
			uiDialogBubblePrefab = uiDialogBubble_upperLeft_mid;


		// The Vector2 offset is widened with z = 0, so only x and y shift.
		Vector3 finalPosition = position + (Vector3)offset;

		UIDialogBubble uiDialogBubble = Instantiate(uiDialogBubblePrefab) as UIDialogBubble;
		// The shared field is overwritten on every call, so it refers only to the most recently
		// created world bubble's component.
		lookatCameraComp = uiDialogBubble.GetOrAddComponent<AlwaysLookAtCamera>();
		lookatCameraComp.maxDistanceToCamera = 30f;
		RectTransform tf = uiDialogBubble.GetComponent<RectTransform>();
		tf.transform.position = finalPosition;
		
		// No worldPositionStays argument is given, so the world position set above is kept. Scale
		// is set after parenting, so bubbleSize is relative to the panel.
		tf.SetParent(SingleInstance<WorldUILogic>.Instance.dialogPanel);
		tf.localScale = Vector3.one * bubbleSize;

		// The callbacks are assigned before StartDialog so they are in place when the dialog
		// starts.
		uiDialogBubble.OnDialogBegan = OnDialogBegan;
		uiDialogBubble.OnDialogOver = OnDialogOver;

		uiDialogBubble.StartDialog(
			txt,
			_minWait,
			_maxWait
			, true,
			_style
		);

		return uiDialogBubble;
	}
	public AlwaysLookAtCamera lookatCameraComp;

	public UIDialogBubble FirstHeroFastDialog(string text, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait)
	{
		// Always targets the first hero anchor.
		RectTransform rt = BattleUILogic.Instance.heroSequenceUI.heroDialogAnchors[0];
		UIDialogBubble uiDialogBubble = ShowDialogByAnchor(rt, new Vector2(0,0), text, DialogManager.DialogBubbleStyle.upperLeft_mid, Color.black, Color.white, _minWait, _maxWait);		
		return uiDialogBubble;
	}



	public UIDialogBubble HeroIconFastDialog(int id, string text, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait)
	{
		RectTransform rt = null;
		// An id in range uses its own anchor. An out-of-range id falls back to anchor 0 only when
		// exactly one anchor exists; otherwise the call logs and returns null. With 3 anchors, id
		// 5 gives null; with 1 anchor, id 2 gives anchor 0.
		if(id < BattleUILogic.Instance.heroSequenceUI.heroDialogAnchors.Count)
		{
			rt = BattleUILogic.Instance.heroSequenceUI.heroDialogAnchors[id];
		}
		else if(BattleUILogic.Instance.heroSequenceUI.heroDialogAnchors.Count == 1)
		{
			rt = BattleUILogic.Instance.heroSequenceUI.heroDialogAnchors[0];
		}
		else
		{
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.DIALOG, DebugLogUtility.Degree.HIGH))
				Debug.LogErrorFormat("Failed to find hero ui anchor of id {0}", id);
			return null;
		}
		UIDialogBubble uiDialogBubble = ShowDialogByAnchor(rt, new Vector2(-50, 0), text, DialogManager.DialogBubbleStyle.upperLeft_mid, Color.black, Color.white,_minWait, _maxWait);

		return uiDialogBubble;
	}

	public UIDialogBubble HeroIconFastDialog(Hero hero,string text, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait)
	{
		// FindIndex compares by reference. A hero not in the current player's sequence gives -1,
		// and no bubble is shown.
		int id = GlobalGameController.Instance.CurrentPlayer.heroSequence.heros.FindIndex(h => h == hero);
		if (id > -1)
		{
			return HeroIconFastDialog(id, text, _minWait, _maxWait);
		}
		return null;
	}
}
