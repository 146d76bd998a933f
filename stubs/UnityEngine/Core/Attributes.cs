// Stand-in for the engine's script attributes (serialization, inspector, menus) and the Serialization/Assertions namespaces.
using System;

namespace UnityEngine {
	/// <summary>Serializes a non-public field (the placeholders and the asset loader honour it).</summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public sealed class SerializeField : Attribute {
	}

	public abstract class PropertyAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TooltipAttribute : PropertyAttribute {
		public readonly string tooltip;

		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute {
		public readonly string header;

		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute {
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max) {
			this.min = min;
			this.max = max;
		}
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class CreateAssetMenuAttribute : Attribute {
		public string menuName { get; set; }
		public string fileName { get; set; }
		public int order { get; set; }
	}

	/// <summary>AddComponent adds the required components first.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		/// <summary>
		/// Only the one-type constructor exists in this stub; Unity also takes two or three types,
		/// filling m_Type1 and m_Type2.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute {
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute {
		public string componentMenu { get; }

		public AddComponentMenu(string menuName) { componentMenu = menuName; }
	}
}

namespace UnityEngine.Serialization {
	/// <summary>The field's earlier name in saved data.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
	public class FormerlySerializedAsAttribute : Attribute {
		public string oldName { get; }

		public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
	}
}

namespace UnityEngine.Assertions {
	/// <summary>Thrown by a failed engine assertion.</summary>
	public class AssertionException : Exception {
		public AssertionException(string message, string userMessage) : base(message + (userMessage != null ? "\n" + userMessage : "")) {
		}
	}
}
