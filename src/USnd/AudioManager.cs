using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Audio;

namespace USnd
{
	//---------------------------------------------------------
	/// <summary>
	/// The game's sound library. Sounds are played by label: a label names a clip, a category
	/// (which caps how many of its sounds play at once and can be ducked) and, through the
	/// category, a master (a volume group, one per mixer group). The three tables come from the
	/// settings assets as JSON: {"masters": [{name, volume}]}, {"categories": [{name, master,
	/// maxPlaybacks, volume}]}, {"labels": [{name, clip, category, loop, volume}]}. Each played
	/// sound is an instance on an AudioSource of the library's own GameObject.
	/// </summary>
	//---------------------------------------------------------
	public static class AudioManager
	{
		//---------------------------------------------------------
		// テーブル
		//---------------------------------------------------------
		[Serializable]
		private class MasterRow
		{
			public string name;
			public float volume = 1f;
		}

		[Serializable]
		private class CategoryRow
		{
			public string name;
			public string master;
			public int maxPlaybacks;	// 0: no cap
			public float volume = 1f;
		}

		[Serializable]
		private class LabelRow
		{
			public string name;
			public string clip;
			public string category;
			public bool loop;
			public float volume = 1f;
		}

		/// <summary>One settings asset: any of the three tables.</summary>
		[Serializable]
		private class Table
		{
			public MasterRow[] masters;
			public CategoryRow[] categories;
			public LabelRow[] labels;
		}

		//---------------------------------------------------------
		// 実行時の状態
		//---------------------------------------------------------
		/// <summary>A value that moves linearly to its target over a given time.</summary>
		private class Fader
		{
			public float value;
			public float target;
			private float _speed;

			public Fader(float start) { value = target = start; }

			public void set(float to, float time)
			{
				target = to;
				_speed = (time > 0f) ? Math.Abs(to - value) / time : float.PositiveInfinity;
				if (float.IsPositiveInfinity(_speed)) { value = to; }
			}

			/// <summary>Moves by dt; true once the target is reached.</summary>
			public bool step(float dt)
			{
				float d = _speed * dt;
				value = (Math.Abs(target - value) <= d) ? target : value + Math.Sign(target - value) * d;
				return value == target;
			}
		}

		private class Category
		{
			public CategoryRow row;
			public Fader ducking = new Fader(1f);
		}

		private class Label
		{
			public LabelRow row;
			public int loadId;
			public AudioClip clip;
		}

		private class Instance
		{
			public int id;
			public Label label;
			public Category category;
			public AudioSource source;
			public Fader volume = new Fader(1f);	// SetVolume
			public Fader fade = new Fader(1f);		// stop and pause fades
			public AudioDefine.INSTANCE_STATUS status = AudioDefine.INSTANCE_STATUS.PLAY;
			public bool pausing;
		}

		//---------------------------------------------------------
		// フィールド変数
		//---------------------------------------------------------
		private static GameObject _root = null;
		private static AudioMixer _mixer = null;
		private static readonly List<string> _masterNames = new List<string>();
		private static readonly Dictionary<string, Fader> _masters = new Dictionary<string, Fader>();
		private static readonly Dictionary<string, Category> _categories = new Dictionary<string, Category>();
		private static readonly Dictionary<string, Label> _labels = new Dictionary<string, Label>();
		private static readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
		private static readonly List<Instance> _instances = new List<Instance>();
		private static readonly Stack<AudioSource> _freeSources = new Stack<AudioSource>();
		private static int _lastId = 0;

		//---------------------------------------------------------
		// 初期化・終了
		//---------------------------------------------------------
		/// <summary>
		/// True between Initialize and Terminate (and while the library's GameObject lives).
		/// </summary>
		public static bool IsInitialized()
		{
			return _root != null;
		}

		/// <summary>
		/// Makes the library's GameObject (kept across scene loads) with empty tables.
		/// </summary>
		public static void Initialize()
		{
			clear();
			_root = new GameObject("USnd.AudioManager");
			UnityEngine.Object.DontDestroyOnLoad(_root);
			_root.AddComponent<AudioRunner>();
		}

		/// <summary>
		/// Stops every sound, forgets the tables and clips and destroys the library's GameObject.
		/// </summary>
		public static void Terminate()
		{
			if (_root != null) {
				UnityEngine.Object.Destroy(_root);
			}
			clear();
		}

		private static void clear()
		{
			_root = null;
			_mixer = null;
			_masterNames.Clear();
			_masters.Clear();
			_categories.Clear();
			_labels.Clear();
			_clips.Clear();
			_instances.Clear();
			_freeSources.Clear();
		}

		/// <summary>
		/// The mixer whose groups (found by master name) the sounds are routed to.
		/// </summary>
		public static void SetAudioMixer(AudioMixer mixer)
		{
			_mixer = mixer;
		}

		/// <summary>
		/// Moves the mixer to the named snapshot over time seconds; an unknown name changes nothing.
		/// </summary>
		public static void SetSnapshot(string snapName, float time)
		{
			AudioMixerSnapshot snapshot = (_mixer != null) ? _mixer.FindSnapshot(snapName) : null;
			if (snapshot != null) {
				snapshot.TransitionTo(Math.Max(time, 0f));
			}
		}

		//---------------------------------------------------------
		// テーブル読み込み
		//---------------------------------------------------------
		/// <summary>
		/// Reads one settings asset and adds its rows (a row replaces the one of the same name).
		/// Labels are kept with loadId. False when the data is not a table.
		/// </summary>
		public static bool LoadBinaryTable(byte[] data, int loadId = 0)
		{
			if (!IsInitialized() || data == null) {
				return false;
			}
			Table table;
			try {
				table = JsonUtility.FromJson<Table>(Encoding.UTF8.GetString(data));
			}
			catch (System.Text.Json.JsonException) {
				return false;
			}
			if (table == null || (table.masters == null && table.categories == null && table.labels == null)) {
				return false;
			}
			foreach (MasterRow m in table.masters ?? new MasterRow[0]) {
				if (!_masters.ContainsKey(m.name)) {
					_masterNames.Add(m.name);
				}
				_masters[m.name] = new Fader(m.volume);
			}
			foreach (CategoryRow c in table.categories ?? new CategoryRow[0]) {
				_categories[c.name] = new Category() { row = c };
			}
			foreach (LabelRow l in table.labels ?? new LabelRow[0]) {
				AudioClip clip;
				_clips.TryGetValue(l.clip ?? l.name, out clip);
				_labels[l.name] = new Label() { row = l, loadId = loadId, clip = clip };
			}
			return true;
		}

		/// <summary>
		/// The master names, in the order they were loaded.
		/// </summary>
		public static string[] GetMasterNameList()
		{
			return _masterNames.ToArray();
		}

		//---------------------------------------------------------
		// クリップ
		//---------------------------------------------------------
		/// <summary>
		/// Registers a clip under its name; labels take it on SetAudioClipToLabelAll.
		/// </summary>
		public static void AddAudioClip(AudioClip clip)
		{
			if (clip != null) {
				_clips[clip.name] = clip;
			}
		}

		/// <summary>
		/// Drops the named clip: the sounds playing it stop and its labels lose it.
		/// </summary>
		public static void RemoveAudioClip(string clipName)
		{
			AudioClip clip;
			if (!_clips.TryGetValue(clipName, out clip)) {
				return;
			}
			_clips.Remove(clipName);
			for (int i = _instances.Count - 1; i >= 0; --i) {
				if (_instances[i].label.clip == clip) {
					end(_instances[i]);
				}
			}
			foreach (Label l in _labels.Values) {
				if (l.clip == clip) {
					l.clip = null;
				}
			}
		}

		/// <summary>
		/// Gives every label the registered clip that it names.
		/// </summary>
		public static void SetAudioClipToLabelAll()
		{
			foreach (Label l in _labels.Values) {
				AudioClip clip;
				_clips.TryGetValue(l.row.clip ?? l.row.name, out clip);
				l.clip = clip;
			}
		}

		//---------------------------------------------------------
		// 再生
		//---------------------------------------------------------
		/// <summary>
		/// Plays the label after delay seconds (none when negative) and returns the instance id,
		/// or INSTANCE_ID_ERROR when the label or its clip is missing. When the label's category
		/// already plays its cap of sounds, the oldest of them stops.
		/// </summary>
		public static int Play(string labelName, float delay)
		{
			Label label;
			if (!IsInitialized() || labelName == null || !_labels.TryGetValue(labelName, out label) || label.clip == null) {
				Debug.LogWarning("USnd: no sound for label " + labelName);
				return AudioDefine.INSTANCE_ID_ERROR;
			}
			Category category;
			_categories.TryGetValue(label.row.category ?? "", out category);
			if (category != null && category.row.maxPlaybacks > 0) {
				List<Instance> same = _instances.FindAll(x => x.category == category);
				for (int i = 0; i <= same.Count - category.row.maxPlaybacks; ++i) {
					end(same[i]);
				}
			}

			AudioSource source = (_freeSources.Count > 0) ? _freeSources.Pop() : _root.AddComponent<AudioSource>();
			source.clip = label.clip;
			source.loop = label.row.loop;
			source.outputAudioMixerGroup = findGroup(category);
			Instance inst = new Instance() { id = nextId(), label = label, category = category, source = source };
			source.volume = volumeOf(inst);
			source.PlayDelayed(Math.Max(delay, 0f));
			_instances.Add(inst);
			return inst.id;
		}

		/// <summary>
		/// The state of the instance; NONE once it has ended or for an unknown id.
		/// </summary>
		public static AudioDefine.INSTANCE_STATUS GetInstanceStatus(int instanceId)
		{
			Instance inst = find(instanceId);
			return (inst != null) ? inst.status : AudioDefine.INSTANCE_STATUS.NONE;
		}

		/// <summary>
		/// Seconds played into the instance's clip; 0 for an unknown id.
		/// </summary>
		public static float GetPlayTime(int instanceId)
		{
			Instance inst = find(instanceId);
			return (inst != null) ? inst.source.time : 0f;
		}

		/// <summary>
		/// Stops the instance, fading out over fadeTime seconds (at once when not positive).
		/// </summary>
		public static void Stop(int instanceId, float fadeTime)
		{
			Instance inst = find(instanceId);
			if (inst == null) {
				return;
			}
			if (fadeTime <= 0f || inst.status == AudioDefine.INSTANCE_STATUS.PAUSE) {
				end(inst);
				return;
			}
			inst.status = AudioDefine.INSTANCE_STATUS.STOP;
			inst.pausing = false;
			inst.fade.set(0f, fadeTime);
		}

		/// <summary>
		/// Stops every instance, each as Stop does.
		/// </summary>
		public static void StopAll(float fadeTime)
		{
			foreach (Instance inst in _instances.ToArray()) {
				Stop(inst.id, fadeTime);
			}
		}

		/// <summary>
		/// Pauses the instance after fading it out over fadeTime seconds.
		/// </summary>
		public static void OnPause(int instanceId, float fadeTime)
		{
			Instance inst = find(instanceId);
			if (inst == null || inst.status != AudioDefine.INSTANCE_STATUS.PLAY) {
				return;
			}
			inst.pausing = true;
			inst.fade.set(0f, fadeTime);
			if (inst.fade.value <= 0f) {
				pause(inst);
			}
		}

		/// <summary>
		/// Resumes a paused (or pausing) instance, fading it in over fadeTime seconds.
		/// </summary>
		public static void OffPause(int instanceId, float fadeTime)
		{
			Instance inst = find(instanceId);
			if (inst == null || (inst.status != AudioDefine.INSTANCE_STATUS.PAUSE && !inst.pausing)) {
				return;
			}
			inst.pausing = false;
			inst.status = AudioDefine.INSTANCE_STATUS.PLAY;
			inst.source.UnPause();
			inst.fade.set(1f, fadeTime);
		}

		//---------------------------------------------------------
		// 音量
		//---------------------------------------------------------
		/// <summary>
		/// Moves the instance's own volume to volume over moveTime seconds.
		/// </summary>
		public static void SetVolume(int instanceId, float volume, float moveTime)
		{
			Instance inst = find(instanceId);
			if (inst != null) {
				inst.volume.set(volume, moveTime);
				inst.source.volume = volumeOf(inst);
			}
		}

		/// <summary>
		/// Moves the master's volume to volume over moveTime seconds; an unknown master is ignored.
		/// </summary>
		public static void SetMasterVolume(string masterName, float volume, float moveTime)
		{
			Fader master;
			if (masterName != null && _masters.TryGetValue(masterName, out master)) {
				master.set(volume, moveTime);
				refreshVolumes();
			}
		}

		/// <summary>
		/// The volume that the master is set to (its target while it moves); 0 for an unknown master.
		/// </summary>
		public static float GetMasterVolume(string masterName)
		{
			Fader master;
			return (masterName != null && _masters.TryGetValue(masterName, out master)) ? master.target : 0f;
		}

		/// <summary>
		/// Lowers the category to targetVolume (a factor) over fadeTime seconds.
		/// </summary>
		public static void SetDucking(string categoryName, float targetVolume, float fadeTime)
		{
			Category category;
			if (categoryName != null && _categories.TryGetValue(categoryName, out category)) {
				category.ducking.set(targetVolume, fadeTime);
				refreshVolumes();
			}
		}

		/// <summary>
		/// Brings a ducked category back to full over fadeTime seconds.
		/// </summary>
		public static void ResetDucking(string categoryName, float fadeTime)
		{
			SetDucking(categoryName, 1f, fadeTime);
		}

		//---------------------------------------------------------
		// 内部処理
		//---------------------------------------------------------
		/// <summary>
		/// A frame: moves every fade, ends the instances that finished or faded out, pauses those
		/// that faded to their pause.
		/// </summary>
		internal static void update(float dt)
		{
			foreach (Fader m in _masters.Values) {
				m.step(dt);
			}
			foreach (Category c in _categories.Values) {
				c.ducking.step(dt);
			}
			for (int i = _instances.Count - 1; i >= 0; --i) {
				Instance inst = _instances[i];
				inst.volume.step(dt);
				bool faded = inst.fade.step(dt);
				if (inst.status == AudioDefine.INSTANCE_STATUS.PAUSE) {
					continue;
				}
				if ((inst.status == AudioDefine.INSTANCE_STATUS.STOP && faded) || !inst.source.isPlaying) {
					end(inst);
					continue;
				}
				if (inst.pausing && faded) {
					pause(inst);
				}
				inst.source.volume = volumeOf(inst);
			}
		}

		private static void pause(Instance inst)
		{
			inst.pausing = false;
			inst.status = AudioDefine.INSTANCE_STATUS.PAUSE;
			inst.source.Pause();
		}

		private static void end(Instance inst)
		{
			inst.source.Stop();
			inst.source.clip = null;
			_instances.Remove(inst);
			_freeSources.Push(inst.source);
		}

		private static void refreshVolumes()
		{
			foreach (Instance inst in _instances) {
				inst.source.volume = volumeOf(inst);
			}
		}

		/// <summary>
		/// label x category x ducking x master x the instance's own volume and fade.
		/// </summary>
		private static float volumeOf(Instance inst)
		{
			float v = inst.label.row.volume * inst.volume.value * inst.fade.value;
			if (inst.category != null) {
				Fader master;
				v *= inst.category.row.volume * inst.category.ducking.value;
				if (inst.category.row.master != null && _masters.TryGetValue(inst.category.row.master, out master)) {
					v *= master.value;
				}
			}
			return Mathf.Clamp01(v);
		}

		/// <summary>
		/// The mixer group named after the category's master, else the mixer's "Master" group.
		/// </summary>
		private static AudioMixerGroup findGroup(Category category)
		{
			if (_mixer == null) {
				return null;
			}
			AudioMixerGroup[] groups = _mixer.FindMatchingGroups((category != null) ? category.row.master : "Master");
			if (groups.Length == 0) {
				groups = _mixer.FindMatchingGroups("Master");
			}
			return (groups.Length > 0) ? groups[0] : null;
		}

		private static Instance find(int instanceId)
		{
			return _instances.Find(x => x.id == instanceId);
		}

		private static int nextId()
		{
			_lastId = (_lastId == int.MaxValue) ? 1 : _lastId + 1;
			return _lastId;
		}
	}

	//---------------------------------------------------------
	/// <summary>
	/// Advances the library's fades and instances each frame, on unscaled time.
	/// </summary>
	//---------------------------------------------------------
	internal class AudioRunner : MonoBehaviour
	{
		private void Update()
		{
			AudioManager.update(Time.unscaledDeltaTime);
		}
	}
}
