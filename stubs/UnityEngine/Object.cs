// Stand-in for Unity's UnityEngine (the engine is not here): Object, Component, Behaviour, MonoBehaviour, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		static bool IsNull(Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (other != null && (object)o == null) return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Unlike Unity, which writes the full type name with its namespace (for example "Cube
		/// (UnityEngine.GameObject)"), this stub writes the short type name, giving "Cube
		/// (GameObject)".
		/// </summary>
		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Instantiate(original);
		}

		// Marks for destruction at the end of the frame (OnDisable/OnDestroy then).
		public static void Destroy(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is GameObject || obj is Component) {
				if (!Engine.pending.Contains(obj)) Engine.pending.Add(obj);
			} else {
				obj.destroyed = true;
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component) go = ((Component)target).gameObject;
			if ((object)go != null) go.dontDestroy = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// Only the components on active game objects are searched here. So typeof(GameObject)
		/// gives an empty array, where Unity returns the active game objects.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.objects) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
				}
			}
			Array arr = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}
	}

	public class Component : Object
	{
		internal bool awoken, onEnabled, started;

		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public void SendMessage(string methodName, object value = null)
		{
			gameObject.SendMessage(methodName, value);
		}

		// Object became active (or was added to an active one): Awake once, then OnEnable if enabled.
		internal void Wake()
		{
			if (!awoken) {
				awoken = true;
				Engine.CallMessage(this, Engine.Msgs(GetType()).awake);
			}
			if (destroyed || !gameObject.activeInHierarchy) return;
			Behaviour b = this as Behaviour;
			if ((object)b != null && b.en && !onEnabled) {
				onEnabled = true;
				Engine.CallMessage(this, Engine.Msgs(GetType()).onEnable);
			}
		}

		internal void Disable()
		{
			if (onEnabled) {
				onEnabled = false;
				Engine.CallMessage(this, Engine.Msgs(GetType()).onDisable);
			}
			Engine.StopCoroutines(this, null);
		}
	}

	public class Behaviour : Component
	{
		internal bool en = true;

		public bool enabled
		{
			get { return en; }
			set
			{
				if (en == value) return;
				en = value;
				if (!awoken || destroyed || !gameObject.activeInHierarchy) return;
				if (value && !onEnabled) {
					onEnabled = true;
					Engine.CallMessage(this, Engine.Msgs(GetType()).onEnable);
				} else if (!value && onEnabled) {
					onEnabled = false;
					Engine.CallMessage(this, Engine.Msgs(GetType()).onDisable);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			foreach (MethodInfo m in Engine.Methods(GetType(), methodName)) {
				if (m.GetParameters().Length > 1 || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
				object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
				IEnumerator routine;
				try {
					routine = (IEnumerator)m.Invoke(this, args);
				} catch (TargetInvocationException e) {
					Engine.Report(e.InnerException);
					return null;
				}
				return Engine.StartCoroutine(this, routine, methodName);
			}
			Engine.Report(new UnityException("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name));
			return null;
		}

		public void StopCoroutine(string methodName)
		{
			Engine.StopCoroutines(this, methodName);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	// A running coroutine: a stack of enumerators (nested IEnumerators run to completion first).
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal List<IEnumerator> stack = new List<IEnumerator>();
		internal bool done;
		internal int resumeFrame;
		internal float resumeTime = float.MinValue;
		internal Coroutine waitFor;

		internal bool Ready
		{
			get { return !done && Engine.frameCount >= resumeFrame && Time.time >= resumeTime && (waitFor == null || waitFor.done); }
		}

		internal void Step()
		{
			waitFor = null;
			resumeTime = float.MinValue;
			while (!done) {
				IEnumerator top = stack[stack.Count - 1];
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Engine.Report(e);
					done = true;
					return;
				}
				if (done) return;
				if (!moved) {
					stack.RemoveAt(stack.Count - 1);
					if (stack.Count == 0) done = true;
					continue;
				}
				object y = top.Current;
				resumeFrame = Engine.frameCount + 1;
				if (y is WaitForSeconds) {
					resumeTime = Time.time + ((WaitForSeconds)y).seconds;
					return;
				}
				if (y is Coroutine) {
					if (((Coroutine)y).done) continue;
					waitFor = (Coroutine)y;
					resumeFrame = Engine.frameCount;
					return;
				}
				if (y is IEnumerator) {
					stack.Add((IEnumerator)y);
					continue;
				}
				return;
			}
		}
	}
}
