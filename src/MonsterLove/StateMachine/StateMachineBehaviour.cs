/*
 * Lets a MonoBehaviour run a state machine by passing state queries and state changes to a
 * StateMachineEngine on the same GameObject. The engine is found on first access and cached.
 * Initialize connects the engine's change callback to a hook that subclasses can override.
 * StateMapping holds one state's enter, exit and update handlers.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace MonsterLove.StateMachine
{
	[RequireComponent(typeof(StateMachineEngine))]
	public class StateMachineBehaviour : MonoBehaviour 
	{
		private StateMachineEngine _stateMachine;
		private float lastChangeStateTime = -99;
		private float changeStateTimeMin = 0.02f;

		protected bool inTransition{get{return stateMachine.IsInTransition;}}

		/// <summary>
		/// Looks the engine up once and caches it. If no engine is present, this throws on every
		/// access rather than returning null.
		/// </summary>
		public StateMachineEngine stateMachine
		{
			get
			{
				if (_stateMachine == null) 
				{
					_stateMachine = GetComponent<StateMachineEngine>();
				}
				

				if(_stateMachine == null)
				{
					throw new System.Exception("Please make sure StateMachineEngine is also present on any StateMachineBehaviour objects");
				}

				return _stateMachine;
			}
		}

		public Enum PreviousState
		{
			get { 
				return stateMachine.PreviousState;
			}
			set {
				stateMachine.PreviousState = value;
			}
		}

		public Enum GetState ()
		{
			return stateMachine.GetState();
		}

		/// <summary>
		/// Passes this object to the engine, then sets the engine's OnChangedState to
		/// OnChangedEvent, so subclasses hear about state changes by overriding that method.
		/// </summary>
		protected void Initialize<T>()
		{
			stateMachine.Initialize<T>(this);
			stateMachine.OnChangedState = OnChangedEvent;
		}


		protected void ChangeState(Enum newState) { 
			stateMachine.ChangeState(newState);
		}

		protected virtual void OnChangedEvent ()
		{
		}
	}

	public class StateMapping 
	{
		public StateMapping(Enum state)
		{
			this.state = state;
		}

		public Enum state;

		/// <summary>
		/// Each handler starts as one of the engine's do-nothing members, so an unset handler can
		/// still be invoked and does nothing.
		/// </summary>
		public Func<IEnumerator> Enter = StateMachineEngine.DoNothingCoroutine;
		public Func<IEnumerator> Exit = StateMachineEngine.DoNothingCoroutine;
		public Action Update  = StateMachineEngine.DoNothing;
		public Action LateUpdate = StateMachineEngine.DoNothing;
		public Action FixedUpdate = StateMachineEngine.DoNothing;
	}
}
