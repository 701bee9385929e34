/*
 * Gives a component access to the StateMachineEngine on the same GameObject, which is found lazily
 * and cached. State reads, initialization and state changes are forwarded to it, and a missing
 * engine throws.
 */
using System;
using UnityEngine;

namespace StateMachine
{
	[RequireComponent(typeof(StateMachineEngine))]
	public class StateMachineBehaviour : MonoBehaviour
	{
		private StateMachineEngine _stateMachine;
		public StateMachineEngine stateMachine
		{
			get
			{
				if (_stateMachine == null)
					_stateMachine = GetComponent<StateMachineEngine>();
				if(_stateMachine == null)
					throw new Exception("Please make sure StateMachineEngine is also present on any StateMachineBehaviour objects");
				return _stateMachine;
			}
		}

		public Enum GetState()
		{
			return stateMachine.GetState();
		}

		protected void Initialize<T>()
		{
			// Passes this component to the engine along with the enum type T.
			stateMachine.Initialize<T>(this);
		}

		protected void ChangeState(Enum newState)
		{
			stateMachine.ChangeState(newState);
		}
	}
}
