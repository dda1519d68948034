/*
 * Periodically covers the stage in a blizzard that chills zombies. Start loads the particle prefab
 * and runs BlizzardCoroutine on the BattleController. After a fixed 10-second delay, each cycle
 * shows one reused particle instance and chills every alive zombie, and for blizzardDuration it
 * also chills zombies as they activate. It then hides the particles and waits blizzardInterval.
 * End clears the flag and the prefab, and the loop ends at its next check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Globalization;

public class TalentPassive_Blizzard : TalentPassive
{
    GameObject blizzardPrefab;
    private GameObject blizzardInstance;

    /// <summary>
    /// The flag that Start, End and the coroutine read: the coroutine sets it and End clears it.
    /// </summary>
    private bool isActivated;
    private BattleEffect.BasicParam chillParam;

    private float blizzardInterval = 20f;
    private float blizzardMovementSpeedMultiplier = 0.3f;
    private float initBlizzardDelay = 10f;
    private float blizzardDuration = 6f;

    private string blizzardPrefab_path = "Prefabs/Particles/Particle_Blizzard";

    // Chill effect for every zombie. refreshing regularly
    // required: chill battle effect
    // Constructor
    public TalentPassive_Blizzard(Talent.SerializedData _data)
    {
        data = _data;
        // A param that fails to parse falls back to the field default (20 s, 6 s, 0.3).
        if (!float.TryParse(data.param_1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out blizzardInterval))
        {
            blizzardInterval = 20f;
        }
        if (!float.TryParse(data.param_2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out blizzardDuration))
        {
            blizzardDuration = 6f;
        }
        if (!float.TryParse(data.param_3, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out blizzardMovementSpeedMultiplier))
        {
            blizzardMovementSpeedMultiplier = 0.3f;
        }


        // Chill strength comes from the speed multiplier, and each chill is set to last
        // blizzardDuration.
        chillParam.initDegree = blizzardMovementSpeedMultiplier;
        chillParam.duration = blizzardDuration;
    }

    public override string GetDescription()
    {
        try
        {
            // The speed multiplier is shown as a percentage: 0.3 becomes 30.
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], blizzardInterval, blizzardDuration, blizzardMovementSpeedMultiplier * 100);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);

        blizzardPrefab = Resources.Load<GameObject>(blizzardPrefab_path);
        // set effect to every existing zombies now, and initialize it for later zombies
        SingleInstance<BattleController>.Instance.StartCoroutine(BlizzardCoroutine());

    }

    private IEnumerator BlizzardCoroutine()
    {
        // StartCoroutine runs the body up to its first yield at once, so this is already true when
        // Start returns, and a second Start is ignored.
        isActivated = true;
        // Waits use scaled time; with the defaults the first blizzard starts at 10 s and each
        // cycle then lasts 6 + 20 = 26 s.
        yield return new WaitForSeconds(initBlizzardDelay);

        while (isActivated)
        {
            if (blizzardPrefab != null && blizzardInstance == null)
            {
                // Created once, then reused by toggling SetActive each cycle.
                blizzardInstance = GameObject.Instantiate(blizzardPrefab);

            }
            if (blizzardInstance != null)
            {
                blizzardInstance.transform.position = blizzardPrefab.transform.position + SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
                blizzardInstance.SetActive(true);
            }

            foreach (GameObject z in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
            {
                AddChillEffect(z);
            }

            // Subscribed only for the blizzard phase; zombies that activate between blizzards are
            // reached by the alive-zombie sweep of the next cycle.
            ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;

            yield return new WaitForSeconds(blizzardDuration);

            if (blizzardInstance != null)
            {
                blizzardInstance.SetActive(false);
            }
            ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
            yield return new WaitForSeconds(blizzardInterval);
        }
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        AddChillEffect(zombie.gameObject);
    }

    private void AddChillEffect(GameObject zombie)
    {
        // Each zombie gets its own pooled chill effect; nothing is added when the pool returns
        // null.
        BattleEffect chillEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, chillParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);

        if (chillEffect != null)
        {
            ExecuteEvents.Execute<IEffectable>(zombie, null,
            (x, y) =>
            {
                x.Add(chillEffect);
            }
            );
        }
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        } base.End(hero);
        // If End comes mid-blizzard, the coroutine still hides the particles when its wait ends,
        // then leaves the loop at the next isActivated check.
        isActivated = false;
        blizzardPrefab = null;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }


}
