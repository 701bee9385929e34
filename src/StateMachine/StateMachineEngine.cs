/*
 * Runs the states of one enum for a StateMachineBehaviour on the same GameObject. Initialize maps
 * each enum value to the behaviour's methods named <State>_Enter, <State>_Exit, <State>_Update,
 * <State>_LateUpdate and <State>_FixedUpdate, whatever their access. An Enter or Exit that returns
 * IEnumerator runs as a coroutine, a void one at once. ChangeState makes the new state current
 * before its Enter runs, so a change made from inside an Enter leaves the newer state current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StateMachine
{
	public class StateMachineEngine : MonoBehaviour
	{
		private Dictionary<Enum, StateMapping> stateLookup;
		private StateMapping currentState;

		public static void DoNothing()
		{
		}

		public static IEnumerator DoNothingCoroutine()
		{
			yield break;
		}

		public void Initialize<T>(StateMachineBehaviour entity)
		{
			stateLookup = new Dictionary<Enum, StateMapping>();
			foreach (Enum value in Enum.GetValues(typeof(T)))
			{
				stateLookup.Add(value, new StateMapping(value));
			}

			MethodInfo[] methods = entity.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (MethodInfo method in methods)
			{
				string[] names = method.Name.Split('_');
				object value;
				if (names.Length != 2 || !Enum.TryParse(typeof(T), names[0], out value))
					continue;

				StateMapping mapping = stateLookup[(Enum)value];
				switch (names[1])
				{
					case "Enter":
						mapping.Enter = CreateCoroutine(method, entity);
						break;
					case "Exit":
						mapping.Exit = CreateCoroutine(method, entity);
						break;
					case "Update":
						mapping.Update = (Action)Delegate.CreateDelegate(typeof(Action), entity, method);
						break;
					case "LateUpdate":
						mapping.LateUpdate = (Action)Delegate.CreateDelegate(typeof(Action), entity, method);
						break;
					case "FixedUpdate":
						mapping.FixedUpdate = (Action)Delegate.CreateDelegate(typeof(Action), entity, method);
						break;
				}
			}
		}

		// A void method runs at once and yields nothing to run as a coroutine.
		private static Func<IEnumerator> CreateCoroutine(MethodInfo method, StateMachineBehaviour entity)
		{
			if (method.ReturnType == typeof(IEnumerator))
				return (Func<IEnumerator>)Delegate.CreateDelegate(typeof(Func<IEnumerator>), entity, method);

			Action action = (Action)Delegate.CreateDelegate(typeof(Action), entity, method);
			return () =>
			{
				action();
				return null;
			};
		}

		public void ChangeState(Enum newState)
		{
			StateMapping nextState = stateLookup[newState];
			if (currentState != null)
			{
				RunCoroutine(currentState.Exit());
			}
			currentState = nextState;
			RunCoroutine(nextState.Enter());
		}

		private void RunCoroutine(IEnumerator routine)
		{
			if (routine != null)
				StartCoroutine(routine);
		}

		public Enum GetState()
		{
			return currentState == null ? null : currentState.state;
		}

		void Update()
		{
			if (currentState != null)
				currentState.Update();
		}

		void LateUpdate()
		{
			if (currentState != null)
				currentState.LateUpdate();
		}

		void FixedUpdate()
		{
			if (currentState != null)
				currentState.FixedUpdate();
		}
	}
}
