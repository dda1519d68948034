/*
 * A map gate that blocks a section. On each enable it waits for the game and map to initialise. It
 * then removes itself if it is already unlocked or its level is still locked; otherwise it locks
 * its level point's section. A click opens the unlock panel, whose callback records the door,
 * plays the particle, unlocks the section and hides the gate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SectionDoor : MonoBehaviour
{
    public const int MAX_SECTION_ID = 5;
    /// <summary>
    /// The save keeps only the highest unlocked door id, and every door with doorID at or below it
    /// removes itself.
    /// </summary>
    public int doorID;
    // If the levelPoint with id of unlockedLevelID is below 3 star, lock the section
    public int lockedLevelId;
    public ParticleSystem dimishParticle;

    // Lock condition
    public int previousLevelID;
    public int normaltarsCountThreshold = 1;
    public int eliteStarCountThreshold = 1;

    /// <summary>
    /// Index of the lockedLevelId point in the current map, set by Init. Values below 0 skip both
    /// locking and unlocking.
    /// </summary>
    private int lvlIndex;


    /// <summary>
    /// Adds this door to the section-unlock panel's SectionDoors list.
    /// </summary>
    private void Awake()
    {
        int globalID = SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.GetInstanceID();
        SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SectionDoors.Add(this);
    }

    private void OnEnable()
    {
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        // Waits until the controller, the map manager and an initialised current map all exist
        // before reading save data.
        yield return new WaitUntil(() => GlobalGameController.initialized && SingleInstance<MapManager>.Instance != null && SingleInstance<MapManager>.Instance.currentMap != null && SingleInstance<MapManager>.Instance.currentMap.Initialized);
        //Destroy the gate if unlocked already
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.unlockedDoorID >= doorID)
        {
            Destroy(gameObject);
            yield break;
        }

        LevelPointProgressData lvlProgressData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.Find(lvl => lvl.id == lockedLevelId);
        // A progress entry marked locked also removes the door. A missing entry falls through to
        // the section lock.
        if (lvlProgressData != null && lvlProgressData.st == LevelStatus.locked)
        {
            Destroy(gameObject);
            yield break;
        }

        lvlIndex = CustomMethods.FindIndexInArray(SingleInstance<MapManager>.Instance.currentMap.levelPoints, (LevelPoint lvl) => lvl.id == lockedLevelId);
        if (lvlIndex >= 0)
        {
            // Lower than 3 star lock the section
            SingleInstance<MapManager>.Instance.currentMap.levelPoints[lvlIndex].LockSection();
        }
    }
    /// <summary>
    /// Ignores touches over UI, then goes on only if the previous level is finished. The panel gets
    /// the unlock callback only when both star counts meet their thresholds.
    /// </summary>
    void OnMouseUpAsButton()
    {
        if (InputController.IsTouchOverUI()) { return; }

        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.Find(x => x.id == previousLevelID).st != LevelStatus.hasFinished)
        {
            return;
        }
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.NormalStarsCount >= normaltarsCountThreshold && Singleton<GlobalGameController>.Instance.CurrentPlayer.EliteStarsCount >= eliteStarCountThreshold)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetContent(doorID, normaltarsCountThreshold, eliteStarCountThreshold, true, OnSectionUnlockButtonClicked);
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetActive(true);
        }
        else
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetContent(doorID, normaltarsCountThreshold, eliteStarCountThreshold, false, null);
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetActive(true);
        }
    }

    /// <summary>
    /// Same panel logic as a click, without the UI and previous-level checks.
    /// </summary>
    public void OnMouseDownVirtual()
    {

        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.NormalStarsCount >= normaltarsCountThreshold && Singleton<GlobalGameController>.Instance.CurrentPlayer.EliteStarsCount >= eliteStarCountThreshold)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetContent(doorID, normaltarsCountThreshold, eliteStarCountThreshold, true, OnSectionUnlockButtonClicked);
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetActive(true);
        }
        else
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetContent(doorID, normaltarsCountThreshold, eliteStarCountThreshold, false, null);
            SingleInstance<UI_CanvasOverlay>.Instance.SectionUnlockLogic.SetActive(true);
        }
    }

    /// <summary>
    /// The sectionId argument is not used; the door records its own doorID.
    /// </summary>
    private void OnSectionUnlockButtonClicked(int sectionId) // at UI_Canvas_Overlay_SectionUnlock
    {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.unlockedDoorID = doorID;

        // Play animation
        dimishParticle.transform.SetParent(transform.parent);
        // The particle was moved under the door's parent just above, so it keeps playing after the
        // door is deactivated.
        dimishParticle.Play();

        // Levelpoint will be unlocked after animation is played
        if (lvlIndex >= 0)
        {
            // After the section unlocks, the door is deactivated rather than destroyed. The saved
            // unlockedDoorID makes Init destroy it on a later enable.
            SingleInstance<MapManager>.Instance.currentMap.levelPoints[lvlIndex].UnlockSection();
        }

        // Prvioulsy there will be lag on deestry
        gameObject.SetActive(false);
    }
}
