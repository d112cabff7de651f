// Engine stand-in: Unity's JsonUtility, built on System.Text.Json. Like Unity's serializer it reads and
// writes fields only (public ones and [SerializeField] ones, not [NonSerialized]) of [Serializable]
// classes, structs and scripts; Object references, properties, dictionaries and delegates are skipped;
// enums are numbers; FromJsonOverwrite keeps the fields the JSON does not name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static string ToJson(object obj) => ToJson(obj, false);

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			Type t = obj.GetType();
			if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray || obj is IList)
				throw new ArgumentException("JSON must represent an object type.");
			var stream = new MemoryStream();
			using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
				WriteObject(w, obj, 0);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		public static T FromJson<T>(string json)
		{
			if (typeof(Object).IsAssignableFrom(typeof(T)))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
			if (string.IsNullOrEmpty(json)) return default;
			object obj = Activator.CreateInstance(typeof(T), true);
			using (JsonDocument doc = JsonDocument.Parse(json))
				obj = ReadObject(doc.RootElement, typeof(T), obj, 0);
			return (T)obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			if (string.IsNullOrEmpty(json)) return;
			using (JsonDocument doc = JsonDocument.Parse(json))
				ReadObject(doc.RootElement, objectToOverwrite.GetType(), objectToOverwrite, 0);
		}

		// ---- which fields ----

		static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object), typeof(ValueType) };

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			var chain = new List<Type>();
			for (Type t = type; t != null && Array.IndexOf(engineBases, t) < 0; t = t.BaseType) chain.Insert(0, t);
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Supported(f.FieldType, 0))
						yield return f;
		}

		static Type ElementType(Type t) =>
			t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		static bool Supported(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			// In this stub, a field that references a UnityEngine.Object is skipped entirely.
			// Unity's JsonUtility writes such a reference as an object holding the referenced
			// object's instanceID.
			if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsAbstract || t.IsInterface) return false;
			Type e = ElementType(t);
			if (e != null) return depth == 0 && (t.IsArray ? t.GetArrayRank() == 1 : true) && Supported(e, 1);
			if (t.IsGenericType) return false;
			return t.IsValueType || t.IsSerializable;
		}

		// ---- writing ----

		static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			w.WriteStartObject();
			if (depth < 10)
				foreach (FieldInfo f in Fields(obj.GetType()))
				{
					w.WritePropertyName(f.Name);
					WriteValue(w, f.FieldType, f.GetValue(obj), depth + 1);
				}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
		{
			if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
			if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
			switch (v)
			{
				case bool b: w.WriteBooleanValue(b); return;
				case float f: w.WriteNumberValue(f); return;
				case double d: w.WriteNumberValue(d); return;
				case decimal m: w.WriteNumberValue(m); return;
				case char c: w.WriteNumberValue(c); return;
				case ulong u: w.WriteNumberValue(u); return;
			}
			if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
			Type e = ElementType(t);
			if (e != null)
			{
				w.WriteStartArray();
				if (v != null) foreach (object item in (IEnumerable)v) WriteValue(w, e, item, depth);
				w.WriteEndArray();
				return;
			}
			if (v == null) v = Activator.CreateInstance(t, true);
			WriteObject(w, v, depth);
		}

		// ---- reading ----

		static object ReadObject(JsonElement el, Type type, object target, int depth)
		{
			if (el.ValueKind != JsonValueKind.Object) return target;
			foreach (FieldInfo f in Fields(type))
				if (el.TryGetProperty(f.Name, out JsonElement value))
					f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target), depth + 1));
			return target;
		}

		static object ReadValue(JsonElement el, Type t, object current, int depth)
		{
			try
			{
				if (t == typeof(string)) return el.ValueKind == JsonValueKind.String ? el.GetString() : el.ValueKind == JsonValueKind.Null ? "" : el.GetRawText();
				if (t == typeof(bool)) return el.ValueKind == JsonValueKind.True || el.ValueKind == JsonValueKind.False ? el.GetBoolean() : current;
				if (t.IsEnum)
				{
					if (el.ValueKind == JsonValueKind.Number) return Enum.ToObject(t, el.GetInt64());
					return el.ValueKind == JsonValueKind.String && Enum.TryParse(t, el.GetString(), out object parsed) ? parsed : current;
				}
				if (t.IsPrimitive || t == typeof(decimal))
				{
					if (el.ValueKind != JsonValueKind.Number) return current;
					if (t == typeof(float)) return (float)el.GetDouble();
					if (t == typeof(double)) return el.GetDouble();
					if (t == typeof(decimal)) return el.GetDecimal();
					if (t == typeof(ulong)) return el.GetUInt64();
					if (t == typeof(char)) return (char)el.GetInt32();
					return Convert.ChangeType(el.TryGetInt64(out long l) ? l : (long)el.GetDouble(), t);
				}
				Type e = ElementType(t);
				if (e != null)
				{
					if (el.ValueKind != JsonValueKind.Array) return current;
					var items = new List<object>();
					foreach (JsonElement item in el.EnumerateArray())
						items.Add(ReadValue(item, e, e.IsValueType ? Activator.CreateInstance(e) : e == typeof(string) ? "" : null, depth));
					if (t.IsArray)
					{
						Array a = Array.CreateInstance(e, items.Count);
						for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
						return a;
					}
					var list = (IList)Activator.CreateInstance(t);
					foreach (object item in items) list.Add(item);
					return list;
				}
				if (el.ValueKind != JsonValueKind.Object) return current ?? Activator.CreateInstance(t, true);
				return ReadObject(el, t, current ?? Activator.CreateInstance(t, true), depth);
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException)
			{
				return current;
			}
		}
	}
}
