using System;
using UnityEngine;

/// <summary>
/// The display name of a definition field, shown in place of the field's own name.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LabelAttribute : PropertyAttribute {
	private string _label;

	public LabelAttribute(string label) {
		_label = label;
	}

	public string label {
		get {
			return _label;
		}
	}
}
