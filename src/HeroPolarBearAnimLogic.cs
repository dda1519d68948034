/*
 * Adds polar-bear props and evolve effects to the base hero animation logic. Idle and evolve first
 * call ClearAnimationProps, which hides the idle prop, stops both evolve particle systems and
 * zeroes the halo scale, so each state starts with no props. Map idle then shows the prop. Evolve
 * plays the halo and starts a coroutine that grows it and later starts the second effect.
 */
using UnityEngine;
using System.Collections;

public class HeroPolarBearAnimLogic : HeroAnimLogic
{
    public GameObject idle_prop;

    public ParticleSystem fx_evolve_halo;
    public ParticleSystem fx_evolve;

    public override void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
    {
        ClearAnimationProps();

        base.OnAnimIdle(idleWay);

        if (idleWay == IdleAnimWay.map)
        {
            if (idle_prop != null)
                idle_prop.SetActive(true);
        }
    }

    public override void OnAnimEvolve()
    {
        ClearAnimationProps();

        base.OnAnimEvolve();

        if (fx_evolve_halo != null)
        {
            fx_evolve_halo.Play();
            StartCoroutine(EvolveCoroutine());
        }
    }

    /// <summary>
    /// Runs in unscaled time until the halo stops or 6.5 s pass. For the first 2.2 s the halo scale
    /// lerps from zero to 0.5, reaching 0.25 at 1.1 s; after that, fx_evolve is started if it is
    /// not already playing.
    /// </summary>
    IEnumerator EvolveCoroutine()
    {
        float timer = 0;
        yield return new WaitUntil(() =>
        {
            if (!fx_evolve_halo.isPlaying)
                return true;

            if (timer > 6.5f)
                return true;

            timer += Time.unscaledDeltaTime;

            Vector3 scale = new Vector3(0.5f,0.5f,0.5f);
            if (timer < 2.2f)
            {
                fx_evolve_halo.transform.localScale = Vector3.Lerp(Vector3.zero, scale, timer / 2.2f);
            }
            else
            {
                if (!fx_evolve.isPlaying)
                    fx_evolve.Play();
            }

            return false;
        });
    }

    public override void OnAnimEvovleFinished()
    {
        base.OnAnimEvovleFinished();

        ClearAnimationProps();
    }

    public override void ClearAnimationProps()
    {
        base.ClearAnimationProps();

		if (idle_prop != null)
        	idle_prop.SetActive(false);

        if (fx_evolve_halo != null)
        {
            fx_evolve_halo.Stop();
            // The evolve halo is hidden at zero scale after it stops.
            fx_evolve_halo.transform.localScale = Vector3.zero;
        }

        if (fx_evolve != null)
            fx_evolve.Stop();
    }
}
