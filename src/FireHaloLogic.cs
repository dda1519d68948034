/*
 * Spreads burning from one burning character to nearby zombies. SetSource links the halo to a burn
 * effect and builds a weaker burn setup from it. Update then checks the stage's living zombies on
 * a timer. A zombie within the radius gets a pooled burn carrying the source's visual and damage
 * modifiers, but only while the source burn is active and strong enough. SetSource must run before
 * the first check, because that check reads source.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FireHaloLogic : MonoBehaviour,IHasOwner<Character>
{
    public BattleEffectBurn source;
    public float fireHaloRadius = 2f;
    public float refreshTime = 1f;
    /// <summary>
    /// The source's FireDegree must be above this value before the fire spreads.
    /// </summary>
    public float fireContagiousSize = 0.6f;

    float refreshTimer;
    BattleEffect.BasicParam burnEffectData;

    Character sender;

    public void SetSource(BattleEffectBurn _source)
    {
        source = _source;
        sender = source.Sender;
        // Spread burns last three quarters as long as the source: 4 seconds becomes 3. They start
        // at degree 1 and are marked as infected.
        burnEffectData.duration = source.param.duration*0.75f;
        burnEffectData.initDegree = 1f;
        burnEffectData.isInfected = true;
    }

    void OnEnable()
    {
        // With the timer at 0, the first Update only counts down. The first check runs on the next
        // frame, and later checks about every refreshTime seconds.
        refreshTimer = 0;
    }
    void Update()
    {
        if (refreshTimer < 0)
        {
            refreshTimer = refreshTime;
            CheckZombiesNearby();
        }
        else
        {
            refreshTimer -= Time.deltaTime;
        }
    }

    void CheckZombiesNearby()
    {
        float dsq;
        var alivedZombies = BattleController.Instance.CurrentStage.alivedZombies;
        for (int i = 0; i < alivedZombies.Count; i++)
        {
            GameObject zombie = alivedZombies[i];
            // The character already burning from the source is skipped.
            if (zombie == source.Target)
                continue;

            // Squared distances are compared, which avoids a square root: a radius of 2 becomes a
            // limit of 4.
            dsq = Vector3.SqrMagnitude(zombie.transform.position - transform.position);
            if (dsq > fireHaloRadius * fireHaloRadius)
                continue;

            if (source.IsActivated && source.FireDegree > fireContagiousSize)
            {
                IEffectable ie = zombie.GetComponent<IEffectable>();
                // Zombies with no effect component, or that already burn, are left alone, so a
                // zombie never gets a second burn from the halo.
                if (ie == null || ie.ContainsEffect(BattleEffectName.burn))
                    continue;
                // The pooled burn takes this halo's owner as sender and copies the source's prefab
                // override and damage modifiers, so spread fire looks and hits like the original.
                BattleEffect effec = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burnEffectData, sender);
                ((BattleEffectBurn)effec).override_fx_burn_prefab = source.override_fx_burn_prefab;
                ((BattleEffectBurn)effec).fireDamageMultiplierMod = source.fireDamageMultiplierMod;
                ((BattleEffectBurn)effec).fireDamageIntervalMod = source.fireDamageIntervalMod;
                ie.Add(effec, false);
            }
        }
    }


    public void SetOwner(Character _sender) {
        sender = _sender;
    }

    public Character GetOwner() {
        return sender;
    }
}
