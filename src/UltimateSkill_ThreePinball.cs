/*
 * An ultimate that launches clone balls of the party's other heroes for a timed duration, with
 * combo bonuses and a crit-chance and attack-range buff at higher levels. CastSkillBegan starts
 * the timer coroutine, summons the clones and subscribes to combo and hero-switch events;
 * recasting while active only extends the timer. CastSkillOver undoes the subscriptions and the
 * buff and makes the clones disappear, and it is also reached from OnDisable. The static
 * HasActivatedThreePinball flag marks a running cast and keeps InCooldown true meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UltimateSkill_ThreePinball : UltimateSkill
{
    [Header("Combo Adder")]
    public bool doAddMoreCombo;
    private int addComboThreshold;
    private int lastCombo;
    private int lastAddComboFrame;

    public SkillGrowableValue_Float buff_value;

    /// <summary>
    /// Static, so it is shared by every instance of this skill; it is cleared when a cast ends or
    /// this object is destroyed.
    /// </summary>
    public static bool HasActivatedThreePinball;

    [Header("Three Pinball")]
    public int baseDuration = 8;

    public int durationIncrement = 2;
    public int maxDuration = 16;
    /// <summary>
    /// Clone balls keyed by hero ID. They are kept between casts, so later casts reactivate them
    /// instead of cloning again.
    /// </summary>
    private Dictionary<int, PinballGameLogic> cloneBallCaches = new Dictionary<int, PinballGameLogic>(3);

    [Header("BuffHero")]
    public int buff_level = 6;

    private AttributeModifier buff_modifier = new AttributeModifier(1, AttributeModifierAlgorithmType.LinearMultiplication);

    [Header("Combo Adder II")]
    public int extraCombo_level = 10;

    public override int Level
    {
        get { return base.Level; }
        set
        {
            base.Level = value;
            // Duration grows by durationIncrement for each level past 1 and is capped. With the
            // defaults, level 3 gives 12, and level 6 would give 18 but is held at 16.
            duration = Mathf.Min(maxDuration, baseDuration + (level - 1) * durationIncrement);

            // From level 4 the combo adder is on; it needs a gain of 2 combos at level 4 and of 1
            // from level 5 on.
            if (level >= 4)
            {
                doAddMoreCombo = true;
                if (level < 5)
                {
                    addComboThreshold = 2;
                }
                else
                {
                    addComboThreshold = 1;
                }
            }
        }
    }

    public override bool InCooldown
    {
        get
        {
            if (HasActivatedThreePinball)
            {
                return true;
            }
            return base.InCooldown;
        }
    }

    private void OnDisable()
    {
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        ComboManager.OnComboStop -= ComboManager_OnComboStop;
        HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;
        CastSkillOver();
    }

    private void OnDestroy()
    {
        HasActivatedThreePinball = false;
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (isActive == false)
        {
            // The flag is set before the base call, so InCooldown reports true for the whole cast.
            HasActivatedThreePinball = true;
            base.CastSkillBegan(target, position);
            StartCoroutine(SummonThreeBallsCoroutine(owner));
            if (doAddMoreCombo)
            {
                ComboManager.OnComboAdded += ComboManager_OnComboAdded;
                ComboManager.OnComboStop += ComboManager_OnComboStop;
            }
            HeroSequence.OnSwitchedHero += HeroSequence_OnSwitchedHero;
            if (level >= buff_level)
            {
                AddBuff();
            }
        }
        else
        {
            // A recast while active adds another full duration to the remaining time: 3 seconds
            // left plus 12 gives 15.
            timer += duration;
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Counts down by frame time and ends the skill on the first check where the timer is below
        // zero. Recasts can push the timer up in the meantime.
        timer = Duration;

        yield return new WaitUntil(() =>
        {
            if (timer < 0)
            {
                return true;
            }
            timer -= Time.deltaTime;
            return false;
        });

        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        // Does nothing unless a cast is active, so the call from OnDisable has no effect when no
        // cast is running.
        if (isActive)
        {
            base.CastSkillOver();
            if (doAddMoreCombo)
            {
                ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
                ComboManager.OnComboStop -= ComboManager_OnComboStop;
            }
            HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;
            if (level >= buff_level)
            {
                RemoveBuff();
            }
            foreach (var ball in cloneBallCaches)
            {
                if (ball.Value != null && ball.Value.isActiveAndEnabled)
                {
                    ball.Value.OnDisappear();
                }
            }
            HasActivatedThreePinball = false;
        }
    }

    /// <summary>
    /// 复制其他两个Hero的小球并发射出去
    /// </summary>
    private IEnumerator SummonThreeBallsCoroutine(Character sender)
    {
        HeroSequence heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        // With a single hero there is nothing to clone, so no balls appear, although the timer
        // still runs.
        if (heroSequence.heros.Count <= 1)
        {
            yield break;
        }
        PinballGameLogic myPinballGameLogic = sender.MyGameObject.GetComponent<HeroLogic>().MyBall;
        PinballPhysicalLogic myPinballPhysicLogic = myPinballGameLogic.GetComponent<PinballPhysicalLogic>();

        // Clones are placed only once the caster's own ball reports it is on the ground.
        yield return new WaitUntil(() =>
        {
            return myPinballPhysicLogic.IsOnGround;
        });
        int dropBallPositionIndex = 0;
        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            Hero hero = heroSequence.heros[i];
            PinballGameLogic cloneBall = null;
            // A cached clone is reused. The caster's own clone stays inactive, so only the other
            // heroes' balls enter play.
            if (cloneBallCaches.TryGetValue(hero.ID, out cloneBall) && cloneBall != null)
            {
                if (hero != sender)
                {
                    cloneBall.gameObject.SetActive(true);
                }
            }
            else
            {
                // New clones are made root objects, no longer under their original parent.
                cloneBall = hero.MyGameObject.GetComponent<HeroLogic>().MyBall.CloneBall(true, true, false, true);
                cloneBall.returnWhenOutOfBound = true;
                cloneBall.dealOutOfBoundDamageAsClone = true;
                cloneBall.transform.SetParent(null);
                try
                {
                    cloneBallCaches[hero.ID] = cloneBall;
                }
                catch (KeyNotFoundException)
                {
                    cloneBallCaches.Add(hero.ID, cloneBall);
                }
                if (hero == sender)
                {
                    cloneBall.gameObject.SetActive(false);
                }
            }
            if (hero != sender)
            {
                // Each dropped clone takes the next index, so it lands on a different enemy while
                // enemies remain.
                DropCloneBall(cloneBall, true, dropBallPositionIndex);
                dropBallPositionIndex++;
            }
        }
    }

    private void DropCloneBall(PinballGameLogic pinballGameLogic, bool dropOnEnemies, int dropPositionIndex)
    {
        Vector3 pos = Vector3.zero;
        var stage = BattleController.Instance;
        int aliveEnemyCount = stage.CurrentStage.alivedZombies.Count;

        // For example, with two alive enemies, indices 0 and 1 drop 12 units above those enemies,
        // and index 2 falls back to a flipper.
        if (dropOnEnemies && dropPositionIndex < aliveEnemyCount)
        {
            pos = stage.CurrentStage.alivedZombies[dropPositionIndex].transform.position;
            pos.y = 12;
        }
        else
        {
            // Uses the right flipper on even frames and the left one on odd frames, moved 3 units
            // back along z and set at height 5.
            bool isEvenFrame = CustomMethods.IsEven(Time.frameCount);
            pos = isEvenFrame ? BattleController.Instance.Ship.rightFlipper.transform.position : BattleController.Instance.Ship.leftFlipper.transform.position;
            pos.z -= 3;
            pos.y = 5;
        }
        pinballGameLogic.transform.position = pos;
        PinballPhysicalLogic pinballPhysicalLogic = pinballGameLogic.GetComponent<PinballPhysicalLogic>();
        pinballPhysicalLogic.OnShoot();
        // Velocity is zeroed after OnShoot, so the clone starts its fall from rest.
        pinballPhysicalLogic.MyRigidBody.velocity = Vector3.zero;
    }

    private void AddBuff()
    {
        // The modifier value is 1 plus the level's growable value: 0.25 gives 1.25.
        buff_modifier.value = 1 + buff_value.finalValue(level);
        foreach (Hero hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
        {
            // The same modifier instance goes on both attributes of every hero, so RemoveBuff can
            // take exactly that instance off again.
            hero.GetAttribute(CharacterAttributeName.CritChance).AddModifier(buff_modifier);
            hero.GetAttribute(CharacterAttributeName.AttackRange).AddModifier(buff_modifier);
        }
    }

    private void RemoveBuff()
    {
        foreach (Hero hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
        {
            hero.GetAttribute(CharacterAttributeName.CritChance).RemoveModifier(buff_modifier);
            hero.GetAttribute(CharacterAttributeName.AttackRange).RemoveModifier(buff_modifier);
        }
    }

    private void ComboManager_OnComboStop(int currentCombo)
    {
        // A broken combo resets the baseline, so the next gain is counted from zero.
        lastCombo = 0;
    }

    private void ComboManager_OnComboAdded(int currentCombo)
    {
        // Awards at most one bonus per frame, and only once the combo has risen by
        // addComboThreshold since lastCombo.
        if (Time.frameCount - lastAddComboFrame > 0 && currentCombo - lastCombo >= addComboThreshold)
        {
            lastAddComboFrame = Time.frameCount;
            int adder = 1;

            if (level >= extraCombo_level)
            {
                adder += 1;
            }
            // lastCombo is set past the bonus. At threshold 2 with lastCombo 0, a combo of 2 adds
            // 1 and sets lastCombo to 3, so the next bonus needs a combo of 5.
            lastCombo = currentCombo + adder;
            BattleController.Instance.comboManager.AddCombo(adder);
        }
    }

    private void HeroSequence_OnSwitchedHero(Hero currentHero)
    {
        foreach (var ball in cloneBallCaches)
        {
            if (ball.Value != null)
            {
                // The clone of the hero just switched in is removed. Any other clone that is not
                // active is reactivated and dropped near a flipper.
                if (ball.Key == currentHero.ID)
                {
                    ball.Value.OnDisappear();
                    continue;
                }
                if (ball.Value.isActiveAndEnabled == false)
                {
                    ball.Value.gameObject.SetActive(true);
                    DropCloneBall(ball.Value, false, 0);
                }
            }
        }
    }
}
