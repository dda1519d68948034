/*
 * Drone that fires timed lightning strikes. beginThunder starts a cooldown and briefly enables the
 * strike colliders. While the cooldown runs, Update animates a charge indicator, and when it ends
 * Update raises the static OnCanThunder event. OnTriggerEnter damages attackable objects touched
 * during a strike. canFever shortens the cooldown to one second and adds a second damage hit, a
 * burn effect and a knock-down.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DroneLightningAttack : Drone {
	public LayerMask attackableLayer;
	public Collider[] colliders;
    public GameObject thunder;
    public GameObject clouds;
    private bool thunderState;
    private float stateTimer;

    public float damageMultiplier = 1f;
    public ParticleSystem indicator;
    private float particleNormalSize = 0.75f;
    private float particlePopTimer = 0f;
    public float thunderTimer;
    public bool canFever;
    public delegate void canThunder();
    /// <summary>
    /// Static, so one event is shared by every instance and raised from any instance's Update.
    /// </summary>
    public static event canThunder OnCanThunder;
    
    void Update()
    {
        if (thunderTimer > 0)
        {
            thunderTimer -= Time.deltaTime;
            // stateTimer holds the full cooldown, so this is the elapsed fraction times 0.75.
            // particlePopTimer is held at 0.15 each frame until the countdown ends.
            indicator.startSize = (stateTimer - thunderTimer) / stateTimer * (particleNormalSize);
            particlePopTimer = 0.15f;
        }
        else if (!thunderState)
        {
            // Raised once per strike: thunderState blocks repeats until beginThunder clears it,
            // which happens only without fever.
            if (OnCanThunder != null)
                OnCanThunder();
            thunderState = true;
        }
        if (particlePopTimer > 0)
        {
            particlePopTimer -= Time.deltaTime;
            // Decays from 0.15 to 0, so the size falls from 0.75 + 0.3 = 1.05 to 0.75.
            indicator.startSize = particleNormalSize + (particlePopTimer / 0.5f);
        }
    }

    public bool beginThunder(float thunderCooldown)
    {
        if (thunderTimer <= 0)
        {
            if (!canFever)
            { 
                thunderTimer = thunderCooldown;  
            }
            else
            { 
                thunderTimer = 1;
            }
            stateTimer = thunderTimer;

            // Invoke takes method names as strings, so renaming endThunder or disableColliders
            // silently stops these calls. Colliders stay live for 0.5 s and the visual for 3 s.
            Invoke("endThunder", 3);
            Invoke("disableColliders", .5f);

            thunder.SetActive(true);
            if (!canFever)
                thunderState = false;
            foreach (var p in thunder.GetComponentsInChildren<ParticleSystem>())
                p.Play();
            setColliders(true);

            return true;
        }
        return false;
       
    }

    public void endThunder()
    {
        thunder.SetActive(false);
        setColliders(false);
    }
    private void disableColliders()
    {
        for (int i = 0; i< colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
    }

    public void setColliders(bool state)
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = state;
        }
    }

    private void ApplyDamageToTarget(GameObject target)
    {
        // Every hit uses the fixed CalculatedDamageData.One, not a scaled value.
        ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(CalculatedDamageData.One, true));
    }

	void OnTriggerEnter(Collider other) {
		if (CustomMethods.HasLayer (1 << other.gameObject.layer, attackableLayer.value)) {
            Instantiate (hitEffect, other.transform.position, transform.rotation);
			ApplyDamageToTarget (other.gameObject);
		    if (canFever)
		    {
                ApplyDamageToTarget(other.gameObject);
		        if (ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject))
		        {
		            var effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, normalEffect.attributeOptions, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
		            if (effect != null)
		                ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => x.Add(effect));
		        }
                // The fall-down lasts as long as the configured normal effect duration.
                ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x,y) => x.FallDown(normalEffect.attributeOptions.duration, true, true));
            }
			ApplyEffect(other);
		}
	}
}
