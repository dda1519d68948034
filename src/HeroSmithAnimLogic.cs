/*
 * Shows and hides the smith hero's animation props: one prop for map idle, one for evolving, and a
 * staff for steampunk costumes. Each animation entry first hides every prop, so only the props of
 * the current animation stay visible.
 */
using UnityEngine;

public class HeroSmithAnimLogic : HeroAnimLogic
{
    public GameObject idle_prop;
    public GameObject evolve_prop;

    //steam punk
    [Header("Steampunk")]
    public string steamPunk_staffPath = "hero_smith_steampunk_skin(Clone)/Root_M/BackA_M/BackB_M/Chest_M/Scapula_R/Shoulder_R/Elbow_R/Wrist_R/MiddleFinger1_R/MiddleFinger2_R/Staff";
    private Transform steamPunk_staff;

    public override void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
    {
        ClearAnimationProps();
        base.OnAnimIdle(idleWay);
        if (idleWay == IdleAnimWay.map)
        {
            if (idle_prop != null)
            {
                idle_prop.SetActive(true);
                // Restarts the prop's Play state from its beginning each time the idle starts.
                Animator animator = idle_prop.GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    animator.Play("Play", -1, 0);
                }                
            }

            CostumeHandler ch = GetComponent<CostumeHandler>();
            // Matches costume item ids that contain steampunk in any letter case.
            if (ch != null && ch.CurrentCostume != null && CustomMethods.ContainsString(ch.CurrentCostume.ItemId, "steampunk", System.StringComparison.OrdinalIgnoreCase))
            {
                if (steamPunk_staff == null)
                {
                    // Looked up once by child path under this transform and then cached, so the
                    // path must match the instantiated skin's hierarchy.
                    steamPunk_staff = transform.Find(steamPunk_staffPath);
                }
                if (steamPunk_staff != null)
                {
                    steamPunk_staff.gameObject.SetActive(true);
                }                
            }          
        }
    }

    public override void ClearAnimationProps()
    {
        base.ClearAnimationProps();
        if (idle_prop != null)
        {
            idle_prop.SetActive(false);
        }
        if (evolve_prop != null)
        {
            evolve_prop.SetActive(false);
        }
        if (steamPunk_staff != null)
        {
            steamPunk_staff.gameObject.SetActive(false);
        }
    }

    public override void OnAnimEvolve()
    {
        // Props are reset before the base call, so the evolve starts with no idle prop or staff
        // showing.
        ClearAnimationProps();
        base.OnAnimEvolve();
        if (evolve_prop != null)
        {
            evolve_prop.SetActive(true);
            Animator animator = evolve_prop.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.Play("Play", -1, 0);
            }            
        }
    }
}
