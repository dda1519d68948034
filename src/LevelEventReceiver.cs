/*
 * Turns static battle and level notifications into inspector events for a single level.
 * Subscriptions are added in OnEnable and removed in OnDisable. Each handler drops notifications
 * whose level number differs from LevelID, so only the matching level's UnityEvents fire. A
 * separate list of UnityEvents can be kept with duplicate-free add, remove and lookup helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class LevelEventReceiver : MonoBehaviour, ILevelID, IEventSystemHandler
{
	/// <summary>
	/// The helpers below keep this list, and lookups compare entries by reference, so two distinct
	/// events with the same listeners count as different.
	/// </summary>
	public List<UnityEvent> eventList;
	
	public int LevelID { get; set; }
	
	public UnityEvent OnLevelStart;
	public UnityEvent OnLevelFinished;

	public UnityEvent OnEnterPhaseTwo;
	public UnityEvent OnEnterPhaseThree;
    public UnityEvent OnEnterPhaseFour;
    public UnityEvent OnEnterPhaseFive;
    public UnityEvent OnEnterPhaseSix;


    private void OnEnable()
    {
		BattleController.OnStageStart += HandleOnLevelStart;
		LevelLogic.OnEnterPhase += HandleOnEnterPhase;

		BattleController.OnStageFinished += HandleOnLevelFinished;
	}

    private void OnDisable()
    {
		BattleController.OnStageStart -= HandleOnLevelStart;
		LevelLogic.OnEnterPhase -= HandleOnEnterPhase;

		BattleController.OnStageFinished -= HandleOnLevelFinished;
	}

	private void HandleOnLevelStart(int curLevel)
	{
		if (curLevel != this.LevelID)
			return;

		OnLevelStart.Invoke();

	}

	private void HandleOnLevelFinished(int curLevel)
	{
		if (curLevel != this.LevelID)
			return;

		OnLevelFinished.Invoke();
	}

	private void HandleOnEnterPhase(LevelLogic curLevel, int phase)
	{
		if (curLevel.LevelID != this.LevelID)
			return;

		// Only phases 2 to 6 have events; any other phase number, including 1, invokes nothing.
		if (phase == 2)
			OnEnterPhaseTwo.Invoke();

		if (phase == 3)
			OnEnterPhaseThree.Invoke();

		if (phase == 4)
			OnEnterPhaseFour.Invoke();

		if (phase == 5)
			OnEnterPhaseFive.Invoke();

		if (phase == 6)
			OnEnterPhaseSix.Invoke();

	}

	public bool ContainsEvent(UnityEvent e)
	{
		return FindEvent(e) >= 0;
	}

	/// <summary>
	/// Returns -1 when the event is absent, which ContainsEvent, AddEvent and RemoveEvent test
	/// against.
	/// </summary>
	public int FindEvent(UnityEvent _e)
	{
		int index = eventList.FindIndex(e => e == _e);

		return index;
	}

	public void AddEvent(UnityEvent e)
	{
		if (FindEvent(e) < 0)
			eventList.Add(e);
	}

	public void RemoveEvent(UnityEvent e)
	{
		var i = FindEvent(e);
		if (i >= 0)
			eventList.RemoveAt(i);
	}

	public void ClearEvents()
	{
		eventList.Clear();
	}

	/// <summary>
	/// Adds an event to the list if it doesn't already exist.
	/// </summary>
	/// <param name="_list"></param>
	/// <param name="_e"></param>
	/// <returns>True if the item was added.</returns>
	public static bool AddEventToList(List<UnityEvent> _list, UnityEvent _e)
	{
		var i = _list.FindIndex(e => e == _e);
		if (i < 0)
		{
			_list.Add(_e);
			return true;
		}

		return false;
	}
}
