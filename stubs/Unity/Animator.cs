// Stand-in for the Unity engine (UnityEngine): Animator state machines with StateMachineBehaviours and clip events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Built by the host: named states, each with behaviours, a clip length, a follow-up state and clip events.
	public class RuntimeAnimatorController : Object
	{
		public string defaultState;
		internal readonly Dictionary<string, AnimatorStateDef> states = new Dictionary<string, AnimatorStateDef>();

		public AnimatorStateDef AddState(string name, float length = 0f, string next = null, params StateMachineBehaviour[] behaviours)
		{
			AnimatorStateDef s = new AnimatorStateDef { length = length, next = next,
				behaviours = new List<StateMachineBehaviour>(behaviours ?? new StateMachineBehaviour[0]), events = new List<AnimationEvent>() };
			states[name] = s;
			if (defaultState == null) defaultState = name;
			return s;
		}
	}

	public class AnimatorStateDef
	{
		public float length;
		public string next;
		public List<StateMachineBehaviour> behaviours;
		public List<AnimationEvent> events;
		public AnimatorStateDef AddEvent(float time, string functionName)
		{
			events.Add(new AnimationEvent { time = time, functionName = functionName });
			return this;
		}
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public struct AnimatorStateInfo { }

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		[SerializeField] RuntimeAnimatorController controller;
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		// This animator's own copies of the controller's behaviours, per state.
		readonly Dictionary<AnimatorStateDef, StateMachineBehaviour[]> copies = new Dictionary<AnimatorStateDef, StateMachineBehaviour[]>();
		AnimatorStateDef current;
		float stateTime;
		bool started;
		string pending;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			set { controller = value; copies.Clear(); current = null; started = false; pending = null; }
		}

		/// <summary>
		/// Parameters are only stored here, and no transition reads them, while Unity's transition
		/// conditions do.
		/// </summary>
		public void SetBool(string name, bool value) { bools[name] = value; }
		public void SetInteger(string name, int value) { ints[name] = value; }
		public int GetInteger(string name) { return ints.TryGetValue(name, out int v) ? v : 0; }
		// A trigger moves to the state of that name at the next update; one naming no state is dropped.
		public void SetTrigger(string name)
		{
			// Unity treats a trigger as a parameter that transitions check, while this stub takes
			// the trigger name as the name of the target state.
			if (controller != null && controller.states.ContainsKey(name)) pending = name;
		}
		public void Play(string stateName)
		{
			if (controller != null && controller.states.ContainsKey(stateName)) pending = stateName;
			else Debug.LogWarning("Animator.Play: no state named " + stateName);
		}

		internal override void EngineEnable() { started = false; }
		internal override void EngineDisable() { pending = null; }

		StateMachineBehaviour[] Behaviours(AnimatorStateDef s)
		{
			if (copies.TryGetValue(s, out StateMachineBehaviour[] list)) return list;
			list = new StateMachineBehaviour[s.behaviours.Count];
			for (int i = 0; i < list.Length; i++)
			{
				StateMachineBehaviour template = s.behaviours[i];
				list[i] = (StateMachineBehaviour)Activator.CreateInstance(template.GetType(), true);
				Engine.CopyFields(template, list[i], null);
			}
			return copies[s] = list;
		}

		void Enter(AnimatorStateDef s)
		{
			current = s;
			stateTime = 0f;
			foreach (StateMachineBehaviour b in Behaviours(s))
			{
				b.OnStateEnter(this, new AnimatorStateInfo(), 0);
				if (!isActiveAndEnabled || current != s) return;
			}
		}

		void Exit()
		{
			AnimatorStateDef s = current;
			if (s == null) return;
			foreach (StateMachineBehaviour b in Behaviours(s))
			{
				b.OnStateExit(this, new AnimatorStateInfo(), 0);
				if (!isActiveAndEnabled || current != s) return;
			}
		}

		void Switch(AnimatorStateDef s)
		{
			Exit();
			if (isActiveAndEnabled) Enter(s);
		}

		// Once a frame, after coroutines, while enabled and Time.timeScale is not 0.
		internal void Tick()
		{
			if (controller == null) return;
			if (!started)
			{
				started = true;
				if (controller.defaultState != null && controller.states.TryGetValue(controller.defaultState, out AnimatorStateDef first)) Enter(first);
				return;
			}
			if (pending != null)
			{
				AnimatorStateDef target = controller.states[pending];
				pending = null;
				Switch(target);
				return;
			}
			AnimatorStateDef s = current;
			if (s == null) return;
			foreach (StateMachineBehaviour b in Behaviours(s))
			{
				b.OnStateUpdate(this, new AnimatorStateInfo(), 0);
				if (!isActiveAndEnabled || current != s) return;
			}
			float prev = stateTime;
			stateTime += Time.deltaTime;
			foreach (AnimationEvent e in s.events)
			{
				if (prev < e.time && e.time <= stateTime) gameObject.SendMessage(e.functionName);
				if (!isActiveAndEnabled || current != s) return;
			}
			// At the end of the clip the state jumps to its follow-up state with no blending,
			// while a Unity transition can cross-fade.
			if (s.length > 0f && stateTime >= s.length && s.next != null && controller.states.TryGetValue(s.next, out AnimatorStateDef next))
				Switch(next);
		}
	}
}
