// Stand-in for the engine's JsonUtility: serialized fields to and from JSON by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// JSON of an object's serialized fields: public fields and [SerializeField] non-public ones, not
	/// static, readonly or [NonSerialized]; nested [Serializable] classes and structs, arrays, List&lt;T&gt;,
	/// enums as ints; engine objects are written as {"instanceID": id} and left as they are when read.
	/// </summary>
	public static class JsonUtility
	{
		private const int MAX_DEPTH = 10;
		private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

		//---------------------------------------------------------------------------
		// public API
		//---------------------------------------------------------------------------
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) { return ""; }
			MemoryStream ms = new MemoryStream();
			JsonWriterOptions opt = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, SkipValidation = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			// Any object is written here, engine objects too, while Unity's ToJson throws an
			// ArgumentException for engine types other than MonoBehaviour and ScriptableObject.
			using (Utf8JsonWriter w = new Utf8JsonWriter(ms, opt)) {
				writeObject(w, obj, 0);
			}
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) { return type.IsValueType ? Activator.CreateInstance(type) : null; }
			if (typeof(Object).IsAssignableFrom(type)) {
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			}
			object obj = Activator.CreateInstance(type, true);
			FromJsonOverwrite(json, obj);
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			// Null or empty json makes JsonDocument.Parse throw here, while Unity's
			// FromJsonOverwrite returns and leaves the object as it was; malformed JSON throws
			// System.Text.Json's JsonException, not Unity's ArgumentException "JSON parse error".
			using (JsonDocument doc = JsonDocument.Parse(json)) {
				// The target is not checked: Unity throws ArgumentNullException for a null one and
				// ArgumentException for engine types other than MonoBehaviour and
				// ScriptableObject, while this stub fills the fields of any object.
				fill(objectToOverwrite, doc.RootElement);
			}
		}

		//---------------------------------------------------------------------------
		// reading
		//---------------------------------------------------------------------------
		/// <summary>
		/// Sets each serialized field named in the JSON object; on the stand-in's own types a writable
		/// public property of that name is set too, since they keep their state in properties. Engine
		/// object fields are set by <paramref name="refs"/> (from their JSON value) when given, else kept.
		/// </summary>
		internal static void fill(object target, JsonElement json, Func<JsonElement, Type, Object> refs = null, int depth = 0)
		{
			if (json.ValueKind != JsonValueKind.Object) { return; }
			Type type = target.GetType();
			foreach (JsonProperty p in json.EnumerateObject()) {
				FieldInfo f = Array.Find(serializedFields(type), x => x.Name == p.Name);
				if (f != null) {
					f.SetValue(target, read(p.Value, f.FieldType, f.GetValue(target), refs, depth));
					continue;
				}
				PropertyInfo pi = Array.Find(type.GetProperties(BindingFlags.Public | BindingFlags.Instance), x => x.Name == p.Name);
				if (pi != null && pi.CanWrite && pi.GetIndexParameters().Length == 0 && pi.DeclaringType.Assembly == typeof(JsonUtility).Assembly) {
					pi.SetValue(target, read(p.Value, pi.PropertyType, pi.CanRead ? pi.GetValue(target) : null, refs, depth));
				}
			}
		}

		private static object read(JsonElement v, Type t, object current, Func<JsonElement, Type, Object> refs, int depth)
		{
			if (t == typeof(string)) { return v.ValueKind == JsonValueKind.String ? v.GetString() : (v.ValueKind == JsonValueKind.Null ? "" : v.GetRawText()); }
			if (t == typeof(bool)) { return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0); }
			if (t.IsEnum) {
				return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			}
			if (t == typeof(char)) { return v.ValueKind == JsonValueKind.String ? (v.GetString() + "\0")[0] : (char)v.GetInt32(); }
			if (t.IsPrimitive) {
				if (v.ValueKind != JsonValueKind.Number) { return current; }
				long l;
				if (v.TryGetInt64(out l)) { return Convert.ChangeType(l, t, CultureInfo.InvariantCulture); }
				return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
			}
			if (typeof(Object).IsAssignableFrom(t)) { return refs != null && v.ValueKind != JsonValueKind.Null ? refs(v, t) ?? current : current; }
			Type elem = elementType(t);
			if (elem != null) {
				if (v.ValueKind != JsonValueKind.Array) { return current; }
				IList list = t.IsArray ? (IList)Array.CreateInstance(elem, v.GetArrayLength()) : (IList)Activator.CreateInstance(t);
				int i = 0;
				foreach (JsonElement e in v.EnumerateArray()) {
					object item = read(e, elem, null, refs, depth);
					if (t.IsArray) { list[i++] = item; } else { list.Add(item); }
				}
				return list;
			}
			if (v.ValueKind != JsonValueKind.Object || depth >= MAX_DEPTH || !isSerializable(t)) { return current; }
			object obj = current ?? Activator.CreateInstance(t, true);
			fill(obj, v, refs, depth + 1);
			return obj;
		}

		/// <summary>
		/// Gives the null serialized fields the values that the engine's deserializer leaves: "" for
		/// strings, empty arrays and lists, new instances of serializable classes (also in arrays).
		/// </summary>
		internal static void complete(object target, int depth = 0)
		{
			foreach (FieldInfo f in serializedFields(target.GetType())) {
				Type t = f.FieldType, elem = elementType(t);
				object v = f.GetValue(target);
				if (t == typeof(string)) { if (v == null) { f.SetValue(target, ""); } }
				else if (elem != null) {
					IList list = (IList)v ?? (t.IsArray ? (IList)Array.CreateInstance(elem, 0) : (IList)Activator.CreateInstance(t));
					if (isSerializable(elem) && depth < MAX_DEPTH) {
						for (int i = 0; i < list.Count; i++) { object e = list[i] ?? Activator.CreateInstance(elem, true); complete(e, depth + 1); list[i] = e; }
					}
					f.SetValue(target, list);
				}
				else if (isSerializable(t) && depth < MAX_DEPTH) {
					v = v ?? Activator.CreateInstance(t, true);
					complete(v, depth + 1);
					f.SetValue(target, v);
				}
			}
		}

		//---------------------------------------------------------------------------
		// writing
		//---------------------------------------------------------------------------
		private static void writeObject(Utf8JsonWriter w, object obj, int depth)
		{
			w.WriteStartObject();
			foreach (FieldInfo f in serializedFields(obj.GetType())) {
				if (depth >= MAX_DEPTH && !f.FieldType.IsPrimitive && f.FieldType != typeof(string) && !f.FieldType.IsEnum) { continue; }
				w.WritePropertyName(f.Name);
				writeValue(w, f.GetValue(obj), f.FieldType, depth);
			}
			w.WriteEndObject();
		}

		private static void writeValue(Utf8JsonWriter w, object val, Type t, int depth)
		{
			if (t == typeof(string)) { w.WriteStringValue((string)val ?? ""); }
			else if (t == typeof(bool)) { w.WriteBooleanValue((bool)val); }
			else if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(val)); }
			else if (t == typeof(float) || t == typeof(double)) {
				string s = t == typeof(float) ? ((float)val).ToString("R", CultureInfo.InvariantCulture) : ((double)val).ToString("R", CultureInfo.InvariantCulture);
				if (s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0) { s += ".0"; }
				w.WriteRawValue(s, true);
			}
			else if (t == typeof(char)) { w.WriteNumberValue((int)(char)val); }
			else if (t.IsPrimitive) { w.WriteRawValue(Convert.ToString(val, CultureInfo.InvariantCulture), true); }
			else if (typeof(Object).IsAssignableFrom(t)) {
				Object o = val as Object;
				w.WriteStartObject();
				w.WriteNumber("instanceID", o != null ? o.GetInstanceID() : 0);
				w.WriteEndObject();
			}
			else if (elementType(t) != null) {
				w.WriteStartArray();
				if (val != null) { foreach (object e in (IEnumerable)val) { writeValue(w, e, elementType(t), depth); } }
				w.WriteEndArray();
			}
			else { writeObject(w, val ?? Activator.CreateInstance(t, true), depth + 1); }
		}

		//---------------------------------------------------------------------------
		// field rules
		//---------------------------------------------------------------------------
		/// <summary>Serialized fields of the type, base classes first.</summary>
		internal static FieldInfo[] serializedFields(Type type)
		{
			FieldInfo[] result;
			if (_fields.TryGetValue(type, out result)) { return result; }
			List<FieldInfo> list = new List<FieldInfo>();
			Stack<Type> chain = new Stack<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) { chain.Push(t); }
			while (chain.Count > 0) {
				foreach (FieldInfo f in chain.Pop().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) { continue; }
					if (!f.IsPublic && !hasAttribute(f, "SerializeField")) { continue; }
					if (!isFieldType(f.FieldType)) { continue; }
					list.Add(f);
				}
			}
			result = list.ToArray();
			_fields[type] = result;
			return result;
		}

		private static bool hasAttribute(FieldInfo f, string name)
		{
			foreach (object a in f.GetCustomAttributes(true)) { if (a.GetType().Name == name) { return true; } }
			return false;
		}

		private static bool isFieldType(Type t)
		{
			Type elem = elementType(t);
			if (elem != null) { return elementType(elem) == null && isFieldType(elem); }
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || isSerializable(t);
		}

		/// <summary>A [Serializable] non-abstract class or struct outside the base library.</summary>
		private static bool isSerializable(Type t)
		{
			return !t.IsAbstract && !t.IsInterface && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly;
		}

		/// <summary>The element type of a one-dimensional array or List&lt;T&gt;, else null.</summary>
		private static Type elementType(Type t)
		{
			if (t.IsArray) { return t.GetArrayRank() == 1 ? t.GetElementType() : null; }
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		}
	}
}
