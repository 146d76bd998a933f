// Stand-in for the engine's Animator: parameters and named states whose time advances with the frames; no poses.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	/// <summary>A parameter that the animator holds.</summary>
	[Serializable]
	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
		public int nameHash { get { return Animator.StringToHash(name); } }
	}

	/// <summary>A state as the animator reports it.</summary>
	public struct AnimatorStateInfo
	{
		internal int _fullPathHash, _shortNameHash, _tagHash;
		internal float _normalizedTime, _length, _speed;

		public int shortNameHash { get { return _shortNameHash; } }
		public int tagHash { get { return _tagHash; } }
		public float normalizedTime { get { return _normalizedTime; } }
		public float length { get { return _length; } }
		public float speed { get { return _speed; } }
		/// <summary>True for the state's short name or its full path ("Base Layer.Name").</summary>
		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == _fullPathHash || h == _shortNameHash; }
		public bool IsTag(string tag) { return Animator.StringToHash(tag) == _tagHash; }
	}

	/// <summary>A clip playing in a state.</summary>
	public struct AnimatorClipInfo
	{
		internal AnimationClip _clip;
		internal float _weight;
		public AnimationClip clip { get { return _clip; } }
		public float weight { get { return _weight; } }
	}

	/// <summary>
	/// Holds parameters by name hash and, per layer, the state entered by Play. A state's length is that of
	/// the controller's clip of the same name (1 s when there is none); its time grows by deltaTime * speed each frame.
	/// A controller with an entry state enters it on layer 0 when the animator first runs, and each frame takes the first of its
	/// transitions out of the current state whose bool holds its value or whose trigger is set (using the trigger up); without
	/// one, triggers and bools are only held, and a state changes only through Play.
	/// Clip events are sent to the MonoBehaviours of the GameObject as their time passes; state machine behaviours get
	/// Enter/Update/Exit: those of the animator for every state, and this animator's copies of those that the controller
	/// gives a state for that state alone. A state reports the tag that the controller gives it.
	/// </summary>
	public class Animator : Behaviour
	{
		// [Serializable] so that Instantiate copies them rather than sharing them
		[Serializable] class Param { public int hash; public string name; public AnimatorControllerParameterType type; public float value; }
		[Serializable] class Layer { public string name = ""; public int shortHash, fullHash; public float time; public AnimationClip clip; public bool entered; }

		static readonly ConcurrentDictionary<int, string> _names = new ConcurrentDictionary<int, string>();
		static readonly uint[] _crc = crcTable();

		readonly List<Param> _params = new List<Param>();
		readonly List<Layer> _layers = new List<Layer>();
		readonly Dictionary<string, AnimationClip> _madeClips = new Dictionary<string, AnimationClip>();
		Dictionary<string, List<StateMachineBehaviour>> _stateBehaviours;
		RuntimeAnimatorController _stateBehavioursOf;

		public Animator() { }

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		/// <summary>The state machine behaviours of the controller (added by code or by the loader).</summary>
		public List<StateMachineBehaviour> behaviours { get; } = new List<StateMachineBehaviour>();
		/// <summary>True while the animator is active and enabled (a missing controller does not block it here).</summary>
		public bool isInitialized { get { return isActiveAndEnabled; } }

		//---------------------------------------------------------------------------
		// hashes
		//---------------------------------------------------------------------------
		/// <summary>CRC-32 of the UTF-8 name, as the engine hashes names.</summary>
		public static int StringToHash(string name)
		{
			uint c = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) { c = _crc[(c ^ b) & 0xFF] ^ (c >> 8); }
			int hash = (int)~c;
			_names.TryAdd(hash, name ?? "");
			return hash;
		}

		static uint[] crcTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; ++i) {
				uint c = i;
				for (int k = 0; k < 8; ++k) { c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; }
				table[i] = c;
			}
			return table;
		}

		//---------------------------------------------------------------------------
		// parameters
		//---------------------------------------------------------------------------
		/// <summary>The controller's declared parameters, then every other parameter that has been set, in order of first use.</summary>
		public AnimatorControllerParameter[] parameters
		{
			get {
				List<AnimatorControllerParameter> result = new List<AnimatorControllerParameter>();
				if (runtimeAnimatorController != null) {
					foreach (AnimatorControllerParameter d in runtimeAnimatorController._parameters) { result.Add(new AnimatorControllerParameter { name = d.name, type = d.type }); }
				}
				foreach (Param p in _params) {
					if (!result.Exists(x => x.name == p.name)) { result.Add(new AnimatorControllerParameter { name = p.name, type = p.type }); }
				}
				return result.ToArray();
			}
		}

		void set(int id, AnimatorControllerParameterType type, float value)
		{
			Param p = _params.Find(x => x.hash == id);
			if (p == null) {
				string name;
				p = new Param { hash = id, name = _names.TryGetValue(id, out name) ? name : id.ToString(), type = type };
				_params.Add(p);
			}
			p.value = value;
		}
		float get(int id) { Param p = _params.Find(x => x.hash == id); return p != null ? p.value : 0f; }

		public void SetBool(string name, bool value) { set(StringToHash(name), AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
		public void SetBool(int id, bool value) { set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f); }
		public bool GetBool(string name) { return get(StringToHash(name)) != 0f; }
		public bool GetBool(int id) { return get(id) != 0f; }
		public void SetFloat(string name, float value) { set(StringToHash(name), AnimatorControllerParameterType.Float, value); }
		public void SetFloat(int id, float value) { set(id, AnimatorControllerParameterType.Float, value); }
		public float GetFloat(string name) { return get(StringToHash(name)); }
		public float GetFloat(int id) { return get(id); }
		public void SetTrigger(string name) { set(StringToHash(name), AnimatorControllerParameterType.Trigger, 1f); }
		public void SetTrigger(int id) { set(id, AnimatorControllerParameterType.Trigger, 1f); }
		public void ResetTrigger(string name) { set(StringToHash(name), AnimatorControllerParameterType.Trigger, 0f); }
		public void ResetTrigger(int id) { set(id, AnimatorControllerParameterType.Trigger, 0f); }

		//---------------------------------------------------------------------------
		// states
		//---------------------------------------------------------------------------
		Layer layer(int index)
		{
			if (index < 0) { index = 0; }
			while (_layers.Count <= index) { _layers.Add(new Layer()); }
			return _layers[index];
		}

		static string layerName(int index) { return index <= 0 ? "Base Layer" : "Layer " + index; }

		/// <summary>The controller's clip of that name (or its override), else a blank 1-second clip named so.</summary>
		AnimationClip clipOf(string stateName)
		{
			RuntimeAnimatorController controller = runtimeAnimatorController;
			AnimatorOverrideController overrides = controller as AnimatorOverrideController;
			if (overrides != null && overrides[stateName] != null) { return overrides[stateName]; }
			if (controller != null) {
				foreach (AnimationClip c in controller.animationClips) {
					if (c != null && c.name == stateName) { return c; }
				}
			}
			AnimationClip clip;
			if (!_madeClips.TryGetValue(stateName, out clip)) {
				clip = new AnimationClip { name = stateName };
				_madeClips.Add(stateName, clip);
			}
			return clip;
		}

		AnimatorStateInfo info(int index)
		{
			Layer l = layer(index);
			if (!l.entered) { return new AnimatorStateInfo(); }
			float length = l.clip.length > 0f ? l.clip.length : 1f;
			return new AnimatorStateInfo {
				_fullPathHash = l.fullHash, _shortNameHash = l.shortHash, _tagHash = tagHashOf(l.name),
				_normalizedTime = l.time / length, _length = length, _speed = 1f,
			};
		}

		/// <summary>Enters a state by short name or full path ("Layer.Name"); the same state without a time keeps playing.</summary>
		void enter(string name, int layerIndex, float normalizedTime)
		{
			if (layerIndex < 0) { layerIndex = 0; }
			Layer l = layer(layerIndex);
			string shortName = name, prefix = layerName(layerIndex);
			int dot = name.LastIndexOf('.');
			if (dot >= 0) { shortName = name.Substring(dot + 1); prefix = name.Substring(0, dot); }
			int shortHash = StringToHash(shortName);
			bool timed = !float.IsNegativeInfinity(normalizedTime);
			if (l.entered && l.shortHash == shortHash && !timed) { return; }
			if (l.entered) { foreach (StateMachineBehaviour b in behavioursOf(l.name)) { b.OnStateExit(this, info(layerIndex), layerIndex); } }
			l.name = shortName;
			l.shortHash = shortHash;
			l.fullHash = StringToHash(prefix + "." + shortName);
			l.clip = clipOf(shortName);
			l.time = (timed ? normalizedTime : 0f) * (l.clip.length > 0f ? l.clip.length : 1f);
			l.entered = true;
			foreach (StateMachineBehaviour b in behavioursOf(l.name)) { b.OnStateEnter(this, info(layerIndex), layerIndex); }
		}

		/// <summary>The hash of the tag that the controller gives the state (0, as for no tag, when it gives none).</summary>
		int tagHashOf(string stateName)
		{
			RuntimeAnimatorController controller = runtimeAnimatorController;
			RuntimeAnimatorController.State state = controller == null ? null : controller._states.Find(x => x.name == stateName);
			return state == null || string.IsNullOrEmpty(state.tag) ? 0 : StringToHash(state.tag);
		}

		/// <summary>This animator's copies of the behaviours that the controller gives its states, by state name.</summary>
		Dictionary<string, List<StateMachineBehaviour>> stateBehaviours()
		{
			RuntimeAnimatorController controller = runtimeAnimatorController;
			if (_stateBehaviours != null && ReferenceEquals(_stateBehavioursOf, controller)) { return _stateBehaviours; }
			_stateBehaviours = new Dictionary<string, List<StateMachineBehaviour>>();
			_stateBehavioursOf = controller;
			if (controller == null) { return _stateBehaviours; }
			foreach (RuntimeAnimatorController.State state in controller._states) {
				if (state.behaviours == null) { continue; }
				List<StateMachineBehaviour> copies = new List<StateMachineBehaviour>();
				foreach (StateMachineBehaviour b in state.behaviours) { if (b != null) { copies.Add(Instantiate(b)); } }
				_stateBehaviours[state.name] = copies;
			}
			return _stateBehaviours;
		}

		/// <summary>The behaviours that a state's messages go to: the animator's, then the state's own.</summary>
		StateMachineBehaviour[] behavioursOf(string stateName)
		{
			List<StateMachineBehaviour> result = new List<StateMachineBehaviour>(behaviours);
			List<StateMachineBehaviour> own;
			if (stateBehaviours().TryGetValue(stateName, out own)) { result.AddRange(own); }
			return result.ToArray();
		}

		/// <summary>A state hash back to its name: the current state's, else any name hashed so far.</summary>
		string nameOf(int hash, int layerIndex)
		{
			Layer l = layer(layerIndex);
			if (l.entered && (l.shortHash == hash || l.fullHash == hash)) { return l.name; }
			string name;
			return _names.TryGetValue(hash, out name) ? name : hash.ToString();
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { enter(stateName, layer, normalizedTime); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { enter(nameOf(stateNameHash, layer), layer, normalizedTime); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return info(layerIndex); }
		/// <summary>Empty: transitions are instant.</summary>
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			Layer l = layer(layerIndex);
			return l.entered ? new[] { new AnimatorClipInfo { _clip = l.clip, _weight = 1f } } : new AnimatorClipInfo[0];
		}

		/// <summary>The animator's behaviours, then its copies of the states' own.</summary>
		List<StateMachineBehaviour> allBehaviours()
		{
			List<StateMachineBehaviour> result = new List<StateMachineBehaviour>(behaviours);
			foreach (List<StateMachineBehaviour> own in stateBehaviours().Values) { result.AddRange(own); }
			return result;
		}
		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			foreach (StateMachineBehaviour b in allBehaviours()) { if (b is T) { return (T)b; } }
			return null;
		}
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			List<T> result = new List<T>();
			foreach (StateMachineBehaviour b in allBehaviours()) { if (b is T) { result.Add((T)b); } }
			return result.ToArray();
		}

		//---------------------------------------------------------------------------
		// time
		//---------------------------------------------------------------------------
		/// <summary>Advances every entered state by deltaTime * speed at once.</summary>
		public void Update(float deltaTime) { advance(deltaTime); }

		void Update() { advance(Time.deltaTime); }

		void advance(float deltaTime)
		{
			RuntimeAnimatorController controller = runtimeAnimatorController;
			if (controller != null && controller.entryState != null && !layer(0).entered) { enter(controller.entryState, 0, float.NegativeInfinity); }
			for (int i = 0; i < _layers.Count; ++i) {
				Layer l = _layers[i];
				if (!l.entered) { continue; }
				float from = l.time;
				l.time += deltaTime * speed;
				fireEvents(l.clip, from, l.time, i);
				foreach (StateMachineBehaviour b in behavioursOf(l.name)) { b.OnStateUpdate(this, info(i), i); }
			}
			if (controller != null && controller.entryState != null) { transit(controller); }
		}

		/// <summary>Takes the first transition out of layer 0's state, or out of any state to another, whose condition holds.</summary>
		void transit(RuntimeAnimatorController controller)
		{
			Layer l = layer(0);
			foreach (RuntimeAnimatorController.Transition t in controller._transitions) {
				if (t.from != null ? t.from != l.name : t.to == l.name) { continue; }
				if (t.exitTime && info(0).normalizedTime < 1f) { continue; }
				Param p = t.parameter == null ? null : _params.Find(x => x.hash == StringToHash(t.parameter));
				if (t.parameter != null && (p != null ? p.value != 0f : false) != t.value) { continue; }
				if (p != null && p.type == AnimatorControllerParameterType.Trigger) { p.value = 0f; }
				enter(t.to, 0, 0f);
				return;
			}
		}

		/// <summary>Sends each clip event in [from, to) to the GameObject's MonoBehaviours.</summary>
		void fireEvents(AnimationClip clip, float from, float to, int layerIndex)
		{
			if (clip == null || to <= from) { return; }
			foreach (AnimationEvent e in clip.events) {
				if (e.time < from || e.time >= to || string.IsNullOrEmpty(e.functionName)) { continue; }
				foreach (MonoBehaviour receiver in GetComponents<MonoBehaviour>()) { send(receiver, e); }
			}
		}

		static void send(MonoBehaviour receiver, AnimationEvent e)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			for (Type t = receiver.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly)) {
					if (m.Name != e.functionName) { continue; }
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) { m.Invoke(receiver, null); return; }
					if (ps.Length != 1) { continue; }
					Type p = ps[0].ParameterType;
					object arg;
					if (p == typeof(AnimationEvent)) { arg = e; }
					else if (p == typeof(string)) { arg = e.stringParameter; }
					else if (p == typeof(float)) { arg = e.floatParameter; }
					else if (p == typeof(int)) { arg = e.intParameter; }
					else if (typeof(Object).IsAssignableFrom(p)) { arg = e.objectReferenceParameter; }
					else { continue; }
					m.Invoke(receiver, new[] { arg });
					return;
				}
			}
		}
	}

	//---------------------------------------------------------------------------
	// StateMachineBehaviour
	//---------------------------------------------------------------------------
	/// <summary>Receives a state's enter, update and exit from the Animator that holds it.</summary>
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		/// <summary>Entering a sub state machine; no sub machines are modelled.</summary>
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
	}
}
