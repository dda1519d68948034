/*
 * Drives a thrown ooze projectile. A launcher calls Init to supply the puddle prefab, owner,
 * shared puddle list, lifetime and impact sound, then calls startBezierCurve to fly it along a
 * curved arc. On contact with a ground-layer collider, the projectile becomes a gravity-free
 * trigger sinking downward and plays the sound. It then spawns a puddle from the battle pool at
 * the contact point, sets the puddle's lifetime and owner through event interfaces, and registers
 * it in the shared list. Finally it raises the static onCollisionWithLayer event and returns
 * itself to the pool three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class OozeProjectileLogic : MonoBehaviour
{
    [HideInInspector] private GameObject oozePrefab;
    [HideInInspector] private Character character;
    public delegate void OnCollisionWithLayer (GameObject proj);
    public static event OnCollisionWithLayer onCollisionWithLayer;
    [HideInInspector] private List<IGroundSurface> oozeList;
    [HideInInspector] private float oozeDuration;
    private AudioClip sfx_impact;

    public GameObject GetOozePrefab {
        get {
            return oozePrefab;
        }
    }

    public void Init(
        GameObject _oozePrefab,
        Character _character,
        List<IGroundSurface> _oozeList,
        float _oozeDuration,
        AudioClip impactSound
    ) 
    {
        oozePrefab = _oozePrefab;
        character = _character;
        oozeList = _oozeList;
        oozeDuration = _oozeDuration;
        sfx_impact = impactSound;

        // Init restores solid collision and gravity, which an impact turns off on a pooled
        // instance.
        GetComponent<Collider>().isTrigger = false;
        GetComponent<Rigidbody>().useGravity = true;
    }

    //the Collider of Oozies will detect Collision
    void OnCollisionEnter(Collision collision)
    {    
        // Collisions with anything not on the ground layer are ignored, and the projectile keeps
        // its physics state.
        if(!collision.collider.gameObject.HasLayer(GlobalSettings.groundLayer)) return;

        GetComponent<Collider>().isTrigger = true;
        GetComponent<Rigidbody>().useGravity = false;
        GetComponent<Rigidbody>().velocity = Vector3.down;
        if ( oozePrefab != null) 
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_impact);
            
            var ooze = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(oozePrefab, collision.contacts[0].point, oozePrefab.transform.rotation);
            // An empty spawn ends the handler here, so the collision event and the pooled return
            // are skipped.
            if (ooze == null) return;

            ooze.transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);
            
            var groundSurface = ooze.GetComponent<IGroundSurface>();
            if(groundSurface != null) {
                ExecuteEvents.Execute<IGroundSurface>(ooze, null, (x,y) => {
                    x.SetTime(oozeDuration);        
                });

                if(character != null) 
                {
                    ExecuteEvents.Execute<IHasOwner<Zombie>>(ooze, null, (x,y) => {
                        // The owner is cast to Zombie, so a non-null character must be a Zombie.
                        x.SetOwner((Zombie)character);        
                    });            
                } 

                // The list is shared with the caller, and the check keeps a reused pooled puddle
                // from being listed twice.
                if(!oozeList.Contains(groundSurface)) {
                    oozeList.Add(groundSurface);
                }
            } 
        }

        if (onCollisionWithLayer != null) onCollisionWithLayer(gameObject);

        StartCoroutine(DestroyCoroutine());
    }

    public void startBezierCurve(Vector3 startPosition, Vector3 endPosition, float height, float flightTime){   
        StartCoroutine(bezierCoroutine(startPosition, endPosition, height, flightTime));
    }

    private IEnumerator bezierCoroutine(Vector3 startPosition, Vector3 endPosition, float height, float flightTime){
        float timer = 0f;
        while (timer < flightTime)
        {
            timer += Time.deltaTime;
            // The control point is the start–end midpoint raised by height, and the curve
            // parameter is elapsed time over flightTime.
            transform.position = BezierCurve.GetPoint(startPosition, (startPosition + endPosition) / 2f + Vector3.up * height, endPosition, timer / flightTime);    
            yield return null;
        }
    }

    private IEnumerator DestroyCoroutine() {
        yield return new WaitForSeconds(3f);
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
