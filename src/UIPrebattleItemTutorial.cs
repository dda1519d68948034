/*
 * Drives a prebattle shop tutorial that points at the purchase button holding an item of type T.
 * On enable, the subclass's RunTutorial decides whether it runs; if not, only this component is
 * destroyed. StartTutorialCoroutine blocks touches, finds the button among the children, shows a
 * floating finger and a focus mask over it, plays an item-specific mentor chat and puts the
 * tutorial item onto the button. Clicking the button calls OnClick, which removes the finger,
 * masks and listener and then calls CompleteTutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UIPrebattleItemTutorial<T> : MonoBehaviour where T : PrebattleItem {

	public GameObject fingerPrefab;

	public Button fightButton;
	
	/* 手指动画相关 */
	public Vector3 ui_finger_offset_prebattleItem = new Vector3(0,80,0);

	/* 屏幕聚焦相关 */
	public float screenFocus_size_prebattleBtn = 512f;
	public float screenFocus_size_fightBtn = 800f;
	
	/* UI布局相关 */
	protected Button replaceButton;
	private UIPreBattlePurchaseButtons ui_btn_preBattlePurchase;
	
	/* 系统相关流程 */
	protected Player player;
	protected GameObject ui_finger;

	protected bool inTutorial = false;
	
	private Button btn;
	
	protected virtual void OnEnable () {
		replaceButton = SingleInstance<UI_CanvasOverlay>.Instance.replaceButton;
		
		// RunTutorial may write the save's completion flag as a side effect, so it is called once
		// per enable.
		if(!RunTutorial(Singleton<GlobalGameController>.Instance.CurrentPlayer)) 
		{
			Destroy(this);
			return;
		}
		
		StartCoroutine(StartTutorialCoroutine());
	}

	protected virtual void OnDisable () {

		// The finger exists only if the tutorial got past the button search; if OnClick already
		// destroyed it, Unity's null check skips this.
		if(inTutorial && ui_finger!=null) 
		{
			Destroy(ui_finger);
		}

	}
	
	protected bool FindPrebattleItemPurchaseButton<T0>(){
		// Only active children are searched, since GetComponentsInChildren excludes inactive ones
		// by default; the first button whose item is a T0 is cached.
		foreach(var comp in GetComponentsInChildren<UIPreBattlePurchaseButtons>()){
			if(comp.getItem is T0){
				ui_btn_preBattlePurchase = comp;
				return true;
			}
		}
		
		return false;
	}

	protected virtual IEnumerator StartTutorialCoroutine() {
		SingleInstance<UI_CanvasOverlay>.Instance.avoidTouchMask.SetActive (true);
		
		yield return null;
		
		//if we can't find the ui button, then abolish
		if(!FindPrebattleItemPurchaseButton<T>()) {
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH)){
				Debug.LogError("Can't find target prebattle item purchase button");
			}
			// The coroutine ends before inTutorial is set, so OnDisable has nothing to clean up.
			yield break;
		}
		
		inTutorial = true;
		player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
		// This static flag is shared by every UIPreBattlePurchaseButtons; CompleteTutorial clears
		// it.
		UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = true;
		
		/* 指示手指 */
		ui_finger = Instantiate(fingerPrefab) as GameObject;
		ui_finger.transform.SetParent(SingleInstance<MapCanvas>.Instance.canvasOverlay.transform,false);
		ui_finger.transform.localScale *= 0.5f;
        // The finger sits at the button's top edge plus the offset, 80 units higher with the
        // default (0,80,0).
        ui_finger.transform.position = ui_btn_preBattlePurchase.transform.GetWorldPositionOfUIRect(UIRectPoint.top) + ui_finger_offset_prebattleItem;
		
		ui_finger.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_2");
		
		/* 聚焦 */
		btn = ui_btn_preBattlePurchase.GetComponentInChildren<Button>();
		btn.onClick.AddListener(OnClick);
		UIStatic.FocusMapUIButtonAndRegisterReplaceButton(
			btn,
			replaceButton,
			screenFocus_size_prebattleBtn);
		
		replaceButton.gameObject.SetActive(false);
		
		string topic = string.Empty;
		// Energy and mercenary only pick a topic, which is played after the item swap. Revive
		// plays its mentor chat here and leaves topic empty, so the final chat is skipped. Each
		// branch resets its item's purchased flag.
		if(ui_btn_preBattlePurchase.getItem is PrebattleItemEnergy) {
			topic = "c1_d17";
			player.currentSave.tutorialData.purchasedPrebattleEnergy = false;
		}
		else if(ui_btn_preBattlePurchase.getItem is PrebattleItemRevive) {
			yield return Singleton<UIGlobalCanvas>.Instance.uiMentor.ChatCoroutine(Singleton<TextDatabase>.Instance.dialogData.buyRevive, 4, false);
			player.currentSave.tutorialData.purchasedPrebattleRevive = false;
		}
		else if(ui_btn_preBattlePurchase.getItem is PrebattleItemMercenary) {
			topic = "c1_d35";
			player.currentSave.tutorialData.purchasedPrebattleMercenary = false;
		}
		
		//需要将商店中的指定物品替换为需要教学的物品
		if (ui_btn_preBattlePurchase != null) {
			// Puts the first item of type T from the player's prebattle list onto the button; if
			// none matches, the button keeps its item.
			foreach (var item in player.purchaseBeforeBattle) {
				if (item is T) {
					ui_btn_preBattlePurchase.setItem (item);
					break;
				}
			}
		}
		
		if(topic.Length>0) {
			yield return Singleton<DialogEventManager>.Instance.ChatCoroutine(topic, false, false, 4);
		}
		
		// The replace button stays hidden for the whole chat and is shown again only once the
		// dialog ends.
		replaceButton.gameObject.SetActive(true);
	}

	protected void OnClick ()
	{
		ui_finger.SetActive(false);
		Destroy(ui_finger);
		
		// Removing its own listener means OnClick runs at most once per tutorial.
		btn.onClick.RemoveListener(OnClick);
		replaceButton.gameObject.SetActive(false);
		
		SingleInstance<UITutorialScreenMask>.Instance.Hide();
		SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, default(Vector2), 512f);

		SingleInstance<UI_CanvasOverlay>.Instance.avoidTouchMask.SetActive (false);
		
		CompleteTutorial();
	}
	
	protected virtual bool RunTutorial(Player player){
		return false;
	}
	
	protected virtual void CompleteTutorial(){
		UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = false;
	}
}
