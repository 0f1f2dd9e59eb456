// Stand-in for the Unity engine (UnityEngine): Time, Input, Debug, Application, PlayerPrefs, Resources, scenes, Social and Advertisements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Time, mouse input, logging, paths, PlayerPrefs, Resources, scene loading, Social and ads,
	/// backed by Engine state, the console, environment variables and files beside the program
	/// rather than by a player runtime.
	/// </summary>
	public static class Time
	{
		public static float time { get { return (float)Engine.time; } }
		public static float deltaTime { get { return Engine.FrameTime * Engine.timeScale; } }
		public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
		public static int frameCount { get { return Engine.frameCount; } }
	}

	// Mouse button 0 and its position, as the host feeds them with Engine.SetMouse.
	public static class Input
	{
		static bool next, now, before;
		static Vector3 nextPosition, position;
		internal static void Set(bool pressed, Vector3 at) { next = pressed; nextPosition = at; }
		internal static void BeginFrame() { before = now; now = next; position = nextPosition; }
		internal static void Release() { next = now = before = false; nextPosition = position = Vector3.zero; }
		public static Vector3 mousePosition { get { return position; } }
		public static bool GetMouseButton(int button) { return button == 0 && now; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && now && !before; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine("[log] " + message); }
		/// <summary>
		/// Unlike Unity, warnings and errors are not marked by severity here and go to standard
		/// output under the same tag as plain logs.
		/// </summary>
		public static void LogWarning(object message) { Console.Out.WriteLine("[log] " + message); }
		public static void LogError(object message) { Console.Out.WriteLine("[log] " + message); }
		// Exceptions thrown by game code inside the frame are caught and reported here, as Unity does.
		public static void LogException(Exception exception) { Console.Error.WriteLine("[exception] " + exception); }
	}

	public static class Application
	{
		/// <summary>
		/// Unity picks a fixed folder for each platform; this stub takes PERSISTENT_DATA_PATH or a
		/// folder beside the program and creates it on every read.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "PersistentData");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string dataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("DATA_PATH");
				return string.IsNullOrEmpty(path) ? AppContext.BaseDirectory.TrimEnd('/', '\\') : path;
			}
		}
		/// <summary>
		/// The URL is printed to the console, not opened.
		/// </summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("[url] " + url); }
	}

	// Kept in memory; read from <persistentDataPath>/PlayerPrefs.json on first use, written by Save.
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}
		static Dictionary<string, object> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Drop() { values = null; }
		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
				{
					Store s = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath));
					foreach (var kv in s.ints) values[kv.Key] = kv.Value;
					foreach (var kv in s.floats) values[kv.Key] = kv.Value;
					foreach (var kv in s.strings) values[kv.Key] = kv.Value;
				}
				return values;
			}
		}
		static T Get<T>(string key, T defaultValue) { return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue; }

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }
		public static void Save()
		{
			Store s = new Store();
			foreach (var kv in Values)
			{
				if (kv.Value is int i) s.ints[kv.Key] = i;
				else if (kv.Value is float f) s.floats[kv.Key] = f;
				else s.strings[kv.Key] = (string)kv.Value;
			}
			File.WriteAllText(FilePath, JsonSerializer.Serialize(s));
		}
	}

	// Registered assets first; else Resources/<path>.txt as a TextAsset, or Resources/<path>.json as the asked ScriptableObject.
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };
		internal static void Clear() { loaded.Clear(); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			if (Engine.resources.TryGetValue(path, out Object asset) && type.IsInstanceOfType(asset)) return asset;
			string key = path + "|" + type.FullName;
			if (loaded.TryGetValue(key, out asset)) return asset;
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (type.IsAssignableFrom(typeof(TextAsset)) && File.Exists(file + ".txt"))
				asset = new TextAsset(File.ReadAllText(file + ".txt"));
			else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && File.Exists(file + ".json"))
				asset = (Object)JsonSerializer.Deserialize(File.ReadAllText(file + ".json"), type, json);
			if (asset == null) return null;
			asset.name = Path.GetFileName(path);
			return loaded[key] = asset;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// Takes effect at the end of the frame: every object not kept by DontDestroyOnLoad goes, then the host's builder runs.
		public static void LoadScene(string sceneName)
		{
			if (!Engine.HasScene(sceneName)) { Debug.LogError("Scene '" + sceneName + "' is not registered"); return; }
			Engine.pendingScene = sceneName;
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ShowLeaderboardUI();
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		// The default platform: never signed in, its reports fail.
		sealed class Offline : ISocialPlatform, ILocalUser
		{
			public ILocalUser localUser { get { return this; } }
			public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
			public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
			public void ShowLeaderboardUI() { }
		}
		static ISocialPlatform active;
		public static ISocialPlatform Active { get { return active ??= new Offline(); } set { active = value; } }
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
	}
}

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	// Every ad is ready; a shown one is printed and finishes on a later frame.
	public static class Advertisement
	{
		public static bool IsReady() { return true; }
		public static bool IsReady(string placementId) { return true; }
		public static void Show() { Show(null, null); }
		public static void Show(string placementId, ShowOptions options)
		{
			Console.Out.WriteLine("[ad] " + (placementId ?? "video"));
			Action<ShowResult> callback = options?.resultCallback;
			if (callback != null) Engine.Schedule(() => callback(ShowResult.Finished));
		}
	}
}
