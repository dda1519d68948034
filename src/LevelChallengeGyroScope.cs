using UnityEngine;
using System.Collections;

// Gyroscope challenge for standard levels.
// This challenge will cause a constant force on Pinball and Zombies affected by the amount the player has tilted the phone.
public class LevelChallengeGyroScope : LevelChallengeSpecialMode
{
    /// <summary>
    /// Cleared by StopTracking so the per-frame WaitUntil in UpdateCoroutine ends on its next
    /// check.
    /// </summary>
    bool isActive;
    /// <summary>
    /// Averaged attitude from Calibrate; every tilt is measured relative to it.
    /// </summary>
    Quaternion baseRotation;

    public LevelChallengeGyroScope()
    {
        this.type = LevelChallenge.Type.gyroScope;
    }

    public override void StartTracking()
    {
        this.state = State.running;

        // Runs on the BattleController so the coroutine has a MonoBehaviour host; this challenge
        // object is not one.
        SingleInstance<BattleController>.Instance.StartCoroutine(UpdateCoroutine());

        // enable gyro on device
        Input.gyro.enabled = true;

        // Enable Ball and Zombie forces from gyroscope
        SingleInstance<BattleController>.Instance.hasConstantBallForce = true;
        SingleInstance<BattleController>.Instance.hasConstantZombieForce = true;
    }

    IEnumerator UpdateCoroutine()
    {
        isActive = true;

        Vector3 relativeRotation = Vector3.zero;

        // Divides the yaw-relative angle: 90 degrees gives a tilt of 30, which the clamp then
        // limits to 20.
        int tiltAngleParm = 3;
        float constantForceParam = 10;
        float constantZombieForce = 5;

        float tiltValue = 0;

        // start calibration
        yield return SingleInstance<BattleController>.Instance.StartCoroutine(Calibrate());

        // Evaluated every frame as an update loop; it returns true only once isActive is false.
        yield return new WaitUntil(() =>
        {
            // If challenge is stopped
            if (isActive == false)
                return true;

            // calculate relative logic
            relativeRotation = (Quaternion.Inverse(baseRotation) * Input.gyro.attitude).eulerAngles;

            // eulerAngles gives 0..360, so 0..180 is tilt one way and is capped at 90.
            if (relativeRotation.y > 0 && relativeRotation.y <= 180)
            {
                relativeRotation.y = Mathf.Clamp(relativeRotation.y, 0, 90);
            }
                
            else if (relativeRotation.y > 180 && relativeRotation.y < 360)
            {
                // Maps 180..360 to -180..0, e.g. 350 becomes -10, before capping at -90.
                relativeRotation.y -= 360;
                relativeRotation.y = Mathf.Clamp(relativeRotation.y, -90, 0);
            }

            // calculate angle of tilt based on y rotation.
            // x and z rotation in android base state is invalid. fix that
            tiltValue = relativeRotation.y / tiltAngleParm;

            // clamp value
            tiltValue = Mathf.Clamp(tiltValue, -20, 20);
   
            // apply force
            SingleInstance<BattleController>.Instance.constantBallForce.Set(-tiltValue * constantForceParam, 0, 0);
            // Zombies get half the ball's push: at tilt 20 the ball gets -200 on x and zombies
            // -100.
            SingleInstance<BattleController>.Instance.constantZombieForce.Set(-tiltValue * constantZombieForce, 0, 0);

            return false;
        });
    }

    // calibrate is mentioned in here: https://developer.android.com/guide/topics/sensors/sensors_position.html
    IEnumerator Calibrate()
    {
        // Set by the confirm button callback; calibration waits for it.
        bool hasConfirmedCalibrate = false;

        // Show confirmation message
        Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.challenge_gyro_hint, this, false, true, false, true, true, () =>
        {
            hasConfirmedCalibrate = true;
        }, "confirm", null);

        yield return new WaitUntil(() => { return hasConfirmedCalibrate; });

        // Calibrate countdown
        float time = 3;
        // Unscaled time, so the countdown runs even if the game time scale is changed.
        float timer = 0;

        // reset calibration before starting
        baseRotation = Quaternion.Euler(0, 0, 0);

        // tempvec to average the gyrscope
        Vector4 tempVec = Vector4.zero;

        // count to measure average
        int count = 0;

        Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.challenge_gyro_countdown + time, this, false, false, false, true, true, null, "confirm", null);

        // Samples attitude every frame for about four seconds: time counts 3, 2, 1, 0 and ends
        // when it drops below 0.
        yield return new WaitUntil(() =>
        {
            // If countdown has finished
            if (time < 0)
                return true;

            if (timer > 1)
            {
                time--;
                timer = 0;
                // Skips showing -1 on the last tick.
                if (time >= 0)
                Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.challenge_gyro_countdown + time, this, false, false, false, true, true, null, "confirm", null);
            }

            // once 20 samples are taken, skip samples that differ over 30 degrees from the average
            Quaternion sample = Input.gyro.attitude;
            if (!(count >= 20 && Quaternion.Angle(sample, ToQuaternion(tempVec)) > 30))
            {
                count++;
                Vector4 q = new Vector4(sample.x, sample.y, sample.z, sample.w);
                // q and -q are the same rotation; keep samples on the side of the running sum
                if (Vector4.Dot(q, tempVec) < 0)
                    q = -q;
                tempVec += q;
            }
            timer += Time.unscaledDeltaTime;
            return false;
        });

        // Hide log
        Singleton<UIGlobalCanvas>.Instance.HideMyLog(this);

        // count is at least 1 here, since the first 20 samples are always taken.
        tempVec /= count;

        // set new base rotation
        baseRotation = ToQuaternion(tempVec);
    }

    static Quaternion ToQuaternion(Vector4 v)
    {
        Vector4 n = v.normalized;
        return new Quaternion(n.x, n.y, n.z, n.w);
    }

    public override void StopTracking()
    {
        base.StopTracking();

        // stop all processes
        isActive = false;

        // disable gyro on device
        Input.gyro.enabled = false;

        // disable ball and zombie dragging force
        SingleInstance<BattleController>.Instance.hasConstantBallForce = false;
        SingleInstance<BattleController>.Instance.hasConstantZombieForce = false;
        // constantZombieForce is left as it was; only its enable flag is cleared.
        SingleInstance<BattleController>.Instance.constantBallForce = Vector3.zero;
    }
}
