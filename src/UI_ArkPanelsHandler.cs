/*
 * Moves the horizontal strip of ark panels. In Update it turns a mouse or touch drag above the
 * bottom panel into a horizontal swipe. On release it snaps to the nearest slot, selects the
 * matching tab button and eases the strip there. Slot n sits at x = n * panelWidth, clamped to
 * minPanelValue..maxPanelValue. It also moves each content block between its main panel and a
 * cache transform: non-current content is parked after the ark transition, and the current one is
 * brought back when a sub-panel loads. Movement is blocked by forceDisableMove or by any active
 * object or component in the prevent lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class UI_ArkPanelsHandler : MonoBehaviour
{
    public float panelWidth;

    Vector3 curStartPos;
    public Vector3 destinationPosition;
    public float dragMultiplier;

    /// <summary>
    /// dragDifference is the pixel threshold past which a drag is fixed to one axis.
    /// </summary>
    public float dragDifference, dragPanelSwap;

    Vector3 startPosition, startLocalPosition;
    bool isDragging;

    bool isDraggingVertical;
    bool isDraggingHorizontal;
    Vector3 dragDiff;

    public int minPanelValue;
    public int maxPanelValue;

    float lerpSpeed = 0.5f;

    public UI_ArkSubPanel[] subPanelList;
    public List<GameObject> preventMovementList;
    public List<MonoBehaviour> preventMovementComponentList;

    public Color bgColor;
    [HideInInspector]
    public bool isMoving;

    [Header("Caching")]
    public Transform CachePanel;


    public bool forceDisableMove
    {
        get;
        set;
    }

    /// <summary>
    /// Pairs a panel type with its content and the two parents it moves between; inversePanel is
    /// shown only while the content is cached.
    /// </summary>
    [System.Serializable]
    public class ContentPanelType
    {
        public UI_ArkSubPanel.typeOfPanel panelType;
        public Transform mainPanel, content;
        public GameObject inversePanel;

        public void cachePanel(Transform cacheLocation)
        {
            // Passing true keeps the world position, which is why loadPanel resets the local and
            // anchored position after moving the content back.
            content.SetParent(cacheLocation,true);
            if(inversePanel != null)
            {
                inversePanel.SetActive(true);
            }
        }

        public void loadPanel()
        {
            content.SetParent(mainPanel,true);
            if (inversePanel != null)
            {
                inversePanel.SetActive(false);
            }
            content.transform.localPosition = Vector3.zero;
            content.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
    }
    public List<ContentPanelType> cptList;
    List<Coroutine> cacheCoroutineList;


    public void initPanels()
    {
        foreach (UI_ArkSubPanel p in subPanelList)
        {
            p.initPanel(p.panelType);
        }
    }

    
    /// <summary>
    /// Stops delayed caches still pending from an earlier call, then schedules one per content
    /// entry, but only while the cache holds fewer than five children.
    /// </summary>
    public void cachePanels()
    {
        if(cacheCoroutineList == null)
        {
            cacheCoroutineList = new List<Coroutine>();
        }
        foreach(Coroutine c in cacheCoroutineList)
        {
            StopCoroutine(c);
        }
        cacheCoroutineList.Clear();

        if (CachePanel.childCount < 5)
        {
            for (int x = 0; x < cptList.Count; x++)
            {
                cacheCoroutineList.Add(StartCoroutine(delayCache(cptList[x])));
            }
        }
    }

    private UI_ArkSubPanel.typeOfPanel currentPanel;

    float changeTime;
    /// <summary>
    /// Waits the ark transition time in unscaled time, then parks the content unless it belongs to
    /// the panel loaded in the meantime while the ark is open. With the ark closed, every entry is
    /// parked.
    /// </summary>
    public IEnumerator delayCache(ContentPanelType cpt)
    {
        float timer = SingleInstance<MapCanvas>.Instance.UIArkPanel.arkTransitionTime;
        while(timer >0)
        {
            timer -= Time.unscaledDeltaTime;
            yield return null;
        }
        if (cpt.panelType != currentPanel || SingleInstance<MapCanvas>.Instance.UIArkPanel.currentState == UI_ArkPanel.panelState.closed)
        {
            cpt.cachePanel(CachePanel);
        }
    }

    /// <summary>
    /// Records the current type so that pending delayCache calls skip it, and reparents every entry
    /// of that type back under its main panel.
    /// </summary>
    public void loadPanel(UI_ArkSubPanel.typeOfPanel top)
    {
        currentPanel = top;
        foreach(ContentPanelType cpt in cptList)
        {
            if(cpt.panelType == top)
            {
                cpt.loadPanel();
            }
        }
    }

    /// <summary>
    /// Returns the first sub-panel of the given type, or null when none matches.
    /// </summary>
    public UI_ArkSubPanel getPanel(UI_ArkSubPanel.typeOfPanel type)
    {
        for (int i = 0; i < subPanelList.Length; i++)
        {
            if (subPanelList[i].panelType == type)
            {
                return subPanelList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Null entries of the GameObject list are skipped. activeSelf checks only the object's own
    /// flag, while the component list uses isActiveAndEnabled.
    /// </summary>
    bool canMove()
    {
        if (forceDisableMove)
        {
            return false;
        }
        for (int i = 0; i < preventMovementList.Count; i++)
        {
            GameObject g = preventMovementList[i];
            if(g != null)
            {
                if (g.activeSelf) {
                    return false;
                } 
            }
        }
        
        foreach(MonoBehaviour gb in preventMovementComponentList)
        {
            if (gb.isActiveAndEnabled)
            {
                return false;
            }
        }
        return true;
    }

    bool _canMove = true;
    /// <summary>
    /// Input is read only while the ark is open; with it closed, a drag already in progress still
    /// runs through the logic below.
    /// </summary>
    void Update()
    {
        _canMove = canMove();
        if (SingleInstance<MapCanvas>.Instance.UIArkPanel.currentState == UI_ArkPanel.panelState.open)
        {
            if (Application.isEditor)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    startPosition = Input.mousePosition;
                    startLocalPosition = transform.localPosition;
                    if (_canMove)
                    {
                        // A press starts a drag only above the bottom panel: the viewport y (0 at
                        // the bottom, 1 at the top) times this rect's height is compared with the
                        // bottom panel's height. Example: viewport y 0.1 on a 1920-high rect gives
                        // 192, which starts a drag only if the bottom panel is shorter than that.
                        if (SingleInstance<MapCanvas>.Instance.UIArkPanel.cam.GetComponent<Camera>().ScreenToViewportPoint(startPosition).y * GetComponent<RectTransform>().rect.height > SingleInstance<MapCanvas>.Instance.BottomPanel.GetComponent<RectTransform>().rect.height) { 
                        isDragging = true;
                        }
                    }
                }

                if (isDragging)
                {

                    // The release frame still counts, so the final offset is taken on that frame
                    // and the drag ends on the next one.
                    if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
                    {
                        dragDiff = Input.mousePosition - startPosition;
                    }
                    else
                    {
                        isDragging = false;
                    }
                }
            }
            else
            {
                // Only the first touch is tracked, and lifting all touches ends the drag.
                if (Input.touchCount >= 1)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Began)
                    {
                        startPosition = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
                        startLocalPosition = transform.localPosition;

                        if (_canMove)
                        {
                            if (SingleInstance<MapCanvas>.Instance.UIArkPanel.cam.GetComponent<Camera>().ScreenToViewportPoint(startPosition).y * GetComponent<RectTransform>().rect.height > SingleInstance<MapCanvas>.Instance.BottomPanel.GetComponent<RectTransform>().rect.height) {
                                isDragging = true;
                            }
                        }
                    }

                    if (isDragging)
                    {
                        Vector3 diff = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
                        dragDiff = diff - startPosition;
                    }
                }
                else
                {
                    isDragging = false;
                }
            }
        }

        if (isDragging)
        {
            // While movement is blocked, the strip stays put and the axis flags are kept.
            if (!_canMove)
            {
                return;
            }
            // The first axis whose offset passes dragDifference wins and locks out the other.
            // Horizontal turns off vertical scrolling and drops the y offset; vertical zeroes the
            // offset so the strip stays where the drag began.
            if (Mathf.Abs(dragDiff.x) > dragDifference && !isDraggingVertical)
            {
                isDraggingHorizontal = true;
                SingleInstance<MapCanvas>.Instance.UIArkPanel.setVerticalScrolling(false);
            }
            if (isDraggingHorizontal)
            {
                dragDiff = new Vector3(dragDiff.x, 0, 0);
            }
            if (Mathf.Abs(dragDiff.y) > dragDifference && !isDraggingHorizontal)
            {
                isDraggingVertical = true;
            }
            if (isDraggingVertical)
            {
                dragDiff = Vector3.zero;
            }

            if (isDraggingHorizontal)
            {
                transform.localPosition = startLocalPosition + (dragDiff * dragMultiplier);


                // Position is clamped to the first and last slot; the clamp rebuilds the vector
                // from x alone, which drops y and z.
                if (transform.localPosition.x < minPanelValue * panelWidth)
                {
                    transform.localPosition = (Vector3.right * minPanelValue * panelWidth);
                }
                if (transform.localPosition.x > maxPanelValue * panelWidth)
                {
                    transform.localPosition = (Vector3.right * maxPanelValue * panelWidth);
                }
            }
        }
        else
        {
            // Runs in the frame the horizontal drag ends. Example: panelWidth 1000 and x = -1400
            // give round(-1.4) = -1, which is clamped to the slot range, and the strip eases to x
            // = -1000.
            if (isDraggingHorizontal)
            {
                float newPosition = Mathf.Round(transform.localPosition.x / panelWidth);



                if (newPosition < minPanelValue)
                {
                    newPosition = minPanelValue;
                }
                if (newPosition > maxPanelValue)
                {
                    newPosition = maxPanelValue;
                }

                // Each button on that slot is chosen; chooseButton does not move the strip, so
                // startMovement follows.
                foreach (UI_ArkPanelButton apb in SingleInstance<MapCanvas>.Instance.UIArkPanel.buttons)
                {

                    if (apb.panelPosition == (int)newPosition)
                    {
                        apb.chooseButton();
                    }
                }

                startMovement(new Vector3(newPosition * panelWidth, 0, 0), false);
                isDragging = false;

                SingleInstance<MapCanvas>.Instance.UIArkPanel.setVerticalScrolling(true);
            }

            isDraggingHorizontal = isDraggingVertical = false;
        }
    }

    /// <summary>
    /// With _isDragging true, every coroutine of this handler stops, including pending delayCache
    /// ones. Otherwise a running movement is retargeted, with its timer and start point reset so
    /// the ease restarts from the current position; if none is running, a new movement starts.
    /// </summary>
    public void startMovement(Vector3 newPosition, bool _isDragging)
    {
        if (_isDragging)
        {
            StopAllCoroutines();
            isMoving = false;
        }
        else
        {
            if (isMoving)
            {
                changeTime = 0;
                curStartPos = transform.localPosition;

                destinationPosition = newPosition;
            }
            else
            {
                changeTime = 0;
                curStartPos = transform.localPosition;

                destinationPosition = newPosition;
                StartCoroutine(movement());
            }
        }
    }

    /// <summary>
    /// Eases over lerpSpeed (0.5 s) of unscaled time with an exponential in-out curve. It reads
    /// destinationPosition each frame so startMovement can retarget it, and it ends exactly on the
    /// destination.
    /// </summary>
    private IEnumerator movement()
    {
        isMoving = true;
        changeTime = 0;
        curStartPos = transform.localPosition;

        while(changeTime < lerpSpeed)
        {
            yield return null;
            changeTime += Time.unscaledDeltaTime;
            
            transform.localPosition = Vector3.Lerp(curStartPos, destinationPosition, ITransformAnimation.GetProgress(changeTime, lerpSpeed, EaseType.easeInOutExpo));
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0.0f); //lock z position

        }
        isMoving = false;
        transform.localPosition = destinationPosition;
    }
}
