/*
 * Drives the map camera. Each frame it reads mouse input in the editor, or the first touch on a
 * device. It turns vertical drags into z-axis forces on the attached Rigidbody, and a press and
 * release on the same level point into a selection. The z position is held near zMin..zMax by
 * restoring forces and a hard clamp. HitLevelPoint focuses on the chosen point, refreshes survival
 * data when needed, then sets hasMenu and passes the point to the current map. OnMapLoaded enables
 * input, places the pointer and plays the unlock sequence for new points. The isFocusing and
 * hasMenu flags block input while they are set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.ClientModels;

public class MapCamera : MonoBehaviour
{
    /// <summary>
    /// Taken from Camera.main in Start. Used for screen-to-world raycasts and by MoveToTransform.
    /// </summary>
    private Camera m_Camera;

    public bool hitLPForceWait = false;    // Force to wait when the LP animation is hitting out
    public bool dropLPForceWait = false;        // Force to wait when the LP animation is falling down

    /// <summary>
    /// While input is blocked this holds the camera's world position. While dragging it holds the
    /// last screen-space pointer position. A new press overwrites it before any drag delta is
    /// taken.
    /// </summary>
    private Vector3 startPosition;
    private bool isDragging = false;
    /// <summary>
    /// True only while FocusToPosition is running. It blocks map input, and new focus requests are
    /// dropped while it is set.
    /// </summary>
    private bool isFocusing = false;
    /// <summary>
    /// Set at the end of HitLevelPoint and cleared by CancelMenu or setHasMenu(false). It blocks
    /// input, and HitLevelPoint waits on it.
    /// </summary>
    private bool hasMenu = false;
    /// <summary>
    /// Until the map reports loaded, Update only restricts the position and ignores input.
    /// </summary>
    private bool isMapLoaded = false;

    private Vector3 dragDiff;
    /// <summary>
    /// Scales each frame's pointer delta before it is accumulated and applied. For example, a 50 px
    /// vertical move becomes 20, which gives a force of (0, 0, -20000).
    /// </summary>
    public float sensibility = 0.4f;
    public float xMin = 100;
    public float xMax = 200;
    public float zMin = 50;
    public float zMax = 150;
    /// <summary>
    /// Drag accumulated since the last press on a different target. Once it reaches
    /// minimumDragNeededForLevelTouch, the pending level point is dropped, so the release does not
    /// select it.
    /// </summary>
    public float minimumDragNeededForLevelTouch;
    public float totalDrag;
    public float minimumHorizontalDrag;

    /// <summary>
    /// How far the hard clamp lets z go past zMin or zMax. With the defaults, z is clamped to
    /// 40..160.
    /// </summary>
    public float maximumOvershoot = 10;
    /// <summary>
    /// Scales the restoring force. With zMin 50 and z at 45, the force is (0, 0, 5 × 10 = 50).
    /// </summary>
    public float overshootMultiplier = 10;

    public GameObject pointerPrefab;
	public GameObject latestUIReference;
	public GameObject survivalUIReference;
    public GameObject weeklyUIReference;
    /// <summary>
    /// True means the shortcut icon is hidden and may pop again. Each flag is set false after one
    /// Pop, so the pop animation plays once each time the camera moves away.
    /// </summary>
    private bool latestShouldPop = true;
    private bool survivalShouldPop = true;
    private bool weeklyShouldPop = true;

    /// <summary>
    /// Distance threshold used when the camera's z is at or above the target's z.
    /// minNegZCloseDistance is used when the camera's z is below it.
    /// </summary>
    public float minPosZCloseDistance;
    public float minNegZCloseDistance;
    /// <summary>
    /// Exclusive upper bound on the ids considered by findActiveLevelPointWithLargestID.
    /// </summary>
    public int largestID;

    /// <summary>
    /// Set by placeIndicator. quickFocusCalculations does nothing while it is null, and
    /// focusOnCurrent dereferences it.
    /// </summary>
    private LevelPoint farthestPoint;

    /// <summary>
    /// Added to a level point's position to get the camera target. FocusToPosition discards the x
    /// of the result and uses 0.
    /// </summary>
    public Vector3 cameraFocusOffset = new Vector3(1, 7f, -4.5f);
    public Vector3 maxFocusOffset = new Vector3(0f, 3f, -3f);
    public float focusOnJustFinishedLevelDuration = 1.0f;
    public float focusDuration = 0.5f;
    public float focusNewLevelDuration = 1.0f;

    private GameObject pointerReference;
    /// <summary>
    /// The level point under the press. A release over the same point triggers HitLevelPoint. It is
    /// cleared on blocked input, on a raycast miss, or once the drag threshold is passed.
    /// </summary>
    private LevelPoint storedLevelPoint;


    /// <summary>
    /// Pause after each unlock phase. It is also the stagger between path activations.
    /// </summary>
    public float waitForNewLevelDropDuration = 1.5f;

    /// <summary>
    /// Raised once focusing has started, before HitLevelPoint waits for the focus and menu to
    /// finish.
    /// </summary>
    public static System.Action<LevelPoint> OnHitLevelPoint;

    private Rigidbody m_RigidBody;

    private LevelPoint currentLevelPoint;


    /// <summary>
    /// Handlers are added here and removed in OnDisable, so a disabled camera stops reacting to map
    /// load and panel close.
    /// </summary>
    private void OnEnable()
    {
        MapManager.OnMapLoaded += Handle_MapManager_OnMapLoaded;
        MapCanvas.OnUIPrepareBattlePanelClosed += MapCanvas_OnUIPrepareBattlePanelClosed;
    }

    private void OnDisable()
    {
        MapManager.OnMapLoaded -= Handle_MapManager_OnMapLoaded;
        MapCanvas.OnUIPrepareBattlePanelClosed -= MapCanvas_OnUIPrepareBattlePanelClosed;
    }

    /// <summary>
    /// Lets other code set or clear the menu state that blocks map input.
    /// </summary>
    public void setHasMenu(bool value)
    {
        this.hasMenu = value;
    }

    // Use this for initialization
    void Start()
    {
        // MoveToTransform moves this camera's transform. Update, FocusToPosition and the map-load
        // handler move this component's own transform.
        this.m_Camera = Camera.main;
        m_RigidBody = GetComponent<Rigidbody>();
        isFocusing = false;
        hasMenu = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame, even before load, so restoring forces apply from the first frame.
        transform.position = RestrictCameraPosition(transform.position);

        if (!isMapLoaded)
            return;

        // Runs before the input gate, so the shortcut icons keep tracking the camera during focus
        // animations and menus.
        quickFocusCalculations();

        // Prevent click actions if an action is already in progress (eg: prevent restart button click whilst focusing)
        if (canPlayerInteractWithMap()) {
            // canPlayerInteractWithMap returns true when something blocks interaction. All drag
            // and tap state is reset here, so a tap started before a menu opened cannot complete
            // afterwards.
            isDragging = false;
            startPosition = transform.position;
            dragDiff = Vector3.zero;
            storedLevelPoint = null;
            return;
        }

        // Click
        if (Application.isEditor && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))) {
            Ray ray = m_Camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // The LevelPoint is looked up on the parent of the collider that was hit. It is null
            // when that parent has no LevelPoint.
            if (Physics.Raycast(ray, out hit) && hit.transform.parent != null) {
                LevelPoint levelPoint = hit.transform.parent.GetComponent<LevelPoint>();

                if (Input.GetMouseButtonDown(0)) {
                    // Pressing a different target, including one without a LevelPoint, restarts
                    // the drag total. Pressing the same point again keeps it.
                    if (storedLevelPoint != levelPoint) {
                        totalDrag = 0;
                        storedLevelPoint = levelPoint;
                    }
                } else if (Input.GetMouseButtonUp(0)) {
                    // A selection needs a release over the same non-null point that was pressed,
                    // with the drag still under the threshold.
                    if (levelPoint != null && levelPoint == storedLevelPoint) {
                        StartCoroutine(HitLevelPoint(storedLevelPoint));
                    }
                }
            } else {
                // Pressing or releasing over nothing, or over an object without a parent, cancels
                // the pending selection.
                storedLevelPoint = null;
            }
        } else {
            // Only touch 0 is considered, and only on the frames where it begins or ends.
            if (Input.touchSupported && Input.touchCount > 0 &&
                (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(0).phase == TouchPhase.Ended)) {
                Ray ray = m_Camera.ScreenPointToRay(Input.GetTouch(0).position);
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit) && hit.transform.parent != null) {
                    LevelPoint levelPoint = hit.transform.parent.GetComponent<LevelPoint>();

                    if (Input.GetTouch(0).phase == TouchPhase.Began) {
                        if (storedLevelPoint != levelPoint) {
                            totalDrag = 0;
                            storedLevelPoint = levelPoint;
                        }
                    } else if (Input.GetTouch(0).phase == TouchPhase.Ended) {
                        if (levelPoint != null && levelPoint == storedLevelPoint) {
                            StartCoroutine(HitLevelPoint(storedLevelPoint));
                        }
                    }
                } else {
                    storedLevelPoint = null;
                }
            }
        }

        // Drag
        if (isMapLoaded && !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasUnlockedMapDrag)
            return;

        if (Application.isEditor) {
            if (Input.GetMouseButtonDown(0)) {
                // Deltas are measured frame to frame, because startPosition is moved to the
                // current pointer after each delta.
                startPosition = Input.mousePosition;
                isDragging = true;
            }

            if (isDragging && Input.GetMouseButton(0)) {
                dragDiff = Input.mousePosition - startPosition;
                startPosition = Input.mousePosition;
            }
        } else {
            if (Input.touchCount >= 1) {
                switch (Input.GetTouch(0).phase) {
                    case TouchPhase.Began:
                        // The touch position becomes the drag origin, with z set to 0 like the
                        // mouse path.
                        startPosition = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
                        isDragging = true;
                        break;
                }

                if (isDragging) {
                    // A stationary touch gives a zero delta, so no force is added that frame.
                    if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(0).phase == TouchPhase.Stationary) {
                        Vector3 currentMove = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
                        dragDiff = currentMove - startPosition;
                        startPosition = currentMove;
                    }
                }
            }
        }

        if (isDragging) {
            // Only the scaled y is applied, as a force opposite to screen y along world z.
            // totalDrag adds the full magnitude, so horizontal motion also counts toward
            // cancelling a tap.
            dragDiff *= sensibility;
            totalDrag += dragDiff.magnitude;

            if (totalDrag >= minimumDragNeededForLevelTouch) {
                storedLevelPoint = null;
            }

            m_RigidBody.AddForce(new Vector3(0, 0, -dragDiff.y) * 1000);
        }
    }

    /// <summary>
    /// Returns true when the map must ignore input: a menu is open, a focus is running, a movie
    /// mask exists, or the touch is over UI.
    /// </summary>
    public bool canPlayerInteractWithMap()
    {
        return hasMenu || isFocusing || SingleInstance<PinballUtility>.Instance.MovieMaskInstance != null || InputController.IsTouchOverUI();
    }

    /// <summary>
    /// The restoring force grows with the distance past the limit, and is applied before the hard
    /// clamp. The clamped value is returned. Callers assign it to the transform.
    /// </summary>
    private Vector3 RestrictCameraPosition(Vector3 pos)
    {
        if (pos.z < zMin) {
            m_RigidBody.AddForce(new Vector3(0, 0, Mathf.Abs(pos.z - zMin)) * overshootMultiplier);
        }

        if (pos.z > zMax) {
            m_RigidBody.AddForce(new Vector3(0, 0, -Mathf.Abs(pos.z - zMax)) * overshootMultiplier);
        }

        pos = new Vector3(
            pos.x,
            pos.y,
            Mathf.Clamp(pos.z, zMin - maximumOvershoot, zMax + maximumOvershoot)
        );

        return pos;
    }

    /// <summary>
    /// Fixed per-frame steps are computed from the first frame's deltaTime, so the move takes about
    /// duration only if the frame rate stays steady. The loop ends when position is within 0.01
    /// units and rotation within 0.01 degrees.
    /// </summary>
    public IEnumerator MoveToTransform(Vector3 targetPosition, Quaternion rotation, float duration)
    {
        float stepPosition = Vector3.Distance(m_Camera.transform.position, targetPosition) / duration * Time.deltaTime;
        float stepRotation = Quaternion.Angle(m_Camera.transform.rotation, rotation) / duration * Time.deltaTime;

        yield return null;

        while (Vector3.Distance(m_Camera.transform.position, targetPosition) > 0.01 ||
            Quaternion.Angle(m_Camera.transform.rotation, rotation) > 0.01) {
            m_Camera.transform.position = Vector3.MoveTowards(m_Camera.transform.position, targetPosition, stepPosition);
            m_Camera.transform.rotation = Quaternion.RotateTowards(m_Camera.transform.rotation, rotation, stepRotation);

            yield return null;
        }
    }

    public IEnumerator HitLevelPoint(LevelPoint levelPoint)
    {
        // While the farthest reached id is below 3, selecting an already reached point only starts
        // a dialog, and nothing else happens.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 3 && levelPoint.id <= Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId) {
            Singleton<DialogEventManager>.Instance.StartChat("c1_d7a", false, false, 2);
            yield break;
        }

        currentLevelPoint = levelPoint;
        levelPoint.Select(true);
        // StartCoroutine runs FocusToPosition up to its first yield, so isFocusing is already set
        // when the wait loop below checks it.
        StartCoroutine(FocusToPosition(levelPoint.transform.position + cameraFocusOffset));

        if (OnHitLevelPoint != null) OnHitLevelPoint(levelPoint);

        // 하위 동그라미가 튕겨 나간 후 lp가 열리도록
        while (isFocusing || hasMenu || hitLPForceWait) {
            yield return null;
        }

        // The two survival refreshes can run at the same time. Each sets a wait flag that its
        // callback clears on success, or leaves set while marking failure.
        if (levelPoint.DynamicLevelData.levelMode == LevelMode.survival) {
            bool waitForSurvivalModeUpdate = false;
            bool updateSurvivalModeFailed = false;

            bool waitForGettingHighestTier = false;
            bool getHighestTierFailed = false;

            SurvivalLevelManager survivalLevelManager = Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager;

            if (survivalLevelManager.CheckForceRefresh()) {
                waitForSurvivalModeUpdate = true;

                Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);

                Singleton<PlayFabManager>.Instance.RepullTitleData(
                    new List<string>() {
                        "SurvivalChallengesOfWeek",
                    },
                    (result) => {
                        waitForSurvivalModeUpdate = false;
                    },
                    (error) => {
                        string warning;
                        // A localized warning is looked up by error code. If none exists, a
                        // generic survival error is shown with the code appended.
                        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("warning_" + error.Error.ToString(), out warning)) {
                            warning = string.Format("{0}\n{1}", Singleton<TextDatabase>.Instance.uielementData.error_dataForSurvival, error.Error);
                        }

                        Singleton<UIGlobalCanvas>.Instance.ShowLog(
                            warning,
                            this,
                            false, false, false, false,
                            true,
                            null,
                            "confirm", null
                        );
                        // The wait flag stays true on failure, so the loop below sees the failure
                        // flag instead of finishing.
                        updateSurvivalModeFailed = true;
                    }
                );
            }

            if (survivalLevelManager.CheckForceRefreshHighestTier()) {
                waitForGettingHighestTier = true;

                Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
                // On failure getHighestTierFailed is set but the wait flag stays true, so the
                // second loop exits through its failure branch.
                Singleton<GlobalGameController>.Instance.CurrentSurvivalLevelManager.GetHighestSurvivalTier((success, tier) => {
                    if (success) {
                        waitForGettingHighestTier = false;
                        getHighestTierFailed = false;
                    } else {
                        getHighestTierFailed = true;
                    }
                });
            }

            // Failure hides the loading panel and exits without setting hasMenu, so the map stays
            // interactive.
            while (waitForSurvivalModeUpdate) {
                if (updateSurvivalModeFailed) {
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                    Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_survivalMode_serverNotUpdated,
                        this,
                        false, false, false, false,
                        true,
                        null,
                        "confirm", null
                    );

                    // 시도하다 실패하면 터치 안되는 상황을 막기 위해 터치 풀어줌
                    yield break;
                }

                yield return null;
            }

            while (waitForGettingHighestTier) {
                if (getHighestTierFailed) {
                    Singleton<PlayFabManager>.Instance.hideLoadingPanel();
                    Singleton<UIGlobalCanvas>.Instance.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_survivalMode_serverNotUpdated,
                        this,
                        false, false, false, false,
                        true,
                        null,
                        "confirm", null
                    );

                    // 시도하다 실패하면 터치 안되는 상황을 막기 위해 터치 풀어줌
                    yield break;
                }

                yield return null;
            }

            // Reached after both waits end. It also runs when neither refresh was started.
            Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        }

        isDragging = false;
        // Input stays blocked from here until CancelMenu or setHasMenu(false).
        hasMenu = true;

        SingleInstance<MapManager>.Instance.currentMap.SelectLevelPoint(levelPoint);
    }

    /// <summary>
    /// Plays the unlock sequence under a movie mask, which also blocks input through
    /// canPlayerInteractWithMap. Each path ending at a justUnlocked point starts after k ×
    /// waitForNewLevelDropDuration, so with 1.5 the third path waits 3.0 s. The first point is
    /// focused and unlocked. Any others are then unlocked at 0.5 s intervals after focusing on
    /// their center.
    /// </summary>
    public IEnumerator UnlockNewLevelQueue(List<LevelPoint> pointList)
    {
        // 클리어한 아이의 여파가 끝날 때 까지 기다림
        yield return new WaitWhile(() => { return dropLPForceWait; });

        SingleInstance<PinballUtility>.Instance.CreateMovieMask(MovieMaskStyle.normal);

        yield return new WaitForSeconds(focusOnJustFinishedLevelDuration);

        Map map = SingleInstance<MapManager>.Instance.currentMap;

        if (pointList.Count > 0) {
            int unlockedPathCount = 0;
            for (int i = 0; i < map.pathList.Count; i++) {
                LevelPointPath path = map.pathList[i];
                if (path.endLevelPoint != null && path.endLevelPoint.LevelProgressData != null && path.endLevelPoint.LevelProgressData.st == LevelStatus.justUnlocked) {
                    path.ActivatePath(focusDuration, unlockedPathCount * waitForNewLevelDropDuration);
                    unlockedPathCount++;
                }
            }

            Vector3 pos = pointList[0].transform.position;  // Get Lowest Point
            pos = pos + cameraFocusOffset;
            // Yielding the nested coroutine waits until the focus finishes before the point
            // unlocks.
            yield return StartCoroutine(FocusToPosition(pos, true));

            yield return new WaitForSeconds(0.3f);

            pointList[0].Unlock();

            yield return new WaitForSeconds(waitForNewLevelDropDuration);
        }

        if (pointList.Count > 1) {
            Vector3 pos = GetCenterPointOfLevelPoints(pointList);
            yield return StartCoroutine(FocusToPosition(pos, true));

            for (int i = 1; i < pointList.Count; i++) {
                pointList[i].Unlock();
                yield return new WaitForSeconds(0.5f);
            }

            yield return new WaitForSeconds(waitForNewLevelDropDuration);
        }

        SingleInstance<PinballUtility>.Instance.DestroyMovieMask();
        // When started from the map-load handler, pointList is this same list, so it is emptied
        // once all unlocks have played.
        map.interestedLevels.Clear();
    }

    /// <summary>
    /// A request made during another focus is dropped, not queued. The tween moves to x = 0 and the
    /// target y and z with easeInOutSine, and the flag clears after duration seconds.
    /// </summary>
    public IEnumerator FocusToPosition(Vector3 position, bool unlockNewLevel = false)
    {
        if (isFocusing) {
            yield break;
        }

        isFocusing = true;
        float duration = unlockNewLevel ? focusNewLevelDuration : focusDuration;

        iTween.MoveTo(gameObject, iTween.Hash(
            "position",
                new Vector3(
                    0,
                    position.y,
                    position.z),
            "time", duration,
            "easetype", iTween.EaseType.easeInOutSine
        ));

        yield return new WaitForSeconds(duration);

        isFocusing = false;
    }

    public void CancelMenu(float delay = 0)
    {
        // Clears the menu state so map input resumes on the next frame.
        hasMenu = false;
    }

    /// <summary>
    /// Averages x and z, sets y to 0, then adds cameraFocusOffset. For points at z 10 and 30 the
    /// result is z 15.5 and y 7 with the default offset.
    /// </summary>
    private Vector3 GetCenterPointOfLevelPoints(List<LevelPoint> list)
    {
        Vector3 pos = Vector3.zero;
        Vector3 offset = cameraFocusOffset;

        for (int i = 0; i < list.Count; i++) {
            pos += list[i].transform.position;
        }

        pos.y = 0;
        pos.x = pos.x / list.Count;
        pos.z = pos.z / list.Count;
        pos += offset;

        return pos;
    }

    private void Handle_MapManager_OnMapLoaded(Map map)
    {
        if (map.currentPoint != null) {
            Vector3 pos = map.currentPoint.transform.position;
            // The camera jumps to x 0 and the current point's z plus the offset, clamped to the z
            // limits, before input is enabled.
            transform.position = RestrictCameraPosition(new Vector3(0, 0, pos.z) + cameraFocusOffset);

            placeIndicator();
        }

        isMapLoaded = true;

        if (map.interestedLevels.Count > 0) {
            // The sequence runs only when the map lists newly unlocked points.
            StartCoroutine(UnlockNewLevelQueue(map.interestedLevels));
        }
    }

    /// <summary>
    /// Destroys any previous pointer first, so at most one pointer made here exists at a time. A
    /// new one is created only when the current point has no indicator of its own.
    /// </summary>
    public void placeIndicator()
    {
        if (pointerReference != null) {
            Destroy(pointerReference);
        }

        LevelPoint lp = SingleInstance<MapManager>.Instance.currentMap.currentPoint;

        farthestPoint = findMostRecentlyPlayedLevelPoint();
        // farthestPoint ends up as the result of this call, the highest-id active main-path point.
        farthestPoint = findActiveLevelPointWithLargestID(SingleInstance<MapManager>.Instance.currentMap);

        if (!lp.didCreateIndicator) {
            GameObject pointer = Instantiate(pointerPrefab, lp.indicator_offset, Quaternion.Euler(Vector3.zero));
            // The pointer is parented without keeping its world position, then its local position
            // is set to the point's indicator_offset.
            pointer.transform.SetParent(lp.transform, false);
            pointer.transform.localPosition = lp.indicator_offset + new Vector3(0, 0, 0);
            pointerReference = pointer;
        }
    }

	private LevelPoint findMostRecentlyPlayedLevelPoint() {
        return SingleInstance<MapManager>.Instance.currentMap.currentPoint;
    }

    /// <summary>
    /// Skips points off the main path. It keeps the highest id strictly between 0 and largestID
    /// among enabled points whose scene object is active, and returns null if none qualify. For ids
    /// 3, 7 and 12 with largestID 10, it returns 7.
    /// </summary>
    private LevelPoint findActiveLevelPointWithLargestID(Map map) {
        int id = 0;
        LevelPoint lp = null;

        foreach (LevelPoint levelPoint in map.levelPoints) {
            if (!Singleton<GlobalGameController>.Instance.LevelMetaInfo.IsLevelOnMainPath(levelPoint.id)) {
                continue;
            }

            if (levelPoint.isActiveAndEnabled && levelPoint.LevelPointScene.gameObject.activeSelf && levelPoint.id > id && levelPoint.id < largestID) {
                lp = levelPoint;
                id = levelPoint.id;
            }
        }

        return lp;
    }


    private void MapCanvas_OnUIPrepareBattlePanelClosed(LevelPoint levelPoint)
    {
        // Closing the prepare-battle panel clears hasMenu so the map takes input again.
        CancelMenu();
    }

    private void OnTriggerEnter(Collider coll)
    {
        // Entering a trigger that has a MapZone starts that zone's transition.
        if (coll.GetComponent<MapZone>() != null) {
            MapZone map = coll.GetComponent<MapZone>();
            map.beginTransition();
        }
    }

    public void focusOnCurrent()
    {
        // Requires placeIndicator to have set farthestPoint.
        StartCoroutine(FocusToPosition(farthestPoint.transform.position + cameraFocusOffset));
    }
    public void focusOnSurvival()
    {
        // Recomputes the survival start point before focusing on it.
        SingleInstance<MapManager>.Instance.currentMap.FindFurthestSurvivalLevel();
        StartCoroutine(FocusToPosition(SingleInstance<MapManager>.Instance.currentMap.survivalStartLevelPoint.transform.position + cameraFocusOffset));
    }
    public void FocusOnWeekly()
    {
        StartCoroutine(FocusToPosition(SingleInstance<MapManager>.Instance.currentMap.weeklyLevelPoint.transform.position + cameraFocusOffset));
    }

    /// <summary>
    /// For the latest, survival and weekly targets, the shortcut icon shows and pops once when the
    /// camera is farther than the threshold, and hides and re-arms when closer. The threshold
    /// depends on whether the camera's z is below the target's. For example, with
    /// minNegZCloseDistance 20, camera z 0 and target z 30, the distance is at least 30, so the
    /// icon pops.
    /// </summary>
    private void quickFocusCalculations() {
        if (farthestPoint != null) {
            Map map = SingleInstance<MapManager>.Instance.currentMap;
            LevelPoint survivalLevel = map.survivalStartLevelPoint;
            LevelPoint weeklyLevel = map.weeklyLevelPoint;


            if (transform.position.z < farthestPoint.transform.position.z) {
                if ((transform.position - farthestPoint.transform.position).magnitude > minNegZCloseDistance) {
                    if (latestShouldPop && map.Initialized) {
                        latestUIReference.gameObject.SetActive(true);
                        latestUIReference.GetComponent<UISpritePop>().Pop();
                        latestShouldPop = false;
                    }
                } else {
                    latestUIReference.gameObject.SetActive(false);
                    latestShouldPop = true;
                }
            } else {
                if ((transform.position - farthestPoint.transform.position).magnitude > minPosZCloseDistance) {
                    if (latestShouldPop && map.Initialized) {
                        latestUIReference.gameObject.SetActive(true);
                        latestUIReference.GetComponent<UISpritePop>().Pop();
                        latestShouldPop = false;
                    }
                } else {
                    latestUIReference.gameObject.SetActive(false);
                    latestShouldPop = true;
                }
            }

            if (transform.position.z < survivalLevel.transform.position.z) {
                // The survival icon is also hidden while the point's scene object is inactive,
                // whatever the distance.
                if ((transform.position - survivalLevel.transform.position).magnitude > minNegZCloseDistance && survivalLevel.LevelPointScene.gameObject.activeSelf) {
                    if (survivalShouldPop && map.Initialized) {
                        survivalUIReference.gameObject.SetActive(true);
                        survivalUIReference.GetComponent<UISpritePop>().Pop();
                        survivalShouldPop = false;
                    }
                } else {
                    survivalUIReference.gameObject.SetActive(false);
                    survivalShouldPop = true;
                }
            } else {
                if ((transform.position - survivalLevel.transform.position).magnitude > minPosZCloseDistance && survivalLevel.LevelPointScene.gameObject.activeSelf) {
                    if (survivalShouldPop && map.Initialized) {
                        survivalUIReference.gameObject.SetActive(true);
                        survivalUIReference.GetComponent<UISpritePop>().Pop();
                        survivalShouldPop = false;
                    }
                } else {
                    survivalUIReference.gameObject.SetActive(false);
                    survivalShouldPop = true;
                }
            }


            if (transform.position.z < weeklyLevel.transform.position.z) {
                // The weekly icon follows the same rule: it is hidden while its scene object is
                // inactive.
                if ((transform.position - weeklyLevel.transform.position).magnitude > minNegZCloseDistance && weeklyLevel.LevelPointScene.gameObject.activeSelf) {
                    if (weeklyShouldPop && map.Initialized) {
                        weeklyUIReference.gameObject.SetActive(true);
                        weeklyUIReference.GetComponent<UISpritePop>().Pop();
                        weeklyShouldPop = false;
                    }
                } else {
                    weeklyUIReference.gameObject.SetActive(false);
                    weeklyShouldPop = true;
                }
            } else {
                if ((transform.position - weeklyLevel.transform.position).magnitude > minPosZCloseDistance && weeklyLevel.LevelPointScene.gameObject.activeSelf) {
                    if (weeklyShouldPop && map.Initialized) {
                        weeklyUIReference.gameObject.SetActive(true);
                        weeklyUIReference.GetComponent<UISpritePop>().Pop();
                        weeklyShouldPop = false;
                    }
                } else {
                    weeklyUIReference.gameObject.SetActive(false);
                    weeklyShouldPop = true;
                }
            }
        }
    }
}
