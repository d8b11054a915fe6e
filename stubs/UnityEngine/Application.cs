// Stand-in for the Unity engine API: Application, RuntimePlatform, SystemInfo, Time, Debug, Input, KeyCode,
// PlayerPrefs, Resources and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, IPhonePlayer, Android, LinuxPlayer }

	public static class Application
	{
		/// <summary>
		/// Defaults to the working directory; in Unity it is a per-application folder that the
		/// platform chooses, and scripts cannot set it.
		/// </summary>
		public static string persistentDataPath { get; internal set; } = Directory.GetCurrentDirectory();
		public static string dataPath { get; internal set; } = Directory.GetCurrentDirectory();
		/// <summary>
		/// This is always dataPath/StreamingAssets, whatever the platform. Unity gives that form on
		/// desktop players but a different one on Android, where the files stay inside the package.
		/// </summary>
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		/// <summary>
		/// LinuxPlayer unless the host sets another value; Unity reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
	}

	public static class SystemInfo
	{
		/// <summary>
		/// The machine's name, not the hardware model that Unity reports.
		/// </summary>
		public static string deviceModel { get; internal set; } = Environment.MachineName;
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get { return EngineHost.frameCount; } }
	}

	// The engine's console: messages go to standard error.
	public static class Debug
	{
		public static void LogException(Exception exception) { EngineHost.LogException(exception); }
	}

	public enum KeyCode { G, R, S, Z, UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, LeftCommand, RightCommand }

	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) { return held.Contains(key) || downThisFrame.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return downThisFrame.Contains(key); }
	}

	// Kept as a JSON file of strings under persistentDataPath, written on each change.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> _values;
		static string _file;

		static Dictionary<string, string> Values()
		{
			var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
			if (_values == null || file != _file)
			{
				_file = file;
				_values = File.Exists(file)
					? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
					: new Dictionary<string, string>();
			}
			return _values;
		}

		static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			File.WriteAllText(_file, JsonConvert.SerializeObject(_values));
		}

		public static bool HasKey(string key) { return Values().ContainsKey(key); }

		public static string GetString(string key)
		{
			string v;
			return Values().TryGetValue(key, out v) ? v : "";
		}

		public static void SetString(string key, string value)
		{
			Values()[key] = value;
			Save();
		}

		public static void DeleteKey(string key)
		{
			if (Values().Remove(key)) Save();
		}

		internal static void Forget() { _values = null; }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

		// What the host registered under the path (the engine's prefabs are not written here).
		public static Object Load(string path)
		{
			Object obj;
			return registered.TryGetValue(path, out obj) ? obj : null;
		}

		// Data assets: dataPath/Resources/<path>/*.json read with JsonUtility, in file name order.
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var result = new List<T>();
			var folder = Path.Combine(Application.dataPath, "Resources", path);
			if (Directory.Exists(folder))
			{
				var files = Directory.GetFiles(folder, "*.json");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (var file in files)
				{
					var asset = ScriptableObject.CreateInstance(typeof(T));
					JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
					asset.name = Path.GetFileNameWithoutExtension(file);
					result.Add((T)(Object)asset);
				}
			}
			return result.ToArray();
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	// AddComponent adds the required component first when the object lacks it.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
