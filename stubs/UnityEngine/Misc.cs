// Stand-in for Unity's UnityEngine (the engine is not here): Application, Resources, Time, Input, PlayerPrefs, Debug, Screen, raycasts, audio, assets, Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum SystemLanguage { English, Italian }

	public enum KeyCode { Escape = 27 }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; }
		internal static int loadedLevel = -1;

		// Env BH_DATA_PATH, else "BloodHonor" under the user's local app-data folder.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("BH_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BloodHonor");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static SystemLanguage systemLanguage
		{
			// Only a LANG value beginning with "it" gives Italian, and anything else gives
			// English. Unity instead reports the operating system's language, chosen from its full
			// SystemLanguage list.
			get { return (Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("it") ? SystemLanguage.Italian : SystemLanguage.English; }
		}

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			Object o;
			return Engine.resources.TryGetValue(path, out o) ? o : null;
		}
	}

	public static class Time
	{
		public static float timeScale = 1f;

		public static float time { get; internal set; }

		public static float deltaTime
		{
			get { return Engine.frameTime * timeScale; }
		}
	}

	public static partial class Input
	{
		static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

		public static void PressKey(KeyCode key)
		{
			pressed.Add(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		internal static void BeginFrame()
		{
			down = pressed;
			pressed = new HashSet<KeyCode>();
		}

		internal static void EndFrame()
		{
			down.Clear();
		}

		internal static void Clear()
		{
			pressed.Clear();
			down.Clear();
		}
	}

	// In memory, written to persistentDataPath/playerprefs.json on every change.
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store;
		static string file;

		internal static void Reload()
		{
			store = null;
		}

		static Store S
		{
			get
			{
				if (store != null) return store;
				file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
				return store;
			}
		}

		static void Set<T>(Dictionary<string, T> dict, string key, T value)
		{
			S.ints.Remove(key);
			S.floats.Remove(key);
			S.strings.Remove(key);
			dict[key] = value;
			Save();
		}

		static T Get<T>(Dictionary<string, T> dict, string key, T defaultValue)
		{
			T v;
			return dict.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0) { return Get(S.ints, key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(S.floats, key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(S.strings, key, defaultValue); }
		public static void SetInt(string key, int value) { Set(S.ints, key, value); }
		public static void SetFloat(string key, float value) { Set(S.floats, key, value); }
		public static void SetString(string key, string value) { Set(S.strings, key, value); }

		public static bool HasKey(string key)
		{
			return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (S.ints.Remove(key) | S.floats.Remove(key) | S.strings.Remove(key)) Save();
		}

		public static void Save()
		{
			File.WriteAllText(file ?? Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonSerializer.Serialize(S));
		}
	}

	// Writes to Console.Error only when env BH_DEBUG is set.
	public static class Debug
	{
		public static void Log(object message)
		{
			if (Environment.GetEnvironmentVariable("BH_DEBUG") != null) Console.Error.WriteLine(message);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 960 by 640 in this stub, while Unity reports the current screen or
		/// window size.
		/// </summary>
		public static int width { get { return 960; } }
		public static int height { get { return 640; } }
	}

	// The screen maps to the xy plane: world = screen point + the camera's position.
	public class Camera : Behaviour
	{
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 p = transform.position;
			return new Ray(new Vector3(position.x + p.x, position.y + p.y, p.z), new Vector3(0f, 0f, 1f));
		}
	}

	// A box on the xy plane: hit when a ray's xy falls inside position + center +- size/2.
	public class Collider : Component
	{
		public bool enabled = true;
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		// The hit nearest the camera (smallest z) among active colliders on layers in layerMask.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			// The distance argument is never read here, whereas Unity ignores colliders farther
			// along the ray than that distance.
			hitInfo = new RaycastHit();
			float best = float.PositiveInfinity;
			foreach (GameObject go in Engine.objects) {
				if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
				foreach (Component comp in go.components) {
					Collider c = comp as Collider;
					if ((object)c == null || c.destroyed || !c.enabled) continue;
					Vector3 s = go.transform.lossyScale;
					Vector3 p = go.transform.position + new Vector3(c.center.x * s.x, c.center.y * s.y, c.center.z * s.z);
					float hx = Math.Abs(c.size.x * s.x) / 2f, hy = Math.Abs(c.size.y * s.y) / 2f;
					if (Math.Abs(ray.origin.x - p.x) > hx || Math.Abs(ray.origin.y - p.y) > hy || p.z >= best) continue;
					best = p.z;
					hitInfo.transform = go.transform;
					hitInfo.collider = c;
					hitInfo.point = new Vector3(ray.origin.x, ray.origin.y, p.z);
				}
			}
			return (object)hitInfo.collider != null;
		}
	}

	public struct LayerMask
	{
		public static int NameToLayer(string layerName)
		{
			switch (layerName) {
				case "Default": return 0;
				case "Map": return 8;
				default: return -1;
			}
		}
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			// Nothing is played, and isPlaying stays true until Stop is called, unlike Unity,
			// which clears it when the clip ends.
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	// Legacy animation: the art is blank, so playing does nothing.
	public class Animation : Behaviour
	{
		public bool Play()
		{
			return true;
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; private set; }
	}

	public class WWWForm
	{
		public List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}

	// No Android device here: calls do nothing.
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args)
		{
		}

		public void Call(string methodName, params object[] args)
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			// Unity reads the named Java static field, but this stub never does: it returns a new
			// AndroidJavaObject when T is that type and default(T) for any other type.
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(fieldName) : default(T);
		}
	}
}
