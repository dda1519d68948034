/*
 * Shows queued battle messages one at a time as pooled floating UI texts near an object. Enqueue
 * adds a BattleInfo and wakes the timer. Update then takes one entry at a time, spawns it through
 * SpawnUIInfo and waits at least minInfoStayTime before the next. PlayInstantly spawns at once and
 * leaves the queue alone. InfoStayTimer holds the shared state: above zero means wait, below zero
 * means ready for the next entry, and zero means idle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InfoQueue : MonoBehaviour
{
	public GameObject uiInfoPrefab;
	public UIDynamicText.FloatUpStyle floatStyle;
	public bool isWorldCoodination;
	public bool isWorldCanvas;
	public Vector3 uiPositionOffset;
	public Queue<BattleInfo> queue;
	public Transform specifiedParent;
	public Transform topTransform;

	private UIDynamicText currentInfo;
	private UIDynamicText secondInfo;

	private bool hasSpecifiedParent;
	/// <summary>
	/// Counts down in unscaled time, so messages keep advancing while the game is paused or slowed.
	/// </summary>
	private float InfoStayTimer;
	private float minInfoStayTime = 0.333f;
	public bool clearInfoAfterAnim = true;

	public UIDynamicText CurrentInfo { get { return currentInfo; } }

	private void OnDisable () 
	{
		queue.Clear ();
		if (currentInfo != null) {
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(currentInfo.gameObject, false);
		}
	}

	private void Awake ()
	{
		queue = new Queue<BattleInfo> (10);
		// Cached once here, so assigning specifiedParent after Awake doesn't change where texts
		// are placed or parented.
		hasSpecifiedParent = (specifiedParent != null);

		GenericCharacterBody character = GetComponent<GenericCharacterBody> ();
		if (character != null) {
			topTransform = character.headTop;
		}
	}

	private void Update ()
	{
		if (InfoStayTimer > 0f) {
			InfoStayTimer -= Time.unscaledDeltaTime;
		} else if (InfoStayTimer < 0f) {
			if (queue.Count > 0) {
				BattleInfo newInfo = queue.Dequeue ();

				InfoStayTimer = minInfoStayTime;

				currentInfo = SpawnUIInfo (newInfo);
				currentInfo.SetIcon (newInfo.icon);

				if (floatStyle == UIDynamicText.FloatUpStyle.BattleBroadcast) {
					currentInfo.FadeInUp (newInfo.text, newInfo.color, newInfo.size, clearInfoAfterAnim);
				} else {
					currentInfo.FloatUp (newInfo.text, newInfo.color, newInfo.size, clearInfoAfterAnim);
				}
			} else {
				InfoStayTimer = 0f;
			}
		}
	}

	private UIDynamicText SpawnUIInfo (BattleInfo info) 
	{
		// World-canvas mode returns a world position. World-coordination mode converts to screen
		// pixels through Camera.main. The fallback adds the offset plus one unit up per
		// localScale.y.
		Vector3 pos = transform.position; 

		if (isWorldCanvas) {
			if (topTransform != null) {
				pos = topTransform.position + uiPositionOffset;
			} else {
				pos = transform.position + uiPositionOffset * transform.lossyScale.y;
			}
		} else if (isWorldCoodination) {
			if (topTransform != null) {
				pos = Camera.main.WorldToScreenPoint (uiPositionOffset + topTransform.position); 
			} else {
				pos = Camera.main.WorldToScreenPoint(pos + uiPositionOffset * transform.lossyScale.y);
			}
		} else {
			pos = hasSpecifiedParent ? specifiedParent.position : transform.position;
			pos = pos + (uiPositionOffset + Vector3.up * transform.localScale.y);
		}


		Transform parent = null;
		if (hasSpecifiedParent) {
			parent = specifiedParent;
		} else {
			if (isWorldCanvas) {
				parent = SingleInstance<WorldUILogic>.Instance.transform;
			} else {
				parent = SingleInstance<BattleUILogic>.Instance.floatIndicators;
			}
		}

		GameObject uiInfoObj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (uiInfoPrefab, pos, parent);
		try {
			return uiInfoObj.GetComponent<UIDynamicText> ();
		} catch (System.NullReferenceException ex) {
			throw ex;
		}
	}

	public void Enqueue(BattleInfo info) {
		queue.Enqueue (info);
		// Only wakes an idle queue; the tiny positive value drops below zero on the next Update,
		// so the first message appears almost at once.
		if (InfoStayTimer == 0f) {
			InfoStayTimer = 0.01f;
		}
	}
	
	public void PlayInstantly (BattleInfo info) {
		UIDynamicText uiDynamicText = SpawnUIInfo (info); 
		uiDynamicText.SetIcon (info.icon);
		if (floatStyle == UIDynamicText.FloatUpStyle.BattleBroadcast) {
			uiDynamicText.FadeInUp (info.text, info.color, info.size, clearInfoAfterAnim);
		} else {
			uiDynamicText.FloatUp (info.text, info.color, info.size, clearInfoAfterAnim);
		}
	}

	public void Reset () {
		queue.Clear ();
		InfoStayTimer = 0f;
	}
}
