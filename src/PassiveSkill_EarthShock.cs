/*
 * Repeatedly shakes the ground once the battle begins. Each quake plays two looping sounds and a
 * camera shake for fallDuration and runs FallDown on the stage's alive zombies. FallDown knocks
 * each zombie down, then damages those that fell at level 5+ and those that did not at level 10.
 * It then spawns earth effects on about half of the zombies. Duration, interval and damage
 * multipliers are all read from level at the moment they are used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_EarthShock : PassiveSkill {
    public List<GameObject> earthFxList;

    public AudioSource audioSource_looping1;
    public AudioSource audioSource_looping2;
    public AudioClip audio_looping1;
    public AudioClip audio_looping2;
    public DamageCalculator.Param param;

    private float fallDuration {
        get {
            switch (level) {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    // For levels 1–5, level 3 gives 1.5 + 0.6 = 2.1 s; for levels 6–10, level 8
                    // gives 2 + 0.8 = 2.8 s. Any other level gives 0.
                    return 1.5f + 0.2f * level;
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    return 2f + 0.1f * level;
                default:
                    return 0;
            }
        }
    }
    private float interval {
        get {
            switch (level) {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    // Level 3 gives 24 s and level 8 gives 17 s. Each cycle in DelayStart waits
                    // interval − fallDuration and then fallDuration, so quakes start interval
                    // seconds apart.
                    return 30 - 2 * level;
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    return 25 - level;
                default:
                    return 0;
            }
        }
    }

    private float fellDamageMultiplier {
        get {
            switch (level) {
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    // Level 5 gives 9 and level 10 gives 24.
                    return (level - 2) * 3;
                default:
                    return 0;
            }
        }
    }
    private float notFellDamageMultiplier {
        get {
            return 40f;
        }
    }
    private bool activeFellDamage {
        get {
            return level >= 5;
        }
    }
    private bool activeNotFellDamage {
        get {
            return level >= 10;
        }
    }

    private void OnEnable() {
        StartCoroutine(DelayStart());
    }
    private void OnDisable() {
    }

    IEnumerator DelayStart() {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
        // The first quake comes interval seconds after the battle begins: this wait plus the first
        // wait of interval − fallDuration.
        yield return new WaitForSeconds(fallDuration);
        // enabled is re-checked each cycle, and OnEnable starts a new DelayStart every time the
        // component is enabled.
        while (enabled) {
            yield return new WaitForSeconds(interval - fallDuration);
            AudioManager.PlayAudio(audioSource_looping1, audio_looping1, true);
            AudioManager.PlayAudio(audioSource_looping2, audio_looping2, true);
            SingleInstance<PinballUtility>.Instance.CameraShakeStopPrevious(fallDuration, 1f, 30f, 0);
            StartCoroutine(FallDown());
            yield return new WaitForSeconds(fallDuration);
            AudioManager.Stop(audioSource_looping1);
            AudioManager.Stop(audioSource_looping2);
        }


    }

    IEnumerator FallDown() {
        yield return new WaitForSeconds(0.3f);
        foreach (var z in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
            bool isFallDown = false;
            // isFallDown stays false when the zombie has no IFaintable handler or its FallDown
            // returns false.
            ExecuteEvents.Execute<IFaintable>(z, null, (x, y) => isFallDown = x.FallDown(fallDuration, false, true, FallDownAnimWay.random));
            // Zombies without this component take neither the knockdown damage nor the level 10
            // damage.
            var instance = z.GetComponent<IAttributeContainerReference<Character>>();
            if (instance != null) {
                if (activeFellDamage) {
                    if (isFallDown) {
                        // attackMultiplier is written into the shared param before each Calculate,
                        // so each hit uses the value set for its own case.
                        param.attackMultiplier = fellDamageMultiplier;
                        var damageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, instance.GetClassInstance(), 1f, gameObject, param);
                        ExecuteEvents.Execute<IOnAppyDamage>(z, null, (x, y) => x.OnApplyDamage(damageData, true));
                    }
                }
                if (activeNotFellDamage && !isFallDown) {
                    param.attackMultiplier = notFellDamageMultiplier;
                    var damageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, instance.GetClassInstance(), 1f, gameObject, param);
                    ExecuteEvents.Execute<IOnAppyDamage>(z, null, (x, y) => x.OnApplyDamage(damageData, true));
                }
            }
        }
        yield return new WaitForSeconds(0.3f);
        foreach (var z in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
            // Each zombie still alive after the second 0.3 s wait has about a 50% chance of
            // getting an effect, picked at random from earthFxList.
            if (UnityEngine.Random.Range(0f, 1f) > 0.5f) {
                GameObject fx = Instantiate(earthFxList[UnityEngine.Random.Range(0, earthFxList.Count)], z.transform.position, Quaternion.identity);
                fx.SetActive(true);
            }
        }
    }
}
