// Stand-in for Unity's UnityEngine (the engine is not here): GameObject and Transform (2D: rotation about z only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool self = true, prefab, dontDestroy;

		public int layer;

		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			Engine.objects.Add(this);
		}

		public bool activeSelf
		{
			get { return self; }
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		// False for destroyed objects and for everything under a prefab (Engine.NewPrefab).
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed) return false;
				Transform t = transform;
				while (true) {
					if (!t.gameObject.self) return false;
					if (t.parentT == null) return !t.gameObject.prefab;
					t = t.parentT;
				}
			}
		}

		internal bool InScene
		{
			get { return !destroyed && !transform.root.gameObject.prefab; }
		}

		public void SetActive(bool value)
		{
			// A destroyed object ignores SetActive here; in Unity, calling it on a destroyed
			// GameObject throws MissingReferenceException.
			if (self == value || destroyed) return;
			bool was = activeInHierarchy;
			self = value;
			if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (activeInHierarchy) c.Wake();
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) {
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		// This object, then its active children depth-first.
		public T GetComponentInChildren<T>()
		{
			Component c = FindInChildren(this, typeof(T));
			return (T)(object)c;
		}

		static Component FindInChildren(GameObject go, Type type)
		{
			Component c = go.GetComponent(type);
			if ((object)c != null) return c;
			foreach (Transform child in go.transform.children) {
				if (!child.gameObject.self || child.gameObject.destroyed) continue;
				c = FindInChildren(child.gameObject, type);
				if ((object)c != null) return c;
			}
			return null;
		}

		// Calls methodName on every script of this (active) object; a parameterless method is called even when a value is passed.
		public void SendMessage(string methodName, object value = null)
		{
			if (!activeInHierarchy) return;
			foreach (Component c in components.ToArray()) {
				if (c.destroyed || !(c is MonoBehaviour)) continue;
				MethodInfo best = null;
				foreach (MethodInfo m in Engine.Methods(c.GetType(), methodName)) {
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) {
						best = m;
						break;
					}
					if (best == null) best = m;
				}
				// A name that no script on the object answers is skipped silently here, while
				// Unity's default SendMessageOptions.RequireReceiver logs an error when nothing
				// receives the message.
				if (best == null) continue;
				object[] args = null;
				if (best.GetParameters().Length == 1) {
					Type pt = best.GetParameters()[0].ParameterType;
					args = new object[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
				}
				Engine.Invoke(c, best, args);
			}
		}
	}

	public sealed class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		Vector3 lp, ls = Vector3.one, le;

		public Vector3 localPosition
		{
			get { return lp; }
			set { lp = value; }
		}

		public Vector3 localScale
		{
			get { return ls; }
			set { ls = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return le; }
			set { le = new Vector3(Mathf.Repeat(value.x, 360f), Mathf.Repeat(value.y, 360f), Mathf.Repeat(value.z, 360f)); }
		}

		public Vector3 position
		{
			get { return parentT == null ? lp : parentT.TransformPoint(lp); }
			set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}

		internal Vector3 lossyScale
		{
			get
			{
				Vector3 s = ls;
				for (Transform t = parentT; t != null; t = t.parentT) s = new Vector3(s.x * t.ls.x, s.y * t.ls.y, s.z * t.ls.z);
				return s;
			}
		}

		float WorldAngle
		{
			get { return (parentT == null ? 0f : parentT.WorldAngle) + le.z; }
		}

		Vector3 TransformPoint(Vector3 p)
		{
			float a = WorldAngle * Mathf.Deg2Rad, c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			Vector3 l = lossyScale;
			float x = p.x * l.x, y = p.y * l.y;
			return position + new Vector3(x * c - y * s, x * s + y * c, p.z * l.z);
		}

		Vector3 InverseTransformPoint(Vector3 p)
		{
			float a = -WorldAngle * Mathf.Deg2Rad, c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			Vector3 d = p - position, l = lossyScale;
			float x = d.x * c - d.y * s, y = d.x * s + d.y * c;
			return new Vector3(l.x == 0 ? 0 : x / l.x, l.y == 0 ? 0 : y / l.y, l.z == 0 ? 0 : d.z / l.z);
		}

		// Keeps the world position, as Unity does.
		public Transform parent
		{
			get { return parentT; }
			set
			{
				if (ReferenceEquals(value, parentT)) return;
				for (Transform t = value; t != null; t = t.parentT) if (ReferenceEquals(t, this)) return;
				Vector3 world = position;
				bool was = gameObject.activeInHierarchy;
				SetParentKeepLocal(value);
				position = world;
				if (was != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, !was);
			}
		}

		internal void SetParentKeepLocal(Transform p)
		{
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
		}

		public Transform root
		{
			get { return parentT == null ? this : parentT.root; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		// A direct child by name, or a path "a/b".
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) {
					if (c.gameObject.name == part) {
						next = c;
						break;
					}
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public void Rotate(Vector3 eulerAngles)
		{
			localEulerAngles = le + eulerAngles;
		}

		public void Rotate(float x, float y, float z)
		{
			Rotate(new Vector3(x, y, z));
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}
	}
}
