// Stand-in for the engine's AudioMixer, groups and snapshots: exposed values kept, no mixing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	/// <summary>A mixer: exposed float parameters by name, a "Master" group and a "Snapshot" snapshot as every mixer has.</summary>
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> _values = new Dictionary<string, float>();
		AudioMixerGroup[] _groups;
		AudioMixerSnapshot[] _snapshots;
		AudioMixerSnapshot _current;

		public AudioMixer() { }

		AudioMixerGroup[] groups { get { return _groups ?? (_groups = new[] { new AudioMixerGroup { name = "Master", audioMixer = this } }); } }
		AudioMixerSnapshot[] snapshots { get { return _snapshots ?? (_snapshots = new[] { new AudioMixerSnapshot { name = "Snapshot", audioMixer = this } }); } }

		public bool SetFloat(string name, float value) { _values[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return _values.TryGetValue(name, out value); }
		public bool ClearFloat(string name) { return _values.Remove(name); }

		/// <summary>The groups whose name contains subPath (case-insensitive).</summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			return Array.FindAll(groups, g => g.name.IndexOf(subPath ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
		}
		public AudioMixerSnapshot FindSnapshot(string name) { return Array.Find(snapshots, s => s.name == name); }

		/// <summary>Keeps the snapshot with the largest weight as the current one (no blending).</summary>
		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
		{
			int best = -1;
			for (int i = 0; i < snapshots.Length && i < weights.Length; ++i) { if (best < 0 || weights[i] > weights[best]) { best = i; } }
			if (best >= 0) { _current = snapshots[best]; }
		}
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixerGroup() { }
		public AudioMixer audioMixer { get; internal set; }
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixerSnapshot() { }
		public AudioMixer audioMixer { get; internal set; }
		public void TransitionTo(float timeToReach) { audioMixer.TransitionToSnapshots(new[] { this }, new[] { 1f }, timeToReach); }
	}
}
