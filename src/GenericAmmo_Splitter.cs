/*
 * Projectile that, on hitting a target that carries the exorcised battle effect, fans out
 * splitAmount copies of its splitter prefab from the target's position before dealing its own hit.
 * Each copy gets a list of objects to ignore that includes the split target, so the fan neither
 * hits nor splits on that target again.
 */
using System.Collections.Generic;
using UnityEngine;

public class GenericAmmo_Splitter : GenericAmmo
{
    [Header("Splitter")]
    public GameObject splitterPrefab;
    public Collider myCollider;
    [Header("Split Conditions")]
    public bool isExorcised = true;
    public int splitAmount = 3;
    public float splitAngle = 30;
    public float shootDistance = 30;
    public float shootSpeed = 15;
    /// <summary>
    /// Targets this ammo passes through: OnHitTarget returns at once for them, without damage and
    /// without using up a hit.
    /// </summary>
    protected List<GameObject> invalidObjects = new List<GameObject>();

    protected override void Awake()
    {
        base.Awake();
        myCollider = GetComponent<Collider>();
    }

    protected void OnEnable()
    {
        
    }

    protected void OnDisable()
    {
        // Spawned copies have their collider switched on explicitly in OnHitTarget.
        myCollider.enabled = false;
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);
    }

    public void addInvalidObject(GameObject target)
    {
        invalidObjects.Add(target);
    }

    public void clearInvalidObjects()
    {
        invalidObjects.Clear();
    }

    public override void OnHitTarget(GameObject target)
    {
        if (invalidObjects.Contains(target))//to avoid spliting it repeatedly
            return;

        if (isExorcised && target != null && target.GetComponent<IEffectable>() != null)
        {
            var effect = target.GetComponent<IEffectable>().GetEffect(BattleEffectName.exorcised);
            if(effect != null)
            {
                var y = gameObject.transform.rotation.eulerAngles.y;
                invalidObjects.Add(target);

                for (int i = 0; i < splitAmount; i++)
                {
                    // Angles spread evenly around the current yaw: splitAmount 3 with splitAngle
                    // 30 gives offsets 30, 0 and -30, and splitAmount 4 gives 45, 15, -15 and -45.
                    var rotationAngle = y + (splitAmount * 0.5f - 0.5f - i) * splitAngle;
                    var spawnPosition = new Vector3(target.transform.position.x, transform.position.y, target.transform.position.z);
                    var quaternion = Quaternion.Euler(0,rotationAngle, 0);
                    // Copies are instantiated under the current stage rather than taken from the
                    // pool.
                    var target_new = Instantiate(splitterPrefab, spawnPosition, quaternion, SingleInstance<BattleController>.Instance.CurrentStage.transform);

                    var script = target_new.GetComponent<GenericAmmo_Splitter>();
                    // Each copy gets its own list, so later additions in one copy do not affect
                    // the others.
                    script.invalidObjects = new List<GameObject>(invalidObjects);//build a new copy
                    script.myCollider.enabled = true;
                    script.shootDistance = shootDistance;
                    script.shootSpeed = shootSpeed;
                    script.splitAmount = splitAmount;
                    script.splitAngle = splitAngle;
                    var genericAmmo = target_new.GetComponent<GenericAmmo>();
                    var param = genericAmmo.damageParam;
                    genericAmmo.damageParam = param;
                    genericAmmo.SetOwner(owner);
                    var destination = spawnPosition + quaternion * (Vector3.forward * shootDistance);
                    // Height 0 makes a Bezier path flat, and the destination lies shootDistance
                    // ahead along the copy's heading.
                    genericAmmo.MoveTo(destination, shootSpeed, 0);
                }
            }
        }

        base.OnHitTarget(target);
    }
}
