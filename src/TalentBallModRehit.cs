/*
 * Rehit talents that change how a rehitting ball hits again and how much damage those hits deal.
 * The base class adds a HitTarget hook for each hit and a DecorateDamage hook that edits a hit's
 * damage data by reference. TripleHit raises the modifier's maximum rehit count and can turn a
 * rehit into a critical strike with a slash effect. Penetrate counts hits; after enough of them it
 * moves the ball to the IgnoreZombiePinball layer for a limited time and adds elemental damage.
 * Start and Die must be paired on the same modifier, and every Die in this file ignores the null
 * that Clear passes.
 */
using System.Globalization;
using UnityEngine;

public class TalentBallMod_Rehit : TalentBallMod
{
	public TalentBallMod_Rehit() {}

    public virtual void HitTarget(GameObject target, BallModifier_Rehit ballMod) {}

    public virtual void DecorateDamage(BallModifier_Rehit ballMod
        , ref CalculatedDamageData damageData, Transform target) {}
}

public class TalentBallMod_Rehit_TripleHit : TalentBallMod_Rehit {
    private GameObject fx_slash_prefab;
    /// <summary>
    /// Extra rehits added to the modifier's base maximum; read from param_1, default 1.
    /// </summary>
    public int additionalMaxHitNum = 1;
    public float fatalHealthThreshold = 0.2f;
    public float fatalDamageMultiplier = 2.0f;
    public string fx_slash_path = "Prefabs/Particles/Particle_LightningSlash";

    public TalentBallMod_Rehit_TripleHit(SerializedData _data) {
        data = _data;
        if (!int.TryParse(data.param_1, out additionalMaxHitNum)) {
            additionalMaxHitNum = 1;
        }

        if (!float.TryParse(data.param_2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fatalHealthThreshold)) {
            fatalHealthThreshold = 1.0f;
        }

        if (!float.TryParse(data.param_3, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fatalDamageMultiplier)) {
            fatalDamageMultiplier = 2.0f;
        }
	}

    public override string GetDescription() {
        string description = data.descriptionRaw;
        // TryGetValue sets description to null when the key is missing, so the raw text is
        // restored in that case.
        Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(data.className + "_d", out description);
        if (description == null) {
            description = data.descriptionRaw;
        }
		try {
			return string.Format(description
								, additionalMaxHitNum + 2);
		} catch (System.FormatException) {
			return description;
		}
    }

    public override void Start(BallModifier ballMod) {
        base.Start(ballMod);
        // Only a rehit modifier is changed: its base maximum rehit count grows by
        // additionalMaxHitNum, for example from 2 to 3 with the default of 1.
        if (ballMod is BallModifier_Rehit) {
            (ballMod as BallModifier_Rehit).maxRehitAmount.baseValue += additionalMaxHitNum;
        }

        if (fx_slash_prefab == null) {
            fx_slash_prefab = Resources.Load<GameObject>(fx_slash_path);
        }
    }

    public override void Die(BallModifier ballMod) {
        // A null modifier comes from Clear; returning early keeps the rehit amount from being reduced
        // twice.
        if (ballMod == null) {
            //force exit
            return;
        }
        base.Die(ballMod);
        if (ballMod is BallModifier_Rehit) {
            (ballMod as BallModifier_Rehit).maxRehitAmount.baseValue -= additionalMaxHitNum;
        }
    }

    public override void Clear() {
        base.Clear();
        fx_slash_prefab = null;
    }

    public override void DecorateDamage(BallModifier_Rehit ballMod
        , ref CalculatedDamageData damageData, Transform target) {
        base.DecorateDamage(ballMod, ref damageData, target);
        // A critical can only be rolled on the first rehit of a hit that is not already critical.
        // Random.Range(1, 11) yields 1 to 10, and only 1 to 4 pass, a 40% chance.
        if (ballMod.IsRehitting
            && ballMod.CurRehitNum == 1 
            && !damageData.isCritical
            && Random.Range(1, 11) < 5) {
            damageData.isCritical = true;
            // The damage is multiplied by the owner's CritDamage value truncated to an int. For
            // example, 2.5 becomes 2, so 30 damage becomes 60.
            damageData.damage = damageData.damage * (int)ballMod.GetOwner().GetAttribute((int)CharacterAttributeName.CritDamage).CurrentValue;

            if (fx_slash_prefab != null) {
                // The slash faces from the ball toward the target, flattened to the horizontal
                // plane, and is spawned one unit above the target.
                Vector3 forward = target.position - ballMod.MyBall.transform.position;
                Vector3 dir = forward.normalized;
                dir.y = 0.0f;
                Vector3 pos = target.position;
                pos.Set(pos.x, pos.y + 1.0f, pos.z);
                Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
                                                                            fx_slash_prefab
                                                                            , pos
                                                                            , rot);
            }
        }
    }
}

/// <summary>
/// Keeps only the data. Its Start and Die add nothing beyond the base hooks, and its Die returns
/// early on null.
/// </summary>
public class TalentBallMod_Rehit_AutoTrace : TalentBallMod_Rehit {
    public TalentBallMod_Rehit_AutoTrace(SerializedData _data) {
        data = _data;
    }

    public override void Start(BallModifier ballMod) {
        base.Start(ballMod);
        if (ballMod is BallModifier_Rehit) {
        }
    }

    public override void Die(BallModifier ballMod) {
        if (ballMod == null) {
            //force exit
            return;
        }
        base.Die(ballMod);
        if (ballMod is BallModifier_Rehit) {
        }
    }
}

public class TalentBallMod_Rehit_Penetrate : TalentBallMod_Rehit {
    /// <summary>
    /// Hits needed to enter penetrate mode and how many seconds the mode lasts, read from param_1
    /// and param_2.
    /// </summary>
    private int penerateHitNum = 4;
    private float penerateTime = 2.0f;
    public Color overrideTailColor = new Color(0.6f, 0.1f, 0.6f);

    /// <summary>
    /// Layer indices from NameToLayer for the normal ball and the zombie-ignoring ball; the ball
    /// switches between these two layers.
    /// </summary>
    private LayerMask ballLayer;
    private LayerMask ingoreZombieBallLayer;
    private int penerateHitCounter = 0;
    private float lastPenerateTime = 0;
    private bool isPenerating = false;
    private TrailRenderer trail;
    private Color initTrailColor;
    /// <summary>
    /// The owner's ElementAttack, read at Start, is added to each hit's damage while penetrating.
    /// </summary>
    private int elementalDamage;

    public TalentBallMod_Rehit_Penetrate(SerializedData _data) {
        data = _data;

       ballLayer = LayerMask.NameToLayer("Pinball");
       ingoreZombieBallLayer = LayerMask.NameToLayer("IgnoreZombiePinball");
       // If parsing fails, these fall back to 4 hits and 2 seconds.
       if (!int.TryParse(_data.param_1, out penerateHitNum)) {
           penerateHitNum = 4;
       }
       if (!float.TryParse(_data.param_2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out penerateTime)) {
           penerateTime = 2.0f;
       }
	}

	public override string GetDescription() {
		try {
			return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"]
								, penerateHitNum, penerateTime);
		} catch (System.FormatException) {
			return base.GetDescription();
		}
	}

    public override void HitTarget(GameObject target, BallModifier_Rehit ballMod) {
       // Hits during penetrate mode are not counted. The mode starts on exactly the
       // penerateHitNum-th counted hit, which is the fourth hit with the default.
       if (isPenerating) return;

       base.HitTarget(target, ballMod);
       ++penerateHitCounter;
       if (penerateHitCounter == penerateHitNum) {
           EnterPenerateMode(ballMod);
       }
    }

    public override void Start(BallModifier ballMod) {
        base.Start(ballMod);
        trail = ballMod.MyBall.GetComponentInChildren<TrailRenderer>();
        // Start needs the ball to have a TrailRenderer child whose material has a _TintColor
        // property.
        initTrailColor = trail.material.GetColor("_TintColor");
        elementalDamage = (int)ballMod.GetOwner().GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentValue;
    }

    public override void Update(BallModifier ballMod) {
        base.Update(ballMod);
        // The mode ends only through Update, on the first frame more than penerateTime seconds
        // after it began.
        if (isPenerating && Time.time - lastPenerateTime > penerateTime) {
           ExitPenerateMode((BallModifier_Rehit)ballMod);
        }
    }

    private void EnterPenerateMode(BallModifier_Rehit ballMod) {
        isPenerating = true;
        lastPenerateTime = Time.time;
        // Moves the ball to the zombie-ignoring layer, turns on its GenericSubTrigger child (found
        // even while inactive), and tints the trail with overrideTailColor.
        ballMod.MyBall.gameObject.layer = ingoreZombieBallLayer;
        ballMod.MyBall.GetComponentInChildren<GenericSubTrigger>(true).gameObject.SetActive(true);
        Material tailMat = trail.material;
        tailMat.SetColor("_TintColor", overrideTailColor);
        trail.material = tailMat;
    }

    private void ExitPenerateMode(BallModifier_Rehit ballMod) {
        isPenerating = false;
        // Resetting the counter means another penerateHitNum hits are needed before the mode
        // starts again.
        penerateHitCounter = 0;

        if (ballMod != null) {
            ballMod.MyBall.gameObject.layer = ballLayer;
            ballMod.MyBall.GetComponentInChildren<GenericSubTrigger>(true).gameObject.SetActive(false);
        }

        if (trail != null) {
            Material tailMat = trail.material;
            tailMat.SetColor("_TintColor", initTrailColor);
            trail.material = tailMat;
        }
    }

    public override void Die(BallModifier ballMod) {
        if (ballMod == null) {
            return;
        }
        base.Die(ballMod);
        if (ballMod != null && ballMod.MyBall != null) {
            ballMod.MyBall.gameObject.layer = ballLayer;
            ballMod.MyBall.GetComponentInChildren<GenericSubTrigger>(true).gameObject.SetActive(false);
        }

      if (ballMod is BallModifier_Rehit) {
            ExitPenerateMode(ballMod as BallModifier_Rehit);
        }
    }

    public override void DecorateDamage(BallModifier_Rehit ballMod
        , ref CalculatedDamageData damageData, Transform target) {
        base.DecorateDamage(ballMod, ref damageData, target);
        // For example, with an ElementAttack of 15, a 40-damage hit deals 55 while penetrating.
        if (isPenerating) {
            damageData.damage += elementalDamage;
        } 
    }

}
