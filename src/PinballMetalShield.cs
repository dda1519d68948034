/*
 * Lets a ball's shield hit enemies. Init stores the owner, ball and BallModifier, and SetActive
 * toggles both the flag and the trail. An enemy-layer collider with NormalBounceLogic is checked
 * against the ball's collider and position, and on a hit the enemy goes to BallModifier.HitTarget.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class PinballMetalShield : MonoBehaviour, IActive
{
    Character owner;
    GameObject ball;
    BallModifier ballMod;
    public GameObject trail;
    bool isActive;

    public void Init(Character _owner, GameObject _ball, BallModifier _ballMod)
    {
        this.owner = _owner;
        this.ball = _ball;
        this.ballMod = _ballMod;
    }
    public void SetActive(bool active)
    {
        this.isActive = active;
        trail.SetActive(active);
    }

    public bool IsActivated
    {
        get { return isActive; }
    }

    void OnTriggerEnter(Collider other)
    {
        // Nothing happens until Init has set an owner and SetActive(true) has run.
        if (!isActive || owner == null)
        {
            return;
        }
        if (CustomMethods.HasLayer(1 << other.gameObject.layer, GlobalSettings.enemyLayer))
        {
            var bounceComponent = other.GetComponent<NormalBounceLogic>();
            if (bounceComponent == null)
            {
                return;
            }
            if (bounceComponent.CheckBallHitModifier(ball.GetComponent<Collider>(), ball.transform.position))
            {
                ballMod.HitTarget(other.gameObject);
            }
        }
    }
}
