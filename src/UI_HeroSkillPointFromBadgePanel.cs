/*
 * Plays a reward animation: badges appear one by one in a ring, then fly together and shrink at
 * the centre. A single full-size badge then replaces them and flies to skillpointDestination, and
 * the panel hides itself. animationCoroutine drives the sequence and sets isPlayingAnimation while
 * it runs; onPressed can stop it early and close the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UI_HeroSkillPointFromBadgePanel : MonoBehaviour
{
    public GameObject badgeImage;
    public Transform skillpointDestination;
    public float distanceFromCenter;
    public float timeBetweenBadgeAppearances;
    public float flyingTime;
    private bool isPlayingAnimation = false;
    private List<GameObject> objList = new List<GameObject>();

    public void playAnimation(Hero hero)
    {
        closePanel();
    }

    public IEnumerator animationCoroutine(Hero hero)
    {
        isPlayingAnimation = true;
        GameObject badge = null;
        // Spreads the badges evenly round a circle; with four badges per skill point the step is
        // π/2.
        float anglePerInstance = (Mathf.PI * 2) / Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT;
        for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT; i++)
        {
            yield return new WaitForSeconds(timeBetweenBadgeAppearances);
            badge = Instantiate(badgeImage, transform.position, Quaternion.identity);
            badge.transform.SetParent(this.gameObject.transform);
            badge.transform.localScale = Vector3.one * 0.75f;
            // Negating the angle walks the ring clockwise: with four badges they land right of,
            // below, left of, then above the centre, each distanceFromCenter away.
            badge.transform.position = transform.position + new Vector3(Mathf.Cos(-anglePerInstance * i) * distanceFromCenter, Mathf.Sin(-anglePerInstance * i) * distanceFromCenter, 0f);
            badge.GetComponent<UnityEngine.UI.Image>().sprite = hero.SoloBadgeIcon;
            badge.GetComponent<UISpriteShine>().Shine();
            objList.Add(badge);
        }
        yield return new WaitForSeconds(timeBetweenBadgeAppearances);
        // All badges move and shrink to quarter scale together, and ignoretimescale keeps the
        // tweens running while game time is paused.
        for (int i = 0; i < objList.Count; i++)
        {
            iTween.MoveTo(objList[i], iTween.Hash("position", transform.position, "time", flyingTime, "ignoretimescale", true));
            iTween.ScaleTo(objList[i], iTween.Hash("scale", Vector3.one * 0.25f, "time", flyingTime, "ignoretimescale", true));
        }
        yield return new WaitForSeconds(flyingTime);
        for (int i = 0; i < objList.Count; i++)
        {
            objList[i].SetActive(false);
        }
        // A fresh full-size badge at the centre stands for the combined badges once they are
        // hidden.
        badge = Instantiate(badgeImage, transform.position, Quaternion.identity);
        badge.transform.SetParent(this.gameObject.transform);
        badge.transform.localScale = Vector3.one;
        badge.transform.localPosition = Vector3.zero;
        badge.GetComponent<UnityEngine.UI.Image>().sprite = hero.SoloBadgeIcon;
        badge.GetComponent<UISpriteShine>().Shine();
        yield return new WaitForSeconds(timeBetweenBadgeAppearances);
        iTween.MoveTo(badge, iTween.Hash("position", skillpointDestination.position, "time", flyingTime, "ignoretimescale", true));
        yield return new WaitForSeconds(flyingTime);
        badge.SetActive(false);
        isPlayingAnimation = false;
        closePanel();
    }

    public void onPressed()
    {
        if (isPlayingAnimation)
        {
            // Stops the running sequence so it can't go on and close the panel again.
            StopAllCoroutines();
            closePanel();
        }
        else
        {
            closePanel();
        }
    }

    public void closePanel()
    {
        this.gameObject.SetActive(false);
    }
}
