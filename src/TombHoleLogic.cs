/*
 * Drives a hole effect: Expand and Shrink play the matching Animator state and particles. One
 * second after Shrink, the object goes back to the battle's object pool, and disabling it cancels
 * that pending return.
 */
using UnityEngine;
using System.Collections;

public class TombHoleLogic : MonoBehaviour
{
    #region Fields

    public ParticleSystem fx_expand;
    public ParticleSystem fx_shrink;
    public ParticleSystem fx_loop;
    #endregion

    #region Private properties

    Animator anim;

    float initScale;

    #endregion

    #region Overide methods
    void OnDisable()
    {
        StopAllCoroutines();
    }
    void Awake()
    {
        // Only the x component is kept, so SetSize scales by one factor: initScale 2 with a target
        // scale of (1, 1.5, 1) gives (2, 3, 2).
        initScale = transform.localScale.x;

        anim = GetComponentInChildren<Animator>();
    }
    #endregion

    public void SetSize(Transform target)
    {
        transform.localScale = target.transform.localScale * initScale;
    }
    public void Expand()
    {
        anim.Play("Expand");
        fx_expand.Play();
        if (fx_loop != null)
        {
            fx_loop.Play();
        }
    }
    public void Shrink()
    {
        anim.Play("Shrink");
        fx_shrink.Play();
        if (fx_loop != null)
        {
            fx_loop.Stop();
        }
        StartCoroutine(Die());
    }
    IEnumerator Die()
    {
        yield return new WaitForSeconds(1f);
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
