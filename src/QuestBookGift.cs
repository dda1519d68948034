/*
 * Plays a one-time unlock presentation when the item is dropped, and records in the player's save
 * that the quest book was obtained. On the first drop the screen fades to white and the object
 * moves into the battle UI and pops up. A cinematic title then shows until a click, after which
 * the object shrinks, the static OnGiftOpened event is raised and the object is handed back
 * through delegataeOnDisappeared. Later drops skip the presentation and only report the
 * disappearance after half a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestBookGift : MonoBehaviour, IDroppable
{
    public static Action<System.Object> OnGiftOpened;
    public float ui_cinematic_title_offset = -300;
    public float ui_appearTime = 0.2f;
    public float ui_disappearTime = 0.05f;

    /// <summary>
    /// A drop with no count is treated as a single item; the overload does not read the count.
    /// </summary>
    public void OnDrop()
    {
        this.OnDrop(1);
    }

    public void OnDrop(int num)
    {
        // The flag is set before the coroutine starts, so any second drop, even mid-presentation,
        // takes the short path.
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasObtainedQuestbook)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasObtainedQuestbook = true;
            StartCoroutine(this.OnDroppedCoroutine());
        }
        else
        {
            StartCoroutine(this.OnDroppedEmptyCoroutine());
        }
    }

    /// <summary>
    /// Receives the gift's GameObject when either drop path finishes; while null, nothing is
    /// notified.
    /// </summary>
    public Action<GameObject> delegataeOnDisappeared
    {
        get;
        set;
    }

    IEnumerator OnDroppedEmptyCoroutine()
    {
        yield return new WaitForSeconds(0.5F);
        if (this.delegataeOnDisappeared != null)
        {
            this.delegataeOnDisappeared(this.gameObject);
        }
    }

    IEnumerator OnDroppedCoroutine()
    {
        bool hasFaded = false;
        // Reparenting below waits for the fader's completion callback, so it happens under a white
        // screen.
        SingleInstance<ScreenFaderLogic>.Instance.FadeWhite(null, () => { hasFaded = true; });
        yield return new WaitUntil(() => { return hasFaded; });

        this.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        this.transform.SetAsFirstSibling();
        GetComponent<UIAnimationLogic>().Popup(UIAnimationLogic.PopupType.appear);
        float timer = 0;
        // Counts unscaled time, so the wait lasts ui_appearTime even while time is slowed.
        yield return new WaitUntil(() =>
        {
            if (timer > ui_appearTime)
            {
                return true;
            }
            else
            {
                timer += Time.unscaledDeltaTime;
                return false;
            }
        });
        GameObject cinematicTitle = SingleInstance<PinballUtility>.Instance.ShowCinematicTitle(string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.questBook, Singleton<TextDatabase>.Instance.uielementData.unlocked), 99, ui_cinematic_title_offset);
        cinematicTitle.transform.SetAsFirstSibling();
        // Real-time delay before a left click is accepted, so an early click cannot dismiss the
        // title.
        yield return new WaitForSecondsRealtime(2);
        yield return new WaitUntil(() => { return Input.GetMouseButtonDown(0); });

        // Lerps scale from one toward zero using the timer carried over from the appear wait, and
        // stops once it passes ui_disappearTime.
        yield return new WaitUntil(() =>
        {
            if (timer > ui_disappearTime)
            {
                return true;
            }
            else
            {
                this.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, timer / ui_disappearTime);
                timer += Time.unscaledDeltaTime;
                return false;
            }
        });
        if (OnGiftOpened != null)
            OnGiftOpened.Invoke(this);
        yield return new WaitForSeconds(1);
        if (this.delegataeOnDisappeared != null)
        {
            this.delegataeOnDisappeared(this.gameObject);
        }
    }

}
