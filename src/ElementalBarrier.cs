/*
 * Builds a barrier wall from prefab pieces and gives it an element that sets which layer its
 * collider is on for the current hero. The element is either fixed at stage start (from the
 * inspector, the first hero or the last hero) or changed on a repeating timer, by pattern or at
 * random. Each change runs setElement, which lets each ElementalBarrierGroup show its effect and
 * crystal material only for a matching element. It then runs setCollider, which also reruns on
 * every hero switch. In the editor, gizmo drawing lays out the staffs and mesh from barrierWidth
 * and barrierHeight.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElementalBarrier : MonoBehaviour
{
    [System.Serializable]
    public class ElementalBarrierGroup
    {
        public ElementType myElement;
        public Material crystalMaterial;
        public GameObject meshObjFX;

        /// <summary>
        /// Only the group whose element matches turns its effect on and paints both crystal
        /// sources, plus each wall piece's "mod_eb_wall_crystal" child; every other group turns its
        /// effect off.
        /// </summary>
        public void SetElement(ElementType element, ElementalBarrier eb)
        {
            if (element == myElement)
            {
                meshObjFX.SetActive(true);

                eb.crystalSource1.GetComponent<MeshRenderer>().material = crystalMaterial;
                eb.crystalSource2.GetComponent<MeshRenderer>().material = crystalMaterial;

                foreach (Transform child in eb.wallHolder.transform)
                {
                    Transform crystal = child.Find("mod_eb_wall_crystal");
                    if (crystal != null)
                        crystal.GetComponent<MeshRenderer>().material = crystalMaterial;
                }
            }
            else
            {
                meshObjFX.SetActive(false);
            }
        }
    }

    public ElementType myElementType;
    public GameObject crystalSource1;
    public GameObject crystalSource2;
    public List<ElementalBarrierGroup> validElements;

    public Collider colliderReference;
    public LayerMask layerWhenElementMatched;
    public LayerMask layerWhenElementNotMatched;

    public bool setElementToLastHero;
    public bool setElementToFirstHero;

    // Swapping Pattern
    [Header("Swapping Pattern")]
    public bool doesChangeOverTime;

    public float timeBetweenChanges;

    // Traversal Settings
    public bool followsPattern;

    public ElementType[] patternList;

    private int patternIndex;
    private bool isChanging;
    /// <summary>
    /// Static, so all barriers share one list of every ElementType value, filled once by the first
    /// OnEnable.
    /// </summary>
    private static List<ElementType> elementList = new List<ElementType>();

    // Dynamic Generation Settings
    [Header("Dynamic Generation")]
    public GameObject wallHolder;

    public GameObject[] wallPrefabsWithCore;
    public GameObject[] wallPrefabsWithoutCore;
    public GameObject staff1;
    public GameObject staff2;
    public GameObject mesh;

    // Editing
    [Header("Gizmos")]
    [Range(0, 40)]
    public float barrierWidth = 10;

    [Range(0, 10)]
    public float barrierHeight = 2;

    private float multiplier = 0.25f;

    [Range(0, 1)]
    public float scaleMultiplier = 0.5f;

    [Range(0, 1)]
    public float vPositionMultiplier = 0.2f;

    private void Awake()
    {
        generateWall();
    }

    private void OnEnable()
    {
        // Static events are hooked here and unhooked in OnDisable, so a disabled barrier gets no
        // callbacks.
        BattleController.OnStageStart += onStageStart;
        HeroSequence.OnSwitchedHero += onHeroChange;
        if (elementList == null || elementList.Count == 0)
        {
            foreach (ElementType element in System.Enum.GetValues(typeof(ElementType)))
            {
                elementList.Add(element);
            }
        }
        // isChanging is set only by a timed stage start, so re-enabling resumes the timer after
        // one full interval.
        if (isChanging)
        {
            InvokeRepeating("changeElement", timeBetweenChanges, timeBetweenChanges);
        }
    }

    private void OnDisable()
    {
        BattleController.OnStageStart -= onStageStart;
        HeroSequence.OnSwitchedHero -= onHeroChange;
        CancelInvoke("changeElement");
    }

    public void setElement()
    {
        foreach (ElementalBarrierGroup elementGroup in validElements)
        {
            elementGroup.SetElement(myElementType, this);
        }
    }

    private void onStageStart(int stageID)
    {
        if (!doesChangeOverTime)
        {
            // The last-hero and first-hero choices apply only when exactly one flag is set; with
            // both or neither set, the inspector element stays.
            if (setElementToLastHero && !setElementToFirstHero)
            {
                myElementType = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count - 1].Element;
            }

            if (setElementToFirstHero && !setElementToLastHero)
            {
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count > 0)
                {
                    myElementType = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[0].Element;
                }
            }

            setElement();
        }
        else
        {
            // Cancelling first avoids running two timers when a new stage starts while the old one
            // is still going.
            CancelInvoke("changeElement");
            isChanging = true;
            InvokeRepeating("changeElement", 0, timeBetweenChanges);
        }

        setCollider(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
    }

    private void changeElement()
    {
        if (followsPattern)
        {
            if (patternIndex < patternList.Length)
            {
                myElementType = patternList[patternIndex];
                patternIndex++;
            }
            else
            {
                // After the last entry the index wraps to the start; the else branch sets entry 0
                // and advances past it.
                patternIndex = 0;
                myElementType = patternList[patternIndex];
                patternIndex++;
            }
        }
        else
        {
            int randomIndex = Random.Range(0, elementList.Count);
            // Rerolls until a different element other than None or Unknown is drawn, so this needs
            // at least two such element types or it never ends.
            while (myElementType == elementList[randomIndex] || elementList[randomIndex] <= ElementType.None)
            {
                randomIndex = Random.Range(0, elementList.Count);
            }
            myElementType = elementList[randomIndex];
        }

        setElement();
        setCollider(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
    }

    private void onHeroChange(Hero theHero)
    {
        setCollider(theHero);
    }

    public void setCollider(Hero currentHero)
    {
        // The matched layer also applies when the barrier's element is None.
        if (currentHero.Element == myElementType || myElementType == ElementType.None)
        {
            colliderReference.gameObject.layer = layerFromLayerMask(layerWhenElementMatched);
        }
        else
        {
            colliderReference.gameObject.layer = layerFromLayerMask(layerWhenElementNotMatched);
        }
    }

    private int layerFromLayerMask(LayerMask theMask)
    {
        // Returns the index of the highest set bit: a mask value of 256 shifts 9 times, which
        // gives layer 8; an empty mask gives -1.
        int layerNumber = 0;
        int layer = theMask.value;
        while (layer > 0)
        {
            layer = layer >> 1;
            layerNumber++;
        }
        return layerNumber - 1;
    }

    // Gizmos
    private void OnDrawGizmos()
    {
        // Only in edit mode, so the layout and name follow inspector changes without touching
        // play-mode objects.
        if (!Application.isPlaying)
        {
            setElement();
            staff1.transform.localPosition = new Vector3(-barrierWidth / 2, 0, 0);
            staff2.transform.localPosition = new Vector3(barrierWidth / 2, 0, 0);
            mesh.transform.localPosition = new Vector3(0, barrierHeight / 2, 0);
            mesh.transform.localScale = new Vector3(barrierWidth, barrierHeight, 1);
            if (!setElementToFirstHero && !setElementToLastHero)
            {
                gameObject.name = "elementalBarrier(" + myElementType + ")";
            }
            if (setElementToLastHero && !setElementToFirstHero)
            {
                gameObject.name = "elementalBarrier(Last Hero's Element)";
            }
            if (setElementToFirstHero && !setElementToLastHero)
            {
                gameObject.name = "elementalBarrier(First Hero's Element)";
            }
        }
    }

    public void generateWall()
    {
        // Runs on Awake, so every instance rebuilds its pieces at load.
        List<Vector3> positions = getWallPositions();
        destroyWall();
        foreach (Vector3 pos in positions)
        {
            createWallSection(pos);
        }
    }

    public void destroyWall()
    {
        List<Vector3> positions = getWallPositions();
        // DestroyImmediate lowers childCount at once, which lets the loop end; a deferred Destroy
        // would leave the count unchanged.
        while (wallHolder.transform.childCount > 0)
        {
            DestroyImmediate(wallHolder.transform.GetChild(0).gameObject);
        }
    }

    public void createWallSection(Vector3 localPosition)
    {
        GameObject[] prefabList;
        Vector3 closestStaff = closestCorner(localPosition);
        float offset;
        offset = (localPosition - closestStaff).magnitude;
        // Pieces within a quarter of the width from the nearer staff use core prefabs, and the
        // rest use coreless ones.
        if (offset <= barrierWidth / 4)
        {
            prefabList = wallPrefabsWithCore;
        }
        else
        {
            prefabList = wallPrefabsWithoutCore;
        }

        int prefabIndex = Random.Range(0, prefabList.Length);
        GameObject wallPiece = GameObject.Instantiate(prefabList[prefabIndex]) as GameObject;
        wallPiece.transform.SetParent(wallHolder.transform, true);
        // With width 10, a piece at x 4.5 is 0.5 from the staff at 5, so it sinks 0.2 × 0.5 / 5 =
        // 0.02 and scales by 1 + 0.5 × 4.5 / 5 = 1.45; near the middle it sinks more and shrinks
        // toward 1.
        wallPiece.transform.localPosition = localPosition + vPositionMultiplier * Vector3.down * (offset / (barrierWidth / 2));
        wallPiece.transform.localScale = Vector3.one * (1 + (scaleMultiplier * (barrierWidth / 2 - offset) / (barrierWidth / 2)));
        // The int Random.Range returns 0 or 1, so each piece faces one of two opposite ways.
        wallPiece.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180 * Random.Range(0, 2), 0));
    }

    private Vector3 closestCorner(Vector3 pos)
    {
        Vector3 dist = pos - staff1.transform.localPosition;
        // On a tie, staff2 is returned.
        if (dist.magnitude < (pos - staff2.transform.localPosition).magnitude)
        {
            return staff1.transform.localPosition;
        }
        else
        {
            return staff2.transform.localPosition;
        }
    }

    public List<Vector3> getWallPositions()
    {
        int actualWidth;
        int iterator = 0;
        List<Vector3> newPoints = new List<Vector3>();

        // One piece per unit of width, rounded up; an even count uses half-unit offsets so the row
        // stays centred on 0.
        actualWidth = Mathf.CeilToInt(barrierWidth);

        if (actualWidth % 2 == 0)
        {
            for (iterator = 0; iterator < actualWidth; iterator++)
            {
                newPoints.Add(new Vector3(evenFormula(iterator + 1), 0, 0));
            }
        }
        else
        {
            for (iterator = 0; iterator < actualWidth; iterator++)
            {
                newPoints.Add(new Vector3(oddFormula(iterator + 1), 0, 0));
            }
        }

        return newPoints;
    }

    /// <summary>
    /// Gives -0.5, 0.5, -1.5, 1.5, and so on, so a width of 4 places pieces at -1.5, -0.5, 0.5 and
    /// 1.5.
    /// </summary>
    public float evenFormula(int n)
    {
        return -0.5f + oddFormula(n);
    }

    /// <summary>
    /// Gives 0, 1, -1, 2, -2, and so on, for n = 1, 2, 3, 4, 5, stepping outward from the centre on
    /// alternate sides.
    /// </summary>
    public float oddFormula(int n)
    {
        return 0.25f * (2 * Mathf.Pow(-1, n) * n - Mathf.Pow(-1, n) + 1);
    }
}
