// Stand-in for the Unity engine API: Object, Component, Behaviour, MonoBehaviour, ScriptableObject
// and the lifecycle messages the engine sends to scripts by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's base objects: ids come from one shared counter, and Destroy queues the
	/// object on the host. Lifecycle messages are found by reflection once per type and name and
	/// then cached, a missing method being cached as null.
	/// </summary>
	public class Object
	{
		static int _nextId;
		int _id = ++_nextId;
		string _name = "";
		internal bool destroyed;

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return _name; }
		internal virtual void SetName(string value) { _name = value; }

		public int GetInstanceID() { return _id; }
		internal void NewId() { _id = ++_nextId; }

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original);
		}

		public static void Destroy(Object obj)
		{
			if ((object)obj != null)
				EngineHost.pendingDestroy.Add(obj);
		}

		// Objects are never unloaded between scenes here, so there is nothing to keep.
		public static void DontDestroyOnLoad(Object target) { }

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		internal override string GetName() { return go.name; }
		internal override void SetName(string value) { go.name = value; }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				var mb = this as MonoBehaviour;
				if (mb == null || !mb.awoken || !go.activeInHierarchy) return;
				mb.Send(value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				EngineHost.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Begin(this, routine);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			var m = Messages.Find(GetType(), methodName);
			return StartCoroutine((IEnumerator)m.Invoke(this, null));
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (var c in EngineHost.coroutines)
				if (ReferenceEquals(c.owner, this)) c.done = true;
		}

		// Sends a lifecycle message; returns the method's result.
		internal object Send(string message)
		{
			var m = Messages.Find(GetType(), message);
			if (m == null) return null;
			try { return m.Invoke(this, null); }
			catch (TargetInvocationException e) { EngineHost.LogException(e.InnerException); }
			return null;
		}

		internal void Awaken()
		{
			if (awoken) return;
			awoken = true;
			Send("Awake");
		}
	}

	// Finds the parameterless message methods (public or private, also on base classes) by name.
	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type type, string name)
		{
			MethodInfo m;
			if (cache.TryGetValue((type, name), out m)) return m;
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) break;
			}
			cache[(type, name)] = m;
			return m;
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Only the constructor runs here, a nonpublic one too, whereas Unity also sends Awake and
		/// OnEnable to a ScriptableObject made this way.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
	}
}
