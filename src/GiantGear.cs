/*
 * Runs a skill object that drops from startHeight, knocks nearby zombies into the air, spins for
 * lifeTime seconds and then rises back into the pool. OnEnable lifts the object and starts
 * DropCoroutine. That coroutine waits for the in-stage state at full time scale, lerps to y = 0,
 * then triggers the impact effect, hole, camera shake, sound and knock-up. After the shake it
 * starts the rotation, whirls and looping sound and shakes the camera periodically. LeaveCoroutien
 * then hides these, raises the object and returns it to the pool.
 */
using System.Collections;
using UnityEngine;

public class GiantGear : MonoBehaviour
{
    public GameObject hole;
    public AutoRotate autoRotate;
    public GameObject fx_impact;
    public GameObject fx_whirls;

    [Header("SFX")]
    public AudioClip sfx_impact;
    public AudioClip sfx_loop;

    private AudioSource audioSource;

    // skill data
    public int lifeTime = 10;

    [Header("Drop")]
    public int startHeight = 10;
    public float dropDuration = 0.5f;
    public float knockdownDuration = 3;
    public int knockdownRadius = 3;

    [Header("Loop")]
    public float loop_cameraShakeInterval = 0.5f;

    [Header("Leave")]
    public float leaveDuration = 0.1f;

    [Header("Camera Shake")]
    public float cameraShake_duration = 1.5f;
    public float cameraShake_intensity = 1f;
    public float cameraShake_frequency = 60;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void OnEnable()
    {
        Vector3 position = transform.position;
        // Only the height changes, so the gear keeps the x and z it was placed at.
        position.y = startHeight;
        transform.position = position;

        StartCoroutine(DropCoroutine());

        hole.SetActive(false);
        autoRotate.enabled = false;
        fx_whirls.SetActive(false);
    }

    private IEnumerator DropCoroutine()
    {
        Vector3 startPosition = transform.position;
        Vector3 destination = transform.position;
        destination.y = 0;

        BattleController battleController = SingleInstance<BattleController>.Instance;
        // The drop waits while the battle is not in stage or time runs slower than normal.
        yield return new WaitUntil(() => { return battleController.CurrentBattleState == BattleController.State.inStage && Time.timeScale >= 1; });

        float timer = 0;
        while (timer < dropDuration)
        {
            timer += Time.deltaTime;
            // Clamp01 keeps the lerp at the destination even when the last frame overshoots
            // dropDuration.
            transform.position = Vector3.Lerp(startPosition, destination, Mathf.Clamp01(timer / dropDuration));
            yield return null;
        }

        transform.position = destination;

        // gear on ground

        // fx
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_impact, transform.position);

        // create hole
        hole.SetActive(true);

        // cast camera shake
        SingleInstance<PinballUtility>.Instance.CameraShake(cameraShake_duration, cameraShake_intensity, cameraShake_frequency);

        // sfx
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, sfx_impact);

        foreach (GameObject enemy in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
        {
            if (enemy == null)
            {
                continue;
            }

            float sqrdz = Vector3.SqrMagnitude(enemy.transform.position - transform.position);

            // Compares squared distances, so a radius of 3 checks against 9 with no square root,
            // and enemies exactly on the edge are left out.
            if (sqrdz < knockdownRadius * knockdownRadius)
            {
                IFaintable fb = enemy.GetComponent<IFaintable>();
                if (fb != null)
                {
                    var status = fb.BlowIntoAir(knockdownDuration, true);
                    // The upward force is applied only when BlowIntoAir reports success.
                    if (status)
                    {
                        var rgb = enemy.GetComponent<Rigidbody>();

                        if (rgb != null)
                        {
                            rgb.AddForce(Vector3.up * 2000000);
                        }
                    }
                }
            }
        }

        // The whirl phase starts only after the impact shake has run its duration.
        yield return new WaitForSeconds(cameraShake_duration);

        // enable whirls
        autoRotate.enabled = true;

        fx_whirls.SetActive(true);

        // sfx
        AudioManager.PlayAudio(audioSource, sfx_loop, true);

        // Each loop waits one interval and then shakes for that interval at half intensity; for
        // example, lifeTime 10 with an interval of 0.5 gives 20 shakes over about 10 s.
        float lifeTimer = lifeTime;
        var waitForNextSec = new WaitForSeconds(loop_cameraShakeInterval);
        while (lifeTimer > 0)
        {
            yield return waitForNextSec;

            lifeTimer -= loop_cameraShakeInterval;

            SingleInstance<PinballUtility>.Instance.CameraShake(loop_cameraShakeInterval, cameraShake_intensity / 2f, 30);
        }

        StartCoroutine(LeaveCoroutien());
    }

    private IEnumerator LeaveCoroutien()
    {
        // hide hole
        hole.SetActive(false);

        // stop whirls
        autoRotate.enabled = false;

        fx_whirls.SetActive(false);

        Vector3 startPosition = transform.position;
        Vector3 destination = startPosition;
        destination.y = startHeight;

        audioSource.Stop();

        float timer = 0;
        while (timer < leaveDuration)
        {
            timer += Time.deltaTime;
            transform.position = Vector3.Lerp(startPosition, destination, Mathf.Clamp01(timer / leaveDuration));
            yield return null;
        }

        // Returning the gear to the pool disables it, and the next OnEnable resets its height and
        // restarts the sequence.
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
