/*
 * Moves a thorn forward for thrustTime, holds it for stayTime, pulls it back over returnTime and
 * then destroys it. Along the way it damages, and can stun, attackable objects it touches.
 * setRandomThrustDirection or setFixedDirection sinks the thorn below its spawn point and aims it,
 * so the forward thrust starts from below. The trigger callbacks lift the stun once retraction
 * starts or the object leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ThornThrust : MonoBehaviour
{
    //Attributes
    public float thrustDistance;

    public float thrustTime;
    public float returnTime;
    public float stayTime;

    public bool canImpale;
    public float impaleTime;

    public float positionVariance;
    public float depth;

    public float damage;

    public LayerMask attackableLayer;

    public GameObject hitEffect;

    public BattleEffect.BasicParam testAtt;

    //Timer
    private float timer;

    //Script-Chaining
    private void Start()
    {
        // The timer counts down from thrustTime; below 0 it measures the hold, then the return.
        timer = thrustTime;
    }

    public void setRandomThrustDirection()
    {
        // The aim point is picked around the starting position before the thorn sinks by depth, so
        // the thorn faces up toward it.
        Vector3 v = transform.position + new Vector3(Random.Range(-positionVariance, positionVariance), Random.Range(-depth / 4, 0), Random.Range(-positionVariance, positionVariance));
        transform.position = transform.position + new Vector3(Random.Range(-positionVariance, positionVariance), -depth, Random.Range(-positionVariance, positionVariance));

        transform.LookAt(v);
    }

    public void setFixedDirection(Vector3 location)
    {
        // Sinks by depth with horizontal jitter, then aims at location with its own horizontal
        // jitter.
        transform.position = transform.position + new Vector3(Random.Range(-positionVariance, positionVariance), -depth, Random.Range(-positionVariance, positionVariance));

        transform.LookAt(location + new Vector3(Random.Range(-positionVariance, positionVariance), 0, Random.Range(-positionVariance, positionVariance)));
    }

    //Movement
    private void FixedUpdate()
    {
        // Speed is thrustDistance / thrustTime, so distance 2 over 0.2 s moves 10 units per
        // second; with stayTime 1 and returnTime 0.5, the thorn is destroyed 1.7 s after Start.
        if (timer > 0)
        {
            transform.position = transform.position + transform.forward * thrustDistance / thrustTime * Time.deltaTime;
        }
        else
        {
            // Retraction starts once the hold has used up stayTime, at the matching speed
            // thrustDistance / returnTime.
            if (timer <= -stayTime)
            {
                transform.position = transform.position - transform.forward * thrustDistance / returnTime * Time.deltaTime;
            }

            if (timer <= -returnTime - stayTime)
            {
                Destroy(gameObject);
            }
        }

        timer -= Time.deltaTime;
    }

    private void OnTriggerEnter(Collider other)
    {
        // 1 << layer turns the layer index into its mask bit so it can be tested against
        // attackableLayer.
        if (CustomMethods.HasLayer((1 << other.gameObject.layer), attackableLayer.value))
        {
            Instantiate(hitEffect, other.transform.position, transform.rotation);
            // Damage is calculated with the current hero as its source.
            var damageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, null, damage, this.gameObject, DamageCalculator.Param.None);
            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData));
            // Impaling stuns the object for impaleTime and plays its frozen faint animation.
            if (canImpale)
            {
                ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterFaint(impaleTime));
                ExecuteEvents.Execute<CharacterAnim>(other.gameObject, null, (x, y) => x.OnAnimFaint(FaintAnimWay.frozen));
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // Once retraction starts, every physics step releases the stun of any impaled object still
        // overlapping.
        if (timer <= -stayTime && CustomMethods.HasLayer((1 << other.gameObject.layer), attackableLayer.value) && canImpale)
        {
            ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.ExitFaint());
            ExecuteEvents.Execute<CharacterAnim>(other.gameObject, null, (x, y) => x.OnAnimUnfaint());
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // An object leaving the thorn is released even if the thorn has not started retracting.
        if (CustomMethods.HasLayer((1 << other.gameObject.layer), attackableLayer.value) && canImpale)
        {
            ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.ExitFaint());
            ExecuteEvents.Execute<CharacterAnim>(other.gameObject, null, (x, y) => x.OnAnimUnfaint());
        }
    }
}
