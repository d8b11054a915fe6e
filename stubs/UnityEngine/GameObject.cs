// Stand-in for the Unity engine API: GameObject (components, activation) and Object.Instantiate's cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		Transform _transform;
		internal bool _activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			_transform = new Transform();
			Attach(_transform);
			EngineHost.objects.Add(this);
		}

		// The first active object of that name.
		public static GameObject Find(string name)
		{
			// Matches the whole name only; Unity also accepts a hierarchy path, such as a parent's
			// name, a slash and the child's name.
			foreach (var g in EngineHost.objects)
				if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}

		public Transform transform { get { return _transform; } }
		/// <summary>
		/// Any int is kept; Unity accepts only 0 to 31 and logs an error for other values.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			ChangeActive(this, () => _activeSelf = value);
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T t) return t;
			return default(T);
		}

		internal Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponentInParent<T>()
		{
			for (var t = _transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(_transform)) ReplaceTransform((Transform)Activator.CreateInstance(type, true));
				return _transform;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			var mb = c as MonoBehaviour;
			if (mb != null && activeInHierarchy)
			{
				mb.Awaken();
				if (mb.enabled && !mb.destroyed) mb.Send("OnEnable");
			}
			return c;
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		internal void ReplaceTransform(Transform t)
		{
			t.go = this;
			t.TakeOver(_transform);
			components[components.IndexOf(_transform)] = t;
			_transform = t;
		}

		internal void CollectTree(List<GameObject> list)
		{
			list.Add(this);
			foreach (var child in _transform.children) child.gameObject.CollectTree(list);
		}

		// Applies a change to the active state of a subtree and sends the messages for every
		// object whose activeInHierarchy changed.
		internal static void ChangeActive(GameObject root, Action change)
		{
			var tree = new List<GameObject>();
			root.CollectTree(tree);
			var before = new bool[tree.Count];
			for (int i = 0; i < tree.Count; i++) before[i] = tree[i].activeInHierarchy;
			change();
			for (int i = 0; i < tree.Count; i++)
				if (tree[i].activeInHierarchy != before[i]) tree[i].Activated(!before[i]);
		}

		internal void Activated(bool active)
		{
			foreach (var c in components.ToArray())
			{
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (active)
				{
					mb.Awaken();
					if (mb.enabled && !mb.destroyed) mb.Send("OnEnable");
				}
				else
				{
					if (mb.awoken && mb.enabled) mb.Send("OnDisable");
					mb.StopAllCoroutines();
				}
			}
		}

		// Destroys this object and its children now (the frame loop calls it at the end of the frame).
		internal void DestroyNow()
		{
			if (destroyed) return;
			var tree = new List<GameObject>();
			CollectTree(tree);
			if (activeInHierarchy)
				foreach (var g in tree)
					if (g.activeInHierarchy)
						foreach (var c in g.components.ToArray())
							if (c is MonoBehaviour mb && mb.awoken && mb.enabled) mb.Send("OnDisable");
			foreach (var g in tree)
			{
				foreach (var c in g.components.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						mb.StopAllCoroutines();
						if (mb.awoken) mb.Send("OnDestroy");
					}
					c.destroyed = true;
				}
				g.destroyed = true;
				EngineHost.objects.Remove(g);
			}
			if (_transform.parent != null) _transform.parent.children.Remove(_transform);
		}

		internal static void DestroyComponent(Component c)
		{
			// A Transform is skipped silently here; Unity logs an error and leaves it in place.
			if (c.destroyed || c is Transform) return;
			if (c is MonoBehaviour mb)
			{
				if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) mb.Send("OnDisable");
				mb.StopAllCoroutines();
				if (mb.awoken) mb.Send("OnDestroy");
			}
			c.gameObject.components.Remove(c);
			c.destroyed = true;
		}
	}

	// Object.Instantiate: copies a GameObject with its children and components. Component fields are
	// copied as the engine serializes them; references into the original's hierarchy point at the copies.
	static class Cloner
	{
		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = original as GameObject;
			if (original is Component) root = ((Component)original).gameObject;
			if (root == null)
			{
				// A plain memberwise copy, so arrays and lists stay shared with the original.
				// Unity copies a non-GameObject asset's serialized fields, as it does for
				// components.
				var copy = (Object)memberwiseClone.Invoke(original, null);
				copy.NewId();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var copyRoot = Build(root, null, map);
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields((Component)pair.Key, (Component)pair.Value, map);
			copyRoot.name = root.name + "(Clone)";
			var tree = new List<GameObject>();
			copyRoot.CollectTree(tree);
			foreach (var g in tree)
				if (g.activeInHierarchy) g.Activated(true);
			return (Object)map[original];
		}

		static GameObject Build(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var g = new GameObject(src.name);
			map[src] = g;
			g.layer = src.layer;
			g._activeSelf = src._activeSelf;
			if (src.transform.GetType() != typeof(Transform))
				g.ReplaceTransform((Transform)Activator.CreateInstance(src.transform.GetType(), true));
			g.transform.CopyLocal(src.transform);
			map[src.transform] = g.transform;
			if (parent != null)
			{
				g.transform._parent = parent;
				parent.children.Add(g.transform);
			}
			foreach (var c in src.components)
			{
				if (c is Transform) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(copy);
				map[c] = copy;
			}
			foreach (var child in src.transform.children) Build(child.gameObject, g.transform, map);
			return g;
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
			for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engineType ? f.IsDefined(typeof(NonSerializedAttribute), false) : !JsonUtility.IsSerialized(f)) continue;
					f.SetValue(dst, Map(f.GetValue(src), map));
				}
			}
		}

		static object Map(object v, Dictionary<object, object> map)
		{
			object mapped;
			if (v is Object)
				return map.TryGetValue(v, out mapped) ? mapped : v;
			if (v is Array a && a.Rank == 1)
			{
				var copy = (Array)a.Clone();
				for (int i = 0; i < a.Length; i++) copy.SetValue(Map(a.GetValue(i), map), i);
				return copy;
			}
			if (v is IList list && JsonUtility.IsList(v.GetType()))
			{
				var copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (var item in list) copy.Add(Map(item, map));
				return copy;
			}
			// Listeners added at run time are not copied.
			if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());
			return v;
		}
	}
}
