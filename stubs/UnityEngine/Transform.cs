// Stand-in for the Unity engine API: Transform hierarchy, RectTransform, RectTransformUtility.
// Positions ignore rotation: a world position is the parent's position plus the scaled local position.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's transform tree: world values are built from the parent chain and the local
	/// values.
	/// </summary>
	public class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 _localPosition;
		Vector3 _localScale = Vector3.one;
		Quaternion _localRotation = Quaternion.identity;

		public Transform parent { get { return _parent; } set { SetParent(value); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }

		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }

		public Vector3 lossyScale
		{
			get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, _localPosition); }
			set { _localPosition = _parent == null ? value : Divide(value - _parent.position, _parent.lossyScale); }
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, _parent)) return;
			var world = position;
			var worldScale = lossyScale;
			GameObject.ChangeActive(gameObject, () =>
			{
				if (_parent != null) _parent.children.Remove(this);
				_parent = parent;
				if (parent != null) parent.children.Add(this);
			});
			// Unity also keeps the world rotation here, but this code leaves the local rotation as
			// it was, so the world rotation follows the new parent.
			if (!worldPositionStays) return;
			position = world;
			_localScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
		}

		public void SetAsLastSibling()
		{
			if (_parent == null) return;
			_parent.children.Remove(this);
			_parent.children.Add(this);
		}

		// Under a zero scale there is no inverse: that component is kept as it is.
		static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z)); }
		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		internal virtual void CopyLocal(Transform src)
		{
			_localPosition = src._localPosition;
			_localScale = src._localScale;
			_localRotation = src._localRotation;
		}

		// Takes the place of another transform of the same object (AddComponent<RectTransform>).
		internal void TakeOver(Transform old)
		{
			CopyLocal(old);
			_parent = old._parent;
			if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
			children.AddRange(old.children);
			foreach (var c in children) c._parent = this;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector2 sizeDelta { get; set; }

		internal override void CopyLocal(Transform src)
		{
			base.CopyLocal(src);
			if (src is RectTransform r) sizeDelta = r.sizeDelta;
		}
	}

	public static class RectTransformUtility
	{
		// Screen-space overlay canvas: the point less the rect's position, divided by its scale.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			// The camera is ignored and the result is always true, whereas Unity uses the camera
			// for a camera-space canvas and returns false when the point cannot be mapped onto the
			// rectangle.
			var p = rect.position;
			var s = rect.lossyScale;
			localPoint = new Vector2((screenPoint.x - p.x) / s.x, (screenPoint.y - p.y) / s.y);
			return true;
		}
	}
}
