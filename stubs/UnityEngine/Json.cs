// Stand-in for the Unity engine API: JsonUtility, on Newtonsoft.Json with the engine's rules:
// public and [SerializeField] fields of serializable types (no properties, no [NonSerialized]);
// arrays and lists (byte[] too) as JSON arrays; enums as numbers; compact output.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver { IgnoreSerializableAttribute = true, IgnoreSerializableInterface = true },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Converters = { new ByteArrayConverter() },
			Formatting = Formatting.None,
		};

		public static string ToJson(object obj)
		{
			return obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
		}

		public static T FromJson<T>(string json)
		{
			// Any type is created here, even one derived from Object. Unity's FromJson refuses
			// those types and fills them only through FromJsonOverwrite.
			object obj = Activator.CreateInstance(typeof(T), true);
			FromJsonOverwrite(json, obj);
			return (T)obj;
		}

		// Fields absent from the JSON keep their values.
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			JsonConvert.PopulateObject(json, objectToOverwrite, settings);
		}

		// Whether the engine serializes this field (also what Instantiate copies).
		internal static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
				&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType);
		}

		internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			Type element = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
			if (element != null) return !element.IsArray && !IsList(element) && SerializableType(element);
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
		}

		class FieldResolver : DefaultContractResolver
		{
			/// <summary>
			/// No depth limit applies here; Unity stops nesting serializable classes after ten
			/// levels and warns.
			/// </summary>
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var members = new List<MemberInfo>();
				for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
				{
					int at = 0;
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (IsSerialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType))
							members.Insert(at++, f);
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.PropertyName = member.Name;
				p.Readable = p.Writable = true;
				p.Ignored = false;
				p.ValueProvider = new NonNullValues(p.ValueProvider, p.PropertyType);
				return p;
			}
		}

		// The engine writes no nulls: a null string is "", a null array or list is empty, a null
		// serializable object is written with its defaults.
		class NonNullValues : IValueProvider
		{
			readonly IValueProvider _inner;
			readonly Type _type;
			public NonNullValues(IValueProvider inner, Type type) { _inner = inner; _type = type; }

			public object GetValue(object target)
			{
				var v = _inner.GetValue(target);
				if (v != null) return v;
				if (_type == typeof(string)) return "";
				if (_type.IsArray) return Array.CreateInstance(_type.GetElementType(), 0);
				return Activator.CreateInstance(_type, true);
			}

			public void SetValue(object target, object value) { _inner.SetValue(target, value); }
		}

		class ByteArrayConverter : JsonConverter<byte[]>
		{
			public override void WriteJson(JsonWriter writer, byte[] value, JsonSerializer serializer)
			{
				writer.WriteStartArray();
				foreach (var b in value) writer.WriteValue((int)b);
				writer.WriteEndArray();
			}

			public override byte[] ReadJson(JsonReader reader, Type objectType, byte[] existingValue, bool hasExistingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null) return new byte[0];
				var array = JArray.Load(reader);
				var bytes = new byte[array.Count];
				for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(int)array[i];
				return bytes;
			}
		}
	}
}
