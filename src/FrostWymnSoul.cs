/*
 * Moves a soul that follows a projectile, sticks to it, and either returns to the pool after a set
 * time or is thrown outward by Emit. SetTarget clears the emitted flag and starts the follow.
 * isEmitted decides whether the delayed cleanup after sticking still returns the object to the
 * pool. A static event fires whenever any soul reaches its target.
 */
using UnityEngine;
using System.Collections;

public class FrostWymnSoul : MonoBehaviour {

    public delegate void OnReachTarget(FrostWymnSoul soul);
    public static event OnReachTarget onReachTarget;

    public float waitTime = 1f;
    public float smooth = 3f;
    public float stopDistance = 0.8f;
    public int  lifeTimeAfterReachTarget = 5;

    bool isEmitted;

    public void SetTarget(GameObject target)
    {
        isEmitted = false;
        // The follow coroutine is started each time, so SetTarget is the soul's reset after it is
        // spawned from the pool.
        StartCoroutine(FollowTarget(target));
    }

    IEnumerator FollowTarget(GameObject target)
    {
        yield return new WaitForSeconds(waitTime);
        // This check runs once per frame. Returning true ends the chase, either because the target
        // is lost or because the soul has arrived.
        yield return new WaitUntil(()=> 
        {
            if (target == null || target.activeSelf == false)
            {
                BattleController.Instance.gameObjectPool.AddObjectToPool(gameObject);
                return true;
            }
            float d = CustomMethods.GetSquaredHorizontalDistance(transform.position, target.transform.position);
            // The squared horizontal distance is compared to 0.8 as given, so the soul arrives
            // within about 0.89 units.
            if (d < (stopDistance))
            {
                transform.SetParent(target.transform.GetChild(0));
                transform.localPosition = Random.onUnitSphere * (stopDistance);
                if (onReachTarget != null)
                {
                    onReachTarget(this);
                }
                return true;
            }
            Vector3 targetPos = target.transform.position;
            targetPos.y = transform.position.y;
            // Each frame covers the fraction smooth × deltaTime of the remaining horizontal gap:
            // at 3 and 1/60 s, that is 5%. Height does not change.
            transform.position = Vector3.Lerp(transform.position, targetPos, smooth * Time.deltaTime);
            return false;
        });
        yield return new WaitForSeconds(lifeTimeAfterReachTarget);
        if(!isEmitted)
            BattleController.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }

    public IEnumerator Emit(Vector3 dir, float speed)
    {
        // The guard stops a second Explode from starting another flight.
        if (isEmitted)
            yield break;

        isEmitted = true;
        transform.SetParent(null);
        float timer = 1f;
        yield return new WaitUntil(()=> 
        {
            if (timer > 0f)
            {
                timer -= Time.deltaTime;
                // Translate works in local space, so the direction is taken relative to the soul's
                // own rotation. At speed 10, it travels about 10 units over one second.
                transform.Translate(dir * speed * Time.deltaTime);
                return false;
            }
            return true;
        });
        
        BattleController.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
