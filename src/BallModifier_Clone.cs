/*
 * The first time a non-clone ball hits an enemy or destructible, one clone of that ball is
 * created. On later such hits the same clone is reactivated if it has been deactivated. While a
 * clone is present, the ball's doll child is hidden, and fever entry and exit are forwarded to the
 * clone's modifier. Clones are cleared when this modifier is disabled.
 */
using UnityEngine;

public class BallModifier_Clone : BallModifier
{
#pragma warning disable 649
    public GameObject fx_lightingShield_instance;
#pragma warning restore 649

    protected GameObject cloneBall;
    protected PinballGameLogic cloneBallGameLogic;

    protected Transform ball_main;
    protected Transform ball_doll;

    protected HeroTwinsLogic heroTwin;

    [Header("Clone")]
    public bool canSpawnClone = true;

    public GameObject CloneBall
    {
        get
        {
            return cloneBall;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Transform.Find returns null when the path is absent, which is why ball_doll is
        // null-checked before use.
        if (ball_main == null)
        {
            ball_main = FindMainBall(pinballGameLogic.transform);
        }

        if (ball_doll == null)
        {
            ball_doll = FindDollBall(pinballGameLogic.transform);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (pinballGameLogic != null)
        {
            pinballGameLogic.ClearClones();
        }
    }

    private Transform FindMainBall(Transform ball)
    {
        return ball.Find("ball_twins_mod/ball_twins_main_mod");
    }

    private Transform FindDollBall(Transform ball)
    {
        return ball.Find("ball_twins_mod/ball_twins_doll_mod");
    }

    public override void HitTarget(GameObject target)
    {
        base.HitTarget(target);

        // Clones never spawn clones of their own, and canSpawnClone can turn spawning off
        // entirely.
        if (pinballGameLogic.IsClone || !canSpawnClone)
        {
            return;
        }

        if (target.HasLayer(GlobalSettings.enemyLayer | GlobalSettings.destructable))
        {
            if (cloneBall == null)
            {
                CreateClone();
            }
            else if(!cloneBall.activeSelf)
            {
                EnableClone();
            }
        }
    }

    protected virtual void CreateClone()
    {
        // If CloneBall returns null, nothing is cached, so the next qualifying hit tries to create
        // the clone again.
        cloneBallGameLogic = pinballGameLogic.CloneBall(true, true, true, true);

        if (cloneBallGameLogic != null)
        {
            cloneBall = cloneBallGameLogic.gameObject;

            if (ball_doll != null)
            {
                ball_doll.gameObject.SetActive(false);
            }
        }
    }

    protected virtual void EnableClone()
    {
        if(cloneBall != null)
        {
            cloneBall.SetActive(true);
            // The reactivated clone is placed one world unit along +z from MyBall.
            cloneBall.transform.position = MyBall.transform.position + Vector3.forward;

            if (ball_doll != null)
            {
                ball_doll.gameObject.SetActive(false);
            }
        }
    }

    public override void EnterFever(float duration = 99f)
    {
        base.EnterFever(duration);

        if (cloneBall != null)
        {
            // The clone always enters fever with 99, whatever duration was passed in.
            cloneBallGameLogic.m_Modifier.EnterFever(99f);
        }

        if (fx_lightingShield_instance != null)
        {
            // The shield is scaled by the square root of the ball's y scale; for example, a scale
            // of 4 gives 2. ExitFever resets it to one.
            fx_lightingShield_instance.transform.localScale = Vector3.one * Mathf.Sqrt(pinballGameLogic.transform.localScale.y);
        }
    }

    public override void ExitFever()
    {
        base.ExitFever();

        if (cloneBall != null)
        {
            cloneBallGameLogic.m_Modifier.ExitFever();
        }

        if (fx_lightingShield_instance != null)
        {
            fx_lightingShield_instance.transform.localScale = Vector3.one;
        }
    }
}
