/*
 * Base class for in-battle tutorials. It tracks whether a tutorial is running, whether another one
 * started, and whether a cinematic is playing. The running state lives in one BattleController
 * flag shared by all tutorials, while isRunningTutorial marks which instance set it. EnterTutorial
 * sets the flag and broadcasts OnTutorialStarted. CompleteTutorial clears the flag, disables the
 * component (which unsubscribes it) and broadcasts OnTutorialCompleted. The stage-finish handler
 * completes the running tutorial of that level. Subclasses override Init, CheckPlayerProgress and
 * TutorialCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.EventSystems;

public class TutorialComponent : MonoBehaviour, ILevelID, IEventSystemHandler {

    /// <summary>
    /// Static events shared by every tutorial. Each enabled instance subscribes, so every tutorial
    /// hears the others start and complete.
    /// </summary>
    public static System.Action<TutorialComponent> OnTutorialCompleted;
    public static System.Action<TutorialComponent> OnTutorialStarted;

    /// <summary>
    /// Backed by BattleController, so every tutorial reads and writes the same flag; the tutorial
    /// that writes it is marked as the running one.
    /// </summary>
    protected bool inTutorial
    {
        get
        {
            return SingleInstance<BattleController>.Instance.inTutorial;
        }
        set
        {
            SingleInstance<BattleController>.Instance.inTutorial = value;
            isRunningTutorial = value;
        }
    }

    /// <summary>
    /// Compared against level and stage IDs to decide whether the phase and stage-finish events
    /// apply to this tutorial.
    /// </summary>
    public int LevelID { get; set; }

    protected bool initialized = false;
    protected UIDialogBubble dialog;
    protected float enterTutorialTime = 0;

    protected bool inAnotherTutorial = false;
    protected bool inCinematic = false;
    protected bool isRunningTutorial = false;

    /// <summary>
    /// Minimum time in seconds, used by IsTutorialShownEnoughTime.
    /// </summary>
    protected float minTutorialDuration = 1;

    protected virtual void OnEnable()
    {
        BattleController.OnStageFinished += Handle_GameController_OnLevelFinished;
        BattleController.OnEnterCinematic += Handle_GameController_OnEnterCinematic;
        BattleController.OnExitCinematic += Handle_GameController_OnExitCinematic;
        OnTutorialStarted += Handle_OnTutorialStarted;
        OnTutorialCompleted += Handle_OnTutorialCompleted;
    }

    protected virtual void OnDisable()
    {
        BattleController.OnStageFinished -= Handle_GameController_OnLevelFinished;
        BattleController.OnEnterCinematic -= Handle_GameController_OnEnterCinematic;
        BattleController.OnExitCinematic -= Handle_GameController_OnExitCinematic;
        OnTutorialStarted -= Handle_OnTutorialStarted;
        OnTutorialCompleted -= Handle_OnTutorialCompleted;
        // Any dialog bubble held in this field is finished when the component is disabled,
        // including after completion.
        if (dialog != null )
        {
            dialog.FinishDialog();
        }
    }

    public virtual void Handle_OnTutorialStarted(TutorialComponent tutorial)
    {
        if (tutorial != this)
        {
            // Set from another instance's start event. It blocks EnterTutorial and
            // CanEnterTutorial until some other tutorial completes.
            inAnotherTutorial = true;
        }
    }

    private void Handle_OnTutorialCompleted(TutorialComponent tutorial)
    {
        if (tutorial != this)
        {
            inAnotherTutorial = false;
        }
    }

    protected virtual void Handle_GameController_OnLevelFinished(int curLevel)
    {
        // Both flags are needed: the shared flag may have been set by another tutorial, and
        // isRunningTutorial is true only for the instance that set it.
        if (curLevel == LevelID && inTutorial && isRunningTutorial)
        {
            CompleteTutorial();
        }
    }

    public virtual void Init()
    {
        initialized = true;
    }

    private void Handle_GameController_OnEnterCinematic(int curLevel)
    {
        inCinematic = true;
    }


    private void Handle_GameController_OnExitCinematic(int curLevel)
    {
        inCinematic = false;
    }
    /// <summary>
    /// A virtual function that tells whether player has finished this progress.
    /// So that this tutorial could be destroyed.
    /// </summary>
    /// <param name="player"> Check whetheet player has finished this progress </param>
    public virtual bool CheckPlayerProgress(Player player)
    {
        return false;
    }

    /// <summary>
    /// Check whethe there some blocking condition
    /// </summary>
    /// <returns>if false: there is blocking; if true: there is not blocking</returns>
    protected virtual bool CanEnterTutorial()
    {
        if (inAnotherTutorial || inTutorial || inCinematic)
        {
            return false;
        }
        return true;
    }

    public virtual void EnterTutorial()
    {
        // Does nothing while another tutorial is active. If this instance is already in a
        // tutorial, the start event is not raised again.
        if (inAnotherTutorial)
        {
            return;
        }
        if (!inTutorial)
        {
            inTutorial = true;
            if (OnTutorialStarted != null)
            {
                OnTutorialStarted(this);
            }
            // realtimeSinceStartup ignores timeScale, so slow motion does not stretch the measured
            // duration.
            enterTutorialTime = Time.realtimeSinceStartup;
        }
    }

    protected virtual IEnumerator TutorialCoroutine()
    {
        yield return null;
    }

    public virtual void CompleteTutorial()
    {        
        if (inTutorial)
        {
            inTutorial = false;            
            // Disabling the component runs OnDisable, which unsubscribes from every event, so a
            // completed tutorial gets no further phase or stage events.
            enabled = false;
            if (OnTutorialCompleted != null)
            {
                OnTutorialCompleted(this);
            }
        }
    }

    protected bool IsTutorialShownEnoughTime
    {
        get
        {
            // Entering at 10.0 and checking at 11.2 gives 1.2, which is greater than 1, so this
            // returns true. At exactly 1 second it is still false.
            return Time.realtimeSinceStartup - enterTutorialTime > minTutorialDuration;
        }
    }
}
