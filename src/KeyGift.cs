/*
 * A dropped key item: dropping it sets the save's hasGalleryKey flag and plays a reveal. The
 * reveal hides the model during a white fade, floats it up, shows a title and raises OnGiftOpened.
 * Once the player dismisses it or time runs out, delegataeOnDisappeared is invoked with the
 * object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using Rewired;

public class KeyGift : MonoBehaviour, IDroppable {
    public static Action<System.Object> OnGiftOpened;
    ParticleSystem ps;

    public float floatHeightOnDropped = 1f;
    public float floatTimeOnDropped = 1f;

    void Awake() {
        ps = GetComponentInChildren<ParticleSystem>();
    }

    public void OnDrop() {
        OnDrop(1);
    }

    public void OnDrop(int num) {
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasGalleryKey) {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasGalleryKey = true;
        }
        StartCoroutine(OnDroppedCoroutine());
    }

    public Action<GameObject> delegataeOnDisappeared {
        get;
        set;
    }

    IEnumerator OnDroppedCoroutine() {
        Renderer m_Renderer = GetComponentInChildren<Renderer>();
        // The renderer and particles stay off until the white fade reports it is done.
        m_Renderer.enabled = false;

        if (ps != null) {
            ps.Stop();
        }

        bool hasFaded = false;
        SingleInstance<ScreenFaderLogic>.Instance.FadeWhite(null, delegate () { hasFaded = true; });

        yield return new WaitUntil(() => hasFaded);
        m_Renderer.enabled = true;

        if (ps != null) {
            ps.Play();
        }


        // Rises floatHeightOnDropped over floatTimeOnDropped in scaled time. For example, 1 unit
        // over 1 second moves at 1 unit per second.
        float speed = floatHeightOnDropped / floatTimeOnDropped;
        float timer = floatTimeOnDropped;
        yield return new WaitUntil(() => {
            if (timer <= 0)
                return true;
            else {
                timer -= Time.deltaTime;
                transform.Translate(Vector3.up * speed * Time.deltaTime);
                return false;
            }
        });

        GameObject cinematicTitle = SingleInstance<PinballUtility>.Instance.ShowCinematicTitle(Singleton<TextDatabase>.Instance.uielementData.labKey, 3, 0);

        timer = 0.5f;
        // Waits half a real second after the title appears before raising OnGiftOpened.
        yield return new WaitUntil(() => {
            if (timer <= 0)
                return true;
            else {
                timer -= Time.unscaledDeltaTime;
                return false;
            }
        });

        if (OnGiftOpened != null)
            OnGiftOpened(this);

        timer = 3;
        yield return new WaitUntil(() => {
            // The timer starts at 3 and a click counts only once it drops below 1. So a click ends
            // the wait only after about 2 real seconds, and without a click it ends at 3.
            if (timer < 1 && Input.GetMouseButtonDown(0))
                return true;
            else {
                if (timer > 0) {
                    timer -= Time.unscaledDeltaTime;
                    return false;
                }
                else {
                    return true;
                }
            }
        });

        yield return new WaitForSeconds(1f);

        if (delegataeOnDisappeared != null) {
            delegataeOnDisappeared(gameObject);
        }
    }
}
