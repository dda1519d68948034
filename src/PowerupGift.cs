/*
 * A dropped power-up gift. After a white fade it floats up, turns on AutoRotate if present, and
 * saves a new power-up of its genre at the starting tier and level. It then advances collect
 * quests and raises OnPowerupGiftOpen. Next it waits out any chat, shows an unlock title, and
 * waits at least 3 real seconds plus a click before invoking delegataeOnDisappeared.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using Rewired;

[RequireComponent(typeof(MoveToAnimation))]
public class PowerupGift : MonoBehaviour, IDroppable {
    public PowerUp.Genre genre;
	public int startingTier = 1;
	public int startingLevel = 1;
	public float floatHeightOnDropped = 1f;
	public float floatTimeOnDropped = 1f;
	
	protected  MoveToAnimation moveAnim;

	public static Action<PowerUp.Genre> OnPowerupGiftOpen;

	private void Awake()
	{
		moveAnim = GetComponent<MoveToAnimation>();
	}
	
	public void OnDrop()
	{
		OnDrop(1);
	}
	
	public void OnDrop(int num)
	{
		StartCoroutine(OnDroppedCoroutine());
	}
	
	public Action<GameObject> delegataeOnDisappeared
	{
		get;
		set;
	}
	
	
	private IEnumerator OnDroppedCoroutine()
	{
		bool hasFaded = false;
		SingleInstance<ScreenFaderLogic>.Instance.FadeWhite(null, delegate() {hasFaded = true;});

        yield return new WaitUntil(() => hasFaded);

        // Uses the required MoveToAnimation to rise floatHeightOnDropped over floatTimeOnDropped.
        moveAnim.MoveTo(transform.position + Vector3.up * floatHeightOnDropped, floatTimeOnDropped, EaseType.none, null, null);

        yield return new WaitForSeconds(0.5f);

        AutoRotate autoRotate = GetComponent<AutoRotate>();
        if (autoRotate != null) {
            autoRotate.enabled = true;
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Add(new PowerupMetaData(genre, startingTier, startingLevel));

        // Quest progress is given the unique power-up count after the new entry is added.
        Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.powerups, Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.UniquePowerupCount);

        if (OnPowerupGiftOpen != null)
            OnPowerupGiftOpen(genre);

		// One frame passes before inChat is checked, so a chat started that frame is waited on.
		yield return null;
		yield return new WaitWhile(() => Singleton<DialogEventManager>.Instance.inChat);
		
		// The title's name is looked up under the key powerup_{genre}_n.
		string key = string.Format("powerup_{0}_n", genre.ToString());
		string giftName = genre.ToString();
		Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(key, out giftName);
		GameObject cinematicTitle = SingleInstance<PinballUtility>.Instance.ShowCinematicTitle(string.Format(Singleton<TextDatabase>.Instance.uielementData.powerup_gift_unlocked, giftName), 3, 0);
		cinematicTitle.transform.SetAsFirstSibling();

		yield return new WaitForSecondsRealtime(3);

		yield return new WaitUntil(() => Input.GetMouseButtonDown(0));

		if (delegataeOnDisappeared != null) {
			delegataeOnDisappeared(gameObject);
		}
	}

}
