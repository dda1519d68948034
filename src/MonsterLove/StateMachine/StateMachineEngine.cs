/*
 * Binds each state's methods to the state's StateMapping by reflection, then forwards Update,
 * LateUpdate and FixedUpdate to the current state. Every change runs as a coroutine that sets
 * isInTransition; the per-frame forwarding pauses during it, and requests made meanwhile collapse
 * into one queued state. Initialize must run before ChangeState.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonsterLove.StateMachine
{
	/// <summary>
	/// Runs the states of a StateMachineBehaviour. Initialize maps every value of the state enum to
	/// the behaviour's methods named after it: State_Enter and State_Exit (void or coroutines),
	/// State_Update, State_LateUpdate and State_FixedUpdate. ChangeState runs the old state's exit
	/// and then the new state's enter; IsInTransition is true meanwhile, and a change asked for
	/// during a transition is made once it ends. OnChangedState is called after each change.
	/// </summary>
	public class StateMachineEngine : MonoBehaviour
	{
		public Action OnChangedState;

		/// <summary>
		/// Keyed by the boxed enum values from Initialize, so a value of a different enum type is
		/// not found and ChangeState throws.
		/// </summary>
		private Dictionary<Enum, StateMapping> stateLookup;
		private StateMapping currentState;
		private Enum previousState;
		private bool isInTransition;
		/// <summary>
		/// Holds only the latest request made during a transition: asking for A and then B leaves
		/// only B to run.
		/// </summary>
		private Enum queuedState;

		public static void DoNothing()
		{
		}

		public static IEnumerator DoNothingCoroutine()
		{
			yield break;
		}

		public bool IsInTransition
		{
			get { return isInTransition; }
		}

		public Enum PreviousState
		{
			get { return previousState; }
			set { previousState = value; }
		}

		public Enum GetState()
		{
			return currentState != null ? currentState.state : null;
		}

		public void Initialize<T>(StateMachineBehaviour entity)
		{
			stateLookup = new Dictionary<Enum, StateMapping>();
			currentState = null;
			queuedState = null;
			Type entityType = entity.GetType();
			// Every enum value gets a mapping even when none of its methods exist; for a value
			// Idle the names looked up are Idle_Enter, Idle_Exit, Idle_Update, Idle_LateUpdate and
			// Idle_FixedUpdate.
			foreach (Enum value in Enum.GetValues(typeof(T)))
			{
				StateMapping mapping = new StateMapping(value);
				string name = value.ToString();
				Func<IEnumerator> enter = Routine(entity, entityType, name + "_Enter");
				if (enter != null) mapping.Enter = enter;
				Func<IEnumerator> exit = Routine(entity, entityType, name + "_Exit");
				if (exit != null) mapping.Exit = exit;
				Action update = Method(entity, entityType, name + "_Update");
				if (update != null) mapping.Update = update;
				Action lateUpdate = Method(entity, entityType, name + "_LateUpdate");
				if (lateUpdate != null) mapping.LateUpdate = lateUpdate;
				Action fixedUpdate = Method(entity, entityType, name + "_FixedUpdate");
				if (fixedUpdate != null) mapping.FixedUpdate = fixedUpdate;
				stateLookup[value] = mapping;
			}
		}

		static MethodInfo Find(Type type, string name)
		{
			// Matches only instance methods with no parameters, public or not; an overload that
			// takes parameters is ignored.
			return type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
		}

		static Action Method(object entity, Type type, string name)
		{
			MethodInfo method = Find(type, name);
			// Non-void methods are skipped, so a State_Update that returns a value is never
			// called.
			if (method == null || method.ReturnType != typeof(void))
			{
				return null;
			}
			return () => method.Invoke(entity, null);
		}

		static Func<IEnumerator> Routine(object entity, Type type, string name)
		{
			MethodInfo method = Find(type, name);
			if (method == null)
			{
				return null;
			}
			if (method.ReturnType == typeof(IEnumerator))
			{
				return () => (IEnumerator)method.Invoke(entity, null);
			}
			// A void enter or exit runs at once and hands back an empty coroutine, so
			// ChangeToState can wait on either form the same way.
			return () => { method.Invoke(entity, null); return DoNothingCoroutine(); };
		}

		public void ChangeState(Enum newState)
		{
			if (stateLookup == null)
			{
				throw new Exception("ChangeState called before Initialize.");
			}
			if (!stateLookup.ContainsKey(newState))
			{
				throw new Exception("State " + newState + " is not a state of the enum given to Initialize.");
			}
			if (isInTransition)
			{
				queuedState = newState;
				return;
			}
			StartCoroutine(ChangeToState(stateLookup[newState]));
		}

		IEnumerator ChangeToState(StateMapping nextState)
		{
			isInTransition = true;
			if (currentState != null)
			{
				previousState = currentState.state;
				// Exit finishes before currentState moves, so GetState still returns the old state
				// while it runs.
				yield return StartCoroutine(currentState.Exit());
			}
			currentState = nextState;
			yield return StartCoroutine(currentState.Enter());
			// Cleared before OnChangedState and the queued change, so either of them can start a
			// new transition right away.
			isInTransition = false;
			if (OnChangedState != null)
			{
				OnChangedState();
			}
			if (queuedState != null)
			{
				Enum next = queuedState;
				queuedState = null;
				ChangeState(next);
			}
		}

		void Update()
		{
			// Skipped during a transition, so a state's Update never runs before its Enter has
			// finished.
			if (currentState != null && !isInTransition)
			{
				currentState.Update();
			}
		}

		void LateUpdate()
		{
			if (currentState != null && !isInTransition)
			{
				currentState.LateUpdate();
			}
		}

		void FixedUpdate()
		{
			if (currentState != null && !isInTransition)
			{
				currentState.FixedUpdate();
			}
		}
	}
}
