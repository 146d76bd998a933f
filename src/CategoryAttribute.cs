using System;

/// <summary>
/// The heading that a definition table's values are grouped under.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class CategoryAttribute : Attribute {
	private string _category;

	public CategoryAttribute(string category) {
		_category = category;
	}

	public string category {
		get {
			return _category;
		}
	}
}
