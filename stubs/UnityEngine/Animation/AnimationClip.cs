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

	/// <summary>An animator controller placeholder: the clips that it plays.</summary>
	public class RuntimeAnimatorController : Object
	{
		protected List<AnimationClip> _clips = new List<AnimationClip>();

		public RuntimeAnimatorController() { }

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
