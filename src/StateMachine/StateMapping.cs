/*
 * Holds the callbacks a state machine runs for one enum state: coroutine functions for entering
 * and leaving it, and per-frame, late and fixed-step actions while it is active. Every callback
 * starts as a StateMachineEngine no-op, so a mapping only needs to overwrite the ones its state
 * uses.
 */
using System;
using System.Collections;

namespace StateMachine
{
	/// <summary>
	/// This class contains reference to all methods for a particular state.
	/// </summary>
	public class StateMapping
	{
		//! This contains reference to Coroutine method for entering a state.
		public Func<IEnumerator> Enter = StateMachineEngine.DoNothingCoroutine;
		
		//! This contains reference to Coroutine method for exiting a state.
		public Func<IEnumerator> Exit = StateMachineEngine.DoNothingCoroutine;
		
		//! This contains reference to a method that is executed each frame when state is active.
		public Action Update = StateMachineEngine.DoNothing;
		
		//! This contains reference to a method that is executed each frame when after all Update methods are executed.
		public Action LateUpdate = StateMachineEngine.DoNothing;
		
		//! This contains reference to a method that is executed each fixed physics step when state is active.
		public Action FixedUpdate = StateMachineEngine.DoNothing;
		
		//! Reference to which state that is mapped.
		public Enum state;
		
		/// <summary>
		/// This constructor must be populated with a state.
		/// </summary>
		/// <param name="state">state mapped from enum.</param>
		public StateMapping(Enum state)
		{
			this.state = state;
		}
	}
}
