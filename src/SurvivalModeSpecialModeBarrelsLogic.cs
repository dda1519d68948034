/*
 * Runs a timed barrel-breaking round in survival mode. GenerateStage clears rain, props and the
 * ball, lays out a grid of barrels whose outer ring cannot be damaged, fences three sides with
 * bouncing borders, and starts a countdown. Inner barrels hand their spawned items to
 * OnItemActivated, which holds each one in the air and unpickable. When the duration ends, the
 * barrels and borders are removed and every held item is picked up in turn before Finish.
 * StartCountTime and StopCountTime add the countdown UI on top of the base timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;

/// <summary>
/// 生存特殊模式=>木桶子
/// </summary>
public class SurvivalModeSpecialModeBarrelsLogic : SurvivalModeSpecialModeController
{
    public GameObject innerBarrelPrefab;
    public GameObject outterBarrelPrefab;
    public GameObject borderPrefab;
    public Rect2D zone;//區域
    /// <summary>
    /// This is the distance between neighbouring barrels; the grid grows toward negative x and z
    /// from zone.left and zone.bottom.
    /// </summary>
    public float padding = 1.5f;//生成間隔
    public string ui_hint;
    public float ui_hint_size = 2;


    //生成的木桶裡的道具清單
    public SpawnedItem[] barrelSpawnItem;

    //倒數時間
    public GameObject timerPrefab;
    UICountdown timerInstance;
    GameObject timerGO;

    GameObject barrelPrefab;
    List<GameObject> barrelList;
    List<GameObject> borderList;
    List<GameObject> spawnedObjects; //為了收集道具用

    /// <summary>
    /// This wait is reused for every pickup pause instead of creating a new one each time.
    /// </summary>
    WaitForSeconds waitForCollectRewards;


    private void Awake()
    {
        barrelList = new List<GameObject>();
        spawnedObjects = new List<GameObject>();
        borderList = new List<GameObject>();
        waitForCollectRewards = new WaitForSeconds(0.1f);
    }

    public override IEnumerator GenerateStage()
    {
        if(BattleController.Instance.CurrentStage.CurrentWeather == Weather.rainy)
        {
            BattleController.Instance.CurrentStage.CurrentWeather = Weather.sunny;
        }

        ClearDamagableProps();

        if (BattleController.Instance.MainBall != null)
        {
            BattleController.Instance.RetrieveBall(BattleController.Instance.MainBall);
        }

        BattleController.Instance.ExitSlowMotionAndStrategyMode();

        BattleController.Instance.EnterCinematic();

        yield return new WaitForSeconds(0.5f);

        bool spawnedSpecifiedItem = false;

        Vector3 pos = Vector3.zero;
        //生成桶子
        for(int i = 0; i < zone.width; i++)
        {
            for(int j = 0; j < zone.height; j++)
            {
                // The flag is reset on every cell and set nowhere else, so each inner barrel with
                // a SpawnItemLogic gets its own random item.
                spawnedSpecifiedItem = false;

                // Example: left 0, bottom 0, width 4, height 3 and padding 1.5 give x from 0 to
                // -4.5 and z from 0 to -3.
                pos.Set(zone.left - i * padding, 0, zone.bottom - j * padding);
                bool isOutterBarrel;
                // Cells in the first or last row or column form the ring. A 4 by 3 zone has 10
                // outer barrels and 2 inner ones.
                if(i == 0 || i == zone.width-1 || j == 0 || j == zone.height-1)//外圍
                {
                    isOutterBarrel = true;
                }
                else
                {
                    isOutterBarrel = false;
                }



                barrelPrefab = isOutterBarrel ? outterBarrelPrefab : innerBarrelPrefab;
                GameObject barrelGO = GameObject.Instantiate(barrelPrefab, pos, barrelPrefab.transform.rotation);
                barrelList.Add(barrelGO);

                if (isOutterBarrel)
                {
                    // Outer barrel prefabs must carry a DamagableLogic.
                    barrelGO.GetComponent<DamagableLogic>().isDamagable = false;
                }
                else
                {
                    var spawnableItemLogic = barrelGO.GetComponent<SpawnItemLogic>();
                    if (spawnableItemLogic != null)
                    {
                        if(!spawnedSpecifiedItem && barrelSpawnItem.Length > 0)
                        {
                            var specifiedItem = barrelSpawnItem[Random.Range(0, barrelSpawnItem.Length)];
                            spawnableItemLogic.specifiedItem = specifiedItem;
                        }

                        // Items are neither collected at once nor placed randomly; OnItemActivated
                        // holds them until the round ends.
                        spawnableItemLogic.collectSpawnedItemInstantly = false;
                        spawnableItemLogic.spawnRandomly = false;
                        spawnableItemLogic.OnItemActivated += OnItemActivated;
                    }
                }
            }
            // Creating one column per frame spreads out the instantiation cost.
            yield return null;
        }

        // The corners sit 0.5 outside the outer barrels. With the example zone they are (0.5,0,0),
        // (0.5,0,-3.5), (-5,0,-3.5) and (-5,0,0).
        Vector3 pos1 = new Vector3(zone.left + 0.5f, 0, zone.bottom);
        Vector3 pos2 = new Vector3(zone.left + 0.5f, 0, zone.bottom - (zone.height - 1) * padding - 0.5f);
        Vector3 pos3 = new Vector3(zone.left - (zone.width - 1) * padding - 0.5f, 0, zone.bottom - (zone.height - 1) * padding - 0.5f);
        Vector3 pos4 = new Vector3(zone.left - (zone.width - 1) * padding - 0.5f, 0, zone.bottom);

        // Only three sides are built; the side from pos4 back to pos1, along zone.bottom, stays
        // open.
        GameObject border1 = BuildBorder(pos1, pos2, borderPrefab);
        GameObject border2 = BuildBorder(pos2, pos3, borderPrefab);
        GameObject border3 = BuildBorder(pos3, pos4, borderPrefab);

        borderList.Add(border1);
        borderList.Add(border2);
        borderList.Add(border3);

        yield return new WaitForSeconds(1);

        BattleController.Instance.ExitCinematic();
        BattleController.Instance.Cannon.SetActive(true);
        GameObject.FindObjectOfType<BattleButtonSkill>().forceHidden = true;
        StartCountTime();
        // isRunning is set only after the cinematic has ended and the countdown has started.
        isRunning = true;
        
        // The round lasts duration seconds, the same value the UI countdown was started with.
        yield return new WaitForSeconds(duration);

        for(int i = 0; i < barrelList.Count; i++)
        {
            var go = barrelList[i];
            if (go != null)
            {
                Destroy(go);
            }
        }
        barrelList.Clear();
        for (int i = 0; i < borderList.Count; i++)
        {
            Destroy(borderList[i]);
        }

        // Held items become pickable again and are collected one every 0.1 seconds.
        for(int i = 0; i < spawnedObjects.Count; i++)
        {
            var item = spawnedObjects[i];
            ExecuteEvents.Execute<IPickable>(item, null, (x, y) => x.IsPickable = true);
            ExecuteEvents.Execute<IPickable>(item, null, (x, y) => x.OnPickup());
            yield return waitForCollectRewards;
        }

        StopCountTime();
        GameObject.FindObjectOfType<BattleButtonSkill>().forceHidden = false;
        yield return new WaitForSeconds(1);

        Finish();
    }

    GameObject BuildBorder(Vector3 pos1, Vector3 pos2, GameObject prefab)
    {
        // Placing the border at the midpoint and scaling its x to the segment length makes it span
        // exactly from pos1 to pos2. For the example's first side that length is 3.5.
        GameObject borderGO = GameObject.Instantiate(prefab, (pos1 + pos2) / 2, prefab.transform.rotation);
        var horizontalVector = pos2 - pos1;
        var normalVector = CustomMethods.HorizontalNormalVecotr(horizontalVector);

        borderGO.transform.localScale = new Vector3(horizontalVector.magnitude, borderGO.transform.localScale.y, borderGO.transform.localScale.z);
        borderGO.transform.LookAt(borderGO.transform.position + normalVector, Vector3.up);

        NormalBounceLogic bounceLogic = borderGO.GetComponent<NormalBounceLogic>();
        // The border prefab must carry a NormalBounceLogic; every border bounces back with high
        // strength.
        bounceLogic.bounceBackStrength = BounceStrength.High;
        bounceLogic.canBounce = true;

        return borderGO;
    }

    void OnItemActivated(SpawnItemLogic spawnItemLogic, GameObject item)
    {
        // Null or inactive items are ignored, so they are not collected at the end.
        if (item == null || item.activeSelf == false)
        {
            return;
        }

        ExecuteEvents.Execute<IPickable>(item, null, (x, y) => x.IsPickable = false);

        var pos = item.transform.position;
        // The item is lifted to height 1.5 and kept unpickable until the end of the round.
        pos.y = 1.5f;
        item.transform.position = pos;

        spawnedObjects.Add(item);
    }

    public override void StartCountTime()
    {
        base.StartCountTime();
        timerGO = Instantiate(timerPrefab);
        // Passing false keeps the prefab's local layout under the UI anchor instead of its world
        // position.
        timerGO.transform.SetParent(BattleUILogic.Instance.qteUITransformCenter, false);
        timerGO.transform.localPosition = Vector3.zero;
        timerInstance = timerGO.GetComponentInChildren<UICountdown>();
        timerInstance.StartCountDown(duration);
    }

    public override void StopCountTime()
    {
        base.StopCountTime();
        // The null check lets StopCountTime run even when no timer was created.
        if (timerGO != null)
        {
            Destroy(timerGO);
        }
    }
}
