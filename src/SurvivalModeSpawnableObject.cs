/*
 * Props that survival mode can place on the stage. Each one is a weighted entry whose weight
 * changes after each pick or miss, and a template that can copy itself onto a coordinate point. It
 * can also be lifted and then fall back to the ground by hand. Falling runs in Update while
 * isOnGround is false and ends at height 0, where an optional ground effect is spawned from the
 * pool.
 */
using System.Collections.Generic;
using UnityEngine;

//物件要出現在生存模式裡，需要與SurvivalModePropSpawner搭配使用
public class SurvivalModeSpawnableObject : MonoBehaviour
{
    public GameObject fx_dropOnGround_prefab;
    public SurvivalModeSpawnerAttribute attribute;
    float speed;
    protected float weight;

    public float tempWeight
    {
        get
        {
            return weight;
        }
        set
        {
            weight = value;
            // Every assignment is clamped to the attribute's range. For example, with min 1 and
            // max 10, a weight of 9 plus 3 becomes 10.
            weight = Mathf.Clamp(weight, attribute.minWeight, attribute.maxWeight);
        }
    }

    protected SurvivalModeStageController StageController
    {
        get
        {
            return (SurvivalModeStageController)BattleController.Instance.CurrentStage;
        }
    }

    StageCoordinateOccupier coordinateOccupier;
    public StageCoordinateOccupier Occupier
    {
        get
        {
            if (coordinateOccupier == null)
            {
                coordinateOccupier = GetComponent<StageCoordinateOccupier>();
            }
            return coordinateOccupier;
        }
    }

    private void Awake()
    {
        coordinateOccupier = GetComponent<StageCoordinateOccupier>();
        // The starting weight goes through tempWeight, so it is clamped too.
        tempWeight = attribute.initWeght;
    }

    private bool isOnGround = true;
    private void Update()
    {
        if (!isOnGround)
        {
            var pos = transform.position;
            if (pos.y > 0)
            {
                // Double gravity is added each frame, and speed is used as that frame's step. At
                // 60 frames per second with gravity -9.81, speed drops by about 0.33 per frame.
                speed += Physics.gravity.y * 2 * Time.deltaTime;
                transform.Translate(Vector3.up * speed);
            }
            else if (transform.position.y <= 0)
            {
                // The object snaps to exactly height 0, so the last step never leaves it below the
                // ground.
                var newPos = transform.position;
                newPos.y = 0;
                transform.position = newPos;
                OnGround();
            }
        }

    }

    public void OnSelected()
    {
        tempWeight += attribute.weightChangeOnSuccess;
    }

    public void OnNotSelected()
    {
        tempWeight += attribute.weightChangeOnFailure;
    }

    public void OnSpawn(List<StageCoordinatePoint> validPoints)
    {
        // This object acts as a template. A copy is created at the occupier's coordinate point,
        // and the copy, not the template, occupies it.
        if (coordinateOccupier.HasValidCoordinates(validPoints))
        {
            var go = GameObject.Instantiate(this, coordinateOccupier.coordinatePoint.position, transform.rotation);
            go.gameObject.SetActive(true);
            go.transform.SetParent(BattleController.Instance.CurrentStage.transform);
            go.Occupier.Occupy();
        }
    }

    public void OnSpawn(StageCoordinatePoint point)
    {
        transform.SetParent(BattleController.Instance.CurrentStage.transform);
        // This overload places this object itself on the given point instead of creating a copy.
        Occupier.Occupy(point);
    }

    public void LiftAndDrop()
    {
        // CollectiveItems stay where they are; anything else jumps 10 units along its local up,
        // and Update lets it fall.
        if(GetComponent<CollectiveItem>() != null)
        {
            isOnGround = true;
        }
        else
        {
            isOnGround = false;
            transform.Translate(Vector3.up * 10);
        }
    }

    void OnGround()
    {
        isOnGround = true;
        if (fx_dropOnGround_prefab != null)
        {
            BattleController.Instance.gameObjectPool.Spawn(fx_dropOnGround_prefab, transform.position);
        }
    }
}
