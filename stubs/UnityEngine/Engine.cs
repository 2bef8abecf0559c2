// Stand-in for Unity's UnityEngine (the engine is not here): the player loop, scenes, prefabs and Instantiate, driven by the host through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static float frameTime = 1f / 30f;
		// Exceptions thrown by scripts inside engine calls: Unity logs them (here on Console.Error) and goes on.
		public static List<Exception> errors = new List<Exception>();

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> pending = new List<Object>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static int frameCount;
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static List<string> sceneOrder = new List<string>();
		internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();

		public static void Reset()
		{
			// OnDestroy may make new objects (lazy singletons): destroy those too, a few rounds at most.
			for (int round = 0; round < 5 && objects.Count > 0; round++) {
				foreach (GameObject go in objects.ToArray()) {
					if (!go.destroyed && go.transform.parentT == null) DestroyNow(go);
				}
			}
			foreach (GameObject go in objects) {
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			pending.Clear();
			coroutines.Clear();
			scenes.Clear();
			sceneOrder.Clear();
			resources.Clear();
			errors.Clear();
			frameCount = 0;
			Time.time = 0f;
			Time.timeScale = 1f;
			Input.Clear();
			Application.loadedLevelName = "";
			Application.loadedLevel = -1;
			PlayerPrefs.Reload();
			Random.Reseed();
		}

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
			if (!sceneOrder.Contains(name)) sceneOrder.Add(name);
		}

		public static void RegisterResource(string name, Object prefab)
		{
			resources[name] = prefab;
		}

		public static GameObject NewPrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.prefab = true;
			return go;
		}

		public static List<GameObject> SceneObjects()
		{
			return objects.FindAll(go => go.InScene);
		}

		public static void Run(float seconds)
		{
			for (double t = 0; t + 1e-6 < seconds; t += frameTime) Frame();
		}

		public static void Frame()
		{
			frameCount++;
			Time.time += Time.deltaTime;
			Input.BeginFrame();
			List<MonoBehaviour> scripts = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					if (c is MonoBehaviour) scripts.Add((MonoBehaviour)c);
				}
			}
			foreach (MonoBehaviour mb in scripts) {
				if (!mb.started && mb.awoken && Live(mb)) {
					mb.started = true;
					CallMessage(mb, Msgs(mb.GetType()).start);
				}
			}
			foreach (MonoBehaviour mb in scripts) {
				if (mb.started && Live(mb)) CallMessage(mb, Msgs(mb.GetType()).update);
			}
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
				else if (co.Ready) co.Step();
			}
			coroutines.RemoveAll(co => co.done);
			foreach (MonoBehaviour mb in scripts) {
				if (mb.started && Live(mb)) CallMessage(mb, Msgs(mb.GetType()).lateUpdate);
			}
			while (pending.Count > 0) {
				Object o = pending[0];
				pending.RemoveAt(0);
				DestroyNow(o);
			}
			Input.EndFrame();
		}

		static bool Live(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.en && mb.gameObject.activeInHierarchy;
		}

		internal static void LoadLevel(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build)) {
				Report(new UnityException("Level '" + name + "' couldn't be loaded: no scene registered with that name"));
				return;
			}
			foreach (GameObject go in objects.ToArray()) {
				if (!go.destroyed && go.transform.parentT == null && !go.prefab && !go.dontDestroy) DestroyNow(go);
			}
			pending.RemoveAll(o => o.destroyed);
			int index = sceneOrder.IndexOf(name);
			bool first = Application.loadedLevel == -1;
			Application.loadedLevelName = name;
			Application.loadedLevel = index;
			build();
			if (first) return; // Unity sends no OnLevelWasLoaded for the first scene
			foreach (GameObject go in objects.ToArray()) go.SendMessage("OnLevelWasLoaded", index);
		}

		// ---- destruction and activation ----

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			if ((object)go == null) {
				Component c = o as Component;
				// Destroying a Transform is ignored here without any message, whereas Unity
				// refuses it and logs an error.
				if ((object)c == null || c is Transform) return;
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
				return;
			}
			DestroyTree(go);
			go.transform.SetParentKeepLocal(null);
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) c.Disable();
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			go.destroyed = true;
			objects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			c.Disable();
			if (c.awoken) CallMessage(c, Msgs(c.GetType()).onDestroy);
			c.destroyed = true;
			StopCoroutines(c, null);
		}

		// go's activeInHierarchy changed: Awake/OnEnable (parents first) or OnDisable down the hierarchy.
		internal static void ActiveChanged(GameObject go, bool now)
		{
			List<GameObject> list = new List<GameObject>();
			Collect(go, list);
			foreach (GameObject g in list) {
				foreach (Component c in g.components.ToArray()) {
					if (c.destroyed) continue;
					if (!now) c.Disable();
					else if (g.activeInHierarchy) c.Wake();
				}
			}
		}

		static void Collect(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.children) {
				if (child.gameObject.self) Collect(child.gameObject, list);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (owner.destroyed || !owner.gameObject.activeInHierarchy) {
				Report(new UnityException("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!"));
				return null;
			}
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.methodName = name;
			co.stack.Add(routine);
			coroutines.Add(co);
			co.Step();
			return co;
		}

		internal static void StopCoroutines(Component owner, string name)
		{
			foreach (Coroutine co in coroutines) {
				if (ReferenceEquals(co.owner, owner) && (name == null || co.methodName == name)) co.done = true;
			}
		}

		// ---- messages (found by reflection, any visibility, cached per type) ----

		internal sealed class Messages
		{
			internal MethodInfo awake, start, update, lateUpdate, onEnable, onDisable, onDestroy;
		}

		static Dictionary<Type, Messages> messages = new Dictionary<Type, Messages>();
		static Dictionary<Type, Dictionary<string, MethodInfo[]>> methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		internal static Messages Msgs(Type t)
		{
			Messages m;
			if (messages.TryGetValue(t, out m)) return m;
			m = new Messages();
			if (typeof(MonoBehaviour).IsAssignableFrom(t)) {
				m.awake = Find0(t, "Awake");
				m.start = Find0(t, "Start");
				m.update = Find0(t, "Update");
				m.lateUpdate = Find0(t, "LateUpdate");
				m.onEnable = Find0(t, "OnEnable");
				m.onDisable = Find0(t, "OnDisable");
				m.onDestroy = Find0(t, "OnDestroy");
			}
			messages[t] = m;
			return m;
		}

		static MethodInfo Find0(Type t, string name)
		{
			foreach (MethodInfo mi in Methods(t, name)) {
				if (mi.GetParameters().Length == 0) return mi;
			}
			return null;
		}

		// Instance methods with that name and at most one parameter, most derived first (scripts' own classes only).
		internal static MethodInfo[] Methods(Type t, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!methods.TryGetValue(t, out byName)) methods[t] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Object); k = k.BaseType) {
				foreach (MethodInfo mi in k.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length <= 1) list.Add(mi);
				}
			}
			return byName[name] = list.ToArray();
		}

		internal static void CallMessage(Component c, MethodInfo mi)
		{
			if (mi != null) Invoke(c, mi, null);
		}

		// A method returning IEnumerator is started as a coroutine (IEnumerator Start(), as Unity does).
		internal static void Invoke(Component c, MethodInfo mi, object[] args)
		{
			try {
				IEnumerator routine = mi.Invoke(c, args) as IEnumerator;
				if (routine != null && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, routine, mi.Name);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
			} catch (ArgumentException e) {
				Report(e);
			}
		}

		internal static void Report(Exception e)
		{
			errors.Add(e);
			Console.Error.WriteLine(e);
		}

		// ---- Instantiate: deep copy of the hierarchy; references into it are re-pointed at the copies ----

		static readonly object Keep = new object();
		static Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if ((object)src == null && original is Component) src = ((Component)original).gameObject;
			// Only GameObjects and Components can be copied here, and any other Object throws
			// ArgumentException; Unity's Instantiate also copies other Objects such as materials
			// or ScriptableObjects.
			if ((object)src == null) throw new ArgumentException("Instantiate supports GameObjects and Components, not " + original.GetType().Name);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneObjects(src, null, map);
			root.name = src.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map)) {
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, typeof(MonoBehaviour), map);
			}
			if (root.activeInHierarchy) ActiveChanged(root, true);
			return (Object)map[original];
		}

		static GameObject CloneObjects(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name);
			go.layer = src.layer;
			go.self = src.self;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.SetParentKeepLocal(parent);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localScale = src.transform.localScale;
			go.transform.localEulerAngles = src.transform.localEulerAngles;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(n);
				if (c is Behaviour) ((Behaviour)n).en = ((Behaviour)c).en;
				map[c] = n;
			}
			foreach (Transform child in src.transform.children) {
				if (!child.gameObject.destroyed) CloneObjects(child.gameObject, go.transform, map);
			}
			return go;
		}

		static void CopyFields(object src, object dst, Type stop, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != stop && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
				FieldInfo[] fields;
				if (!fieldCache.TryGetValue(t, out fields)) {
					fieldCache[t] = fields = t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				}
				foreach (FieldInfo f in fields) {
					object v = CopyValue(f.GetValue(src), map);
					if (v != Keep) f.SetValue(dst, v);
				}
			}
		}

		// Values, strings, Object references, arrays, List<T> and plain classes are copied; BCL objects and delegates keep the copy's own initial value.
		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object c;
			if (map.TryGetValue(v, out c)) return c;
			if (v is Object) return v;
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate) return t.IsValueType || v is string ? v : Keep;
			Array a = v as Array;
			if (a != null && a.Rank == 1) {
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) {
					object e = CopyValue(a.GetValue(i), map);
					n.SetValue(e == Keep ? a.GetValue(i) : e, i);
				}
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) {
					object e = CopyValue(x, map);
					n.Add(e == Keep ? x : e);
				}
				return n;
			}
			if (t.Assembly == typeof(object).Assembly || t.Assembly.GetName().Name.StartsWith("System")) return Keep;
			// The scripts' and plug-ins' own plain classes are copied by value, as Unity does with serialized classes.
			object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			map[v] = copy;
			CopyFields(v, copy, typeof(object), map);
			return copy;
		}
	}
}
