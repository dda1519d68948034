/*
 * Runs a one-shot time-scale curve while slowTimeTrigger is set. The chosen type computes
 * slowTimeValue from slowTimer each frame and writes it, times both multipliers, to
 * Time.timeScale. slowTimer advances by scaled deltaTime divided by slowTimeValue, which roughly
 * recovers real time. When the curve ends, Reset restores the scale and clears the trigger; the
 * Instant type instead holds the normal scale until Reset is called.
 */
using UnityEngine;

public class SlowMotion : MonoBehaviour {


	public enum SlowTimeType{Linear, Power, OctagonAdjust, Instant}
	public SlowTimeType slowTimeType;
	public float slowTimeLength;
	public float slowTime1;
	public float slowTime2;
	public float slowTimeValueMin;
	public bool slowTimeTrigger;
    public float baseTimeScaleMultiplier = 1f;
    public float additionTimeScaleMultiplier = 1f;
    private float slowTimeValue;
	private float slowTimer;

    /// <summary>
    /// Resets the multipliers and slowTimeValue; Time.timeScale itself is not written here.
    /// </summary>
    void OnDisable() {
        baseTimeScaleMultiplier = 1f;
        additionTimeScaleMultiplier = 1f;
        slowTimeValue = 1f;
    }

    // Use this for initialization
	void Start () {
		slowTimeValue=1;
		slowTimer=0;
		slowTimeTrigger=false;
	}
	
	// Update is called once per frame
	void Update () {
		if(slowTimeTrigger)
		{
			SlowTime();
		}
	}

	void SlowTime()
	{
		if(slowTimeType == SlowTimeType.Linear)
		{
			LinearSlowTime();
		}
		if(slowTimeType == SlowTimeType.Power)
		{
			PowerSlowTime();
		}
		if(slowTimeType == SlowTimeType.OctagonAdjust)
		{
			OctagonAdjustSlowTime();
		}
		if (slowTimeType == SlowTimeType.Instant) {
			InstantSlowTime();
		}
	}

	/// <summary>
	/// Also sets slowTimeValueMin back to 1, so the minimum must be set again before the next
	/// trigger.
	/// </summary>
	public void Reset()
	{
		slowTimer=0;
		slowTimeTrigger=false;
        Time.timeScale = 1f * baseTimeScaleMultiplier * additionTimeScaleMultiplier;
        slowTimeValue=1;
		slowTimeValueMin=1;
	}

	void LinearSlowTime()
	{
		if(slowTimer < slowTimeLength/2f)
		{
			// Falls linearly from 1 at time 0 to slowTimeValueMin at half the length. With min 0.2
			// and length 2, at 0.5 s this gives −0.8·0.5+1 = 0.6.
			slowTimeValue = (slowTimeValueMin-1)/(slowTimeLength/2f)*slowTimer+1;
			Time.timeScale = slowTimeValue;
		}
		else if(slowTimer > slowTimeLength/2f && slowTimer < slowTimeLength)
		{
			// Rises from the minimum back to 1 at full length. With min 0.2 and length 2, at 1.5 s
			// this gives 0.8·1.5+0.4−1 = 0.6.
			slowTimeValue = (-slowTimeValueMin+1)/(slowTimeLength/2f)*slowTimer+2*slowTimeValueMin-1;
            Time.timeScale = slowTimeValue * baseTimeScaleMultiplier * additionTimeScaleMultiplier;
        }
		else
		{
			Reset();
		}
		slowTimer+=Time.deltaTime * 1/slowTimeValue;
	}

	void PowerSlowTime()
	{
		if(slowTimer < slowTimeLength)
		{
			// A parabola equal to 1 at time 0 and at slowTimeLength, lowest at half the length,
			// where it equals slowTimeValueMin. With min 0.2 and length 2, at 1 s this gives
			// 0.8−1.6+1 = 0.2.
			slowTimeValue = (4-4*slowTimeValueMin)/(slowTimeLength*slowTimeLength)*slowTimer*slowTimer-(4-4*slowTimeValueMin)/slowTimeLength*slowTimer+1;
            Time.timeScale = slowTimeValue * baseTimeScaleMultiplier * additionTimeScaleMultiplier;
        }
		else
		{
			Reset();
		}
		slowTimer +=Time.deltaTime * 1/slowTimeValue;
	}

	void OctagonAdjustSlowTime()
	{
		// Each ramp must fit inside the total length.
		if(slowTime1 > slowTimeLength || slowTime2 > slowTimeLength)
		{
			Debug.LogError ("slowTime1 or slowTime2 should not be bigger than slowTimeLength");
			return;
		}
		if(slowTimer < slowTime1)
		{
			// The value ramps down to the minimum over slowTime1, holds in the middle, then ramps
			// back to 1 over the last slowTime2.
			slowTimeValue = (slowTimeValueMin - 1)/slowTime1 * slowTimer+1;
            Time.timeScale = slowTimeValue * baseTimeScaleMultiplier * additionTimeScaleMultiplier;
        }
		else if(slowTimer > slowTime1 && slowTimer < slowTimeLength-slowTime2)
		{
			Time.timeScale = slowTimeValue * baseTimeScaleMultiplier * additionTimeScaleMultiplier;
		}
		else if(slowTimer > slowTimeLength-slowTime2 && slowTimer < slowTimeLength)
		{
			// Equals the minimum at slowTimeLength−slowTime2 and 1 at slowTimeLength. With min
			// 0.5, length 4 and slowTime2 1, at 3.5 s this gives 1.75+1−2 = 0.75.
			slowTimeValue = (slowTimeValueMin - 1)/(-slowTime2) * slowTimer+1-(slowTimeValueMin - 1)*slowTimeLength/(-slowTime2);
            Time.timeScale = slowTimeValue * baseTimeScaleMultiplier * additionTimeScaleMultiplier;
        }
		else
		{
			Reset();
		}
		slowTimer += Time.deltaTime * 1/slowTimeValue;
	}

	void InstantSlowTime()
	{
		if(slowTimer < slowTimeLength)
		{
            Time.timeScale = slowTimeValueMin * baseTimeScaleMultiplier * additionTimeScaleMultiplier;
            // Unscaled time makes the hold last slowTimeLength real seconds, whatever the scale.
            slowTimer += Time.unscaledDeltaTime;
		}
		else
		{
            Time.timeScale = 1f * baseTimeScaleMultiplier * additionTimeScaleMultiplier;
		}
	}

    /// <summary>
    /// Applies changed multipliers only while slowTimer is zero, so a curve already under way is
    /// not overwritten.
    /// </summary>
    public void UpdateTimeScaleWithoutEnterSlowmotion()
    {
        if (slowTimer <= 0)
        {
            Time.timeScale = 1f * baseTimeScaleMultiplier * additionTimeScaleMultiplier;
        }
    }
}
