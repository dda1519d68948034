/*
 * Droppable gift that plays a reveal sequence for a tier-1 gift on levels 2, 4 and 5; on any other
 * drop it reports itself gone after half a second. The reveal waits for a white fade, reparents
 * the gift onto the battle UI, pops it up and shows a cinematic title. It then waits 2 real
 * seconds plus a click and shrinks the image. Finally it raises the static OnGiftOpened before the
 * per-instance delegataeOnDisappeared. The reveal's timing uses unscaled time, so it keeps running
 * when the time scale is 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class GatchaGift : MonoBehaviour, IDroppable
{
    public Image image;

    public Sprite normal;

    public Sprite precious;

    public Sprite ultimate;

    public static System.Action<object> OnGiftOpened;


    string title;

    public float ui_cinematic_title_offset = -300.0f;

    public float ui_appearTime = 0.20f;
    public float ui_disappearTime = 0.05f;

    public void OnDrop()
    {
        OnDrop(1);
    }

    public void OnDrop(int num)
    {
        // Level 2 always reveals the gift. Levels 4 and 5 reveal it only while the tutorial flags
        // secondGatcha and thirdGatcha are false.
        if (GlobalGameController.Instance.currentLevelPointData.id == 2)
        {
            SetGatcha(1);
            StartCoroutine(OnDroppedCoroutine());
        }
        else if (GlobalGameController.Instance.currentLevelPointData.id == 4
        && GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.secondGatcha == false)
        {
            SetGatcha(1);
            StartCoroutine(OnDroppedCoroutine());
        }
        else if (GlobalGameController.Instance.currentLevelPointData.id == 5
        && GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.thirdGatcha == false)
        {
            SetGatcha(1);
            StartCoroutine(OnDroppedCoroutine());
        }
        else
        {
            StartCoroutine(OnDroppedEmptyCoroutine());
        }
      
    }

    public System.Action<GameObject> delegataeOnDisappeared
    {
        get;
        set;
    }

    public void SetGatcha(int tier)
    {

        // Tiers other than 0, 1 or 2 leave the sprite and title unchanged.
        switch (tier)
        {
            case 0:
                image.sprite = normal;
                title = TextDatabase.Instance.uielementData.gacha_normal_n;
                break;
            case 1:
                image.sprite = precious;
                title = TextDatabase.Instance.uielementData.gacha_precious_n;
                break;
            case 2:
                image.sprite = ultimate;
                title = TextDatabase.Instance.uielementData.gacha_ultimate_n;
                break;
        }
    }

    IEnumerator OnDroppedEmptyCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        if (delegataeOnDisappeared != null)
        {
            delegataeOnDisappeared(this.gameObject);
        }
    }

    IEnumerator OnDroppedCoroutine()
    {
        // Fade first
        bool hasFaded = false;

        ScreenFaderLogic.Instance.FadeWhite(null, () =>
        {
            hasFaded = true;
        });

        yield return new WaitUntil(() => hasFaded);

        // Step 1: Change parent
        this.transform.SetParent(BattleUILogic.Instance.transform, false);
        // As the first sibling, the gift is drawn first, and so sits behind the other children of
        // the battle UI.
        this.transform.SetAsFirstSibling();

        // Step 2: Pop up
        this.GetComponent<UIAnimationLogic>().Popup(UIAnimationLogic.PopupType.appear);

        float timer = 0.0f;

        // Counts unscaled frame time, so the wait ends on the first frame after ui_appearTime (0.2
        // s) has passed.
        yield return new WaitUntil(() =>
        {
            if (timer > ui_appearTime)
            {
                return true;
            }
            timer += Time.unscaledDeltaTime;
            return false;
        });

        // Step 3: Cinematic title
        GameObject cinematicTitle = PinballUtility.Instance.ShowCinematicTitle(title, 99.0f, ui_cinematic_title_offset);
        cinematicTitle.transform.SetAsFirstSibling();


        // The title stays for at least 2 real seconds. The click must come after that, because
        // GetMouseButtonDown only reports the frame the button went down.
        yield return new WaitForSecondsRealtime(2.0f);
        yield return new WaitUntil(() =>
        {
            return Input.GetMouseButtonDown(0);
        });

        // Step 4: Disappear
        timer = 0.0f;

        yield return new WaitUntil(() =>
        {
            if (timer > ui_disappearTime)
            {
                return true;
            }
            // Shrinks the image linearly, so at 0.025 s of the 0.05 s disappear time it is at half
            // size.
            image.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, timer / ui_disappearTime);
            timer += Time.unscaledDeltaTime;
            return false;
        });

        if (OnGiftOpened != null)
        {
            OnGiftOpened(this);
        }

        if (delegataeOnDisappeared != null)
        {
            delegataeOnDisappeared(this.gameObject);
        }
    }
}
