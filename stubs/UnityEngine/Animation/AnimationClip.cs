// Stand-in for the engine's AnimationClip, AnimationEvent and animator controllers: named placeholders with lengths and events.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A clip: a length in seconds (1 by default) and its events.</summary>
	public class AnimationClip : Object
	{
		AnimationEvent[] _events = new AnimationEvent[0];

		public AnimationClip() { }

		public float length { get; set; } = 1f;
		/// <summary>A copy of the events, by time.</summary>
		public AnimationEvent[] events
		{
			get { return (AnimationEvent[])_events.Clone(); }
			set { _events = value == null ? new AnimationEvent[0] : (AnimationEvent[])value.Clone(); }
		}
	}

	/// <summary>A call that a clip makes at a time.</summary>
	public class AnimationEvent
	{
		public string functionName;
		public float time;
		public int intParameter;
		public float floatParameter;
		public string stringParameter;
		public Object objectReferenceParameter;
	}

	/// <summary>
	/// An animator controller: the clips that it plays and, for a controller that a scene would hold, the state
	/// that layer 0 enters first and the transitions between states (from null: from any state), and the states
	/// that have a tag or state machine behaviours. A prefab's controller gives them as "_parameters",
	/// "_transitions" and "_states".
	/// </summary>
	public class RuntimeAnimatorController : Object
	{
		/// <summary>A move to a state when a bool holds a value or a trigger is set, or once the state has played through.</summary>
		[System.Serializable] internal class Transition { public string from, to, parameter; public bool value = true, exitTime; }
		/// <summary>A state's tag and the behaviours that it holds (each animator plays copies of them).</summary>
		[System.Serializable] internal class State { public string name, tag; public StateMachineBehaviour[] behaviours; }

		protected List<AnimationClip> _clips = new List<AnimationClip>();
		[SerializeField] internal List<Transition> _transitions = new List<Transition>();
		[SerializeField] internal List<AnimatorControllerParameter> _parameters = new List<AnimatorControllerParameter>();
		[SerializeField] internal List<State> _states = new List<State>();

		public RuntimeAnimatorController() { }
		public RuntimeAnimatorController(string entryState) { this.entryState = entryState; }

		/// <summary>The state that layer 0 enters when the animator first runs (null: none, states change only through Play).</summary>
		public string entryState { get; private set; }

		/// <summary>Declares a parameter, which the animator lists before any value is set.</summary>
		public RuntimeAnimatorController parameter(string name, AnimatorControllerParameterType type)
		{
			_parameters.Add(new AnimatorControllerParameter { name = name, type = type });
			return this;
		}

		/// <summary>Adds a transition from a state (null: any state) to another, on a bool's value or a set trigger, or at the end of the state's clip.</summary>
		public RuntimeAnimatorController transition(string from, string to, string parameter = null, bool value = true, bool exitTime = false)
		{
			_transitions.Add(new Transition { from = from, to = to, parameter = parameter, value = value, exitTime = exitTime });
			return this;
		}

		public virtual AnimationClip[] animationClips
		{
			get { return _clips.ToArray(); }
			set { _clips = new List<AnimationClip>(value ?? new AnimationClip[0]); }
		}
	}

	/// <summary>A controller that plays another's states with some clips swapped, by original clip name.</summary>
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController() { }
		public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		/// <summary>The clip that replaces the clip of that name (null: none).</summary>
		public AnimationClip this[string name]
		{
			get { AnimationClip c; return _overrides.TryGetValue(name, out c) ? c : null; }
			set { if (value == null) { _overrides.Remove(name); } else { _overrides[name] = value; } }
		}

		/// <summary>The base controller's clips, each replaced by its override if any.</summary>
		public override AnimationClip[] animationClips
		{
			get {
				AnimationClip[] clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : _clips.ToArray();
				for (int i = 0; i < clips.Length; ++i) {
					AnimationClip o;
					if (clips[i] != null && _overrides.TryGetValue(clips[i].name, out o)) { clips[i] = o; }
				}
				return clips;
			}
			set { base.animationClips = value; }
		}
	}
}
