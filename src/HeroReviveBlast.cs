/*
 * An expanding blast that waits out an unscaled delay, then grows from initSize to endSize over
 * lifeTime. It knocks down anything on the damagable layers that it touches, and destroys itself
 * afterward.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroReviveBlast : MonoBehaviour
{
    public LayerMask damagableLayer;
    public float delay = 1.5f;
    public float lifeTime = 3f;
    public float initSize = 1f;
    public float endSize = 5f;
    public float faintTime = 3f;

    private bool isActivated = false;
    private float expandTimer;
    
    private void Start()
    {
        StartCoroutine(DelayActivate());
    }

    private IEnumerator DelayActivate()
    {
        // The predicate runs once per frame and uses up the delay field itself in real time, so
        // slow motion does not stretch the wait.
        yield return new WaitUntil( delegate() {    if (delay > 0)
                                                    {
                                                        delay -= Time.unscaledDeltaTime;
                                                        return false;
                                                    }
                                                    else
                                                    {
                                                        return true;
                                                    }
        });
        isActivated = true;
        expandTimer = lifeTime;
    }

	// Update is called once per frame
	private void Update ()
    {
        if (!isActivated) return;
        if (expandTimer > 0)
        {
            expandTimer -= Time.deltaTime;
            // Scale follows the elapsed fraction of lifeTime in scaled time. With the defaults,
            // 1.5 s in gives t of 0.5 and a scale of 3. Lerp clamps t, so the frame that
            // overshoots lands on endSize.
            transform.localScale = Mathf.Lerp(initSize, endSize, 1 - expandTimer / lifeTime) * Vector3.one; 
        }
        else if (expandTimer < 0)
        {
            // Destroyed on the frame after the timer goes negative.
            Destroy(gameObject);
        }
	}

    private void OnTriggerEnter(Collider other)
    {
        if (isActivated && CustomMethods.HasLayer(other.gameObject, damagableLayer.value))
        {
            ExecuteEvents.Execute<IFaintable>(other.gameObject, null, delegate (IFaintable x, BaseEventData y)
            {
                x.FallDown(faintTime, false, true, FallDownAnimWay.random);
            });
        }
    }
}
