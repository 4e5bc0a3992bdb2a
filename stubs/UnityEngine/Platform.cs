// Stand-in for the Unity engine: the console log, application paths, PlayerPrefs kept in a JSON
// file, Resources, SystemInfo of this machine, JsonUtility, scenes and assertions. Android calls do
// nothing here.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>Writes to standard output with a level mark ("[Log] ", "[Warning] ", "[Error] ") and
	/// raises Logged(level, message) with the level word ("Log", "Warning", "Error").</summary>
	public static class Debug
	{
		static readonly object gate = new object();
		public static event Action<string, string> Logged;

		static void Write(string level, object message)
		{
			string text = message?.ToString() ?? "Null";
			lock (gate) Console.Out.WriteLine("[" + level + "] " + text.TrimEnd('\n', '\r'));
			Logged?.Invoke(level, text);
		}

		public static void Log(object message) => Write("Log", message);
		public static void LogWarning(object message) => Write("Warning", message);
		public static void LogError(object message) => Write("Error", message);
		public static void LogFormat(string format, params object[] args) => Write("Log", string.Format(format, args));
		public static void LogErrorFormat(string format, params object[] args) => Write("Error", string.Format(format, args));
		public static void LogException(Exception exception, Object context) =>
			Write("Error", (context ? context.name + ": " : "") + exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
	}

	public static class Application
	{
		/// <summary>NINJA_DATA_PATH if set, else NinjaData in the user's local application data
		/// folder; created when missing.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("NINJA_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "NinjaData");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>The program's own folder.</summary>
		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public static class Resources
	{
		/// <summary>Resources/&lt;path&gt;.txt beside the program, as a TextAsset; null when there is none.</summary>
		public static Object Load(string path)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			return System.IO.File.Exists(file) ? new TextAsset(System.IO.File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
		}
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	/// <summary>This machine, as far as .NET tells; no graphics device.</summary>
	public static class SystemInfo
	{
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string deviceModel => RuntimeInformation.OSArchitecture + " " + RuntimeInformation.FrameworkDescription;
		public static string deviceName => Environment.MachineName;
		public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
		/// <summary>Unknown: 0.</summary>
		public static int processorFrequency => 0;
		public static string graphicsDeviceName => "Null Device";
		public static int graphicsDeviceID => 0;
		public static string graphicsDeviceType => "Null";
		public static string graphicsDeviceVendor => "";
	}

	/// <summary>Hands on to Newtonsoft.Json (which, unlike the engine, also writes properties and
	/// dictionaries).</summary>
	public static class JsonUtility
	{
		public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj);
	}

	/// <summary>Android's Java bridge: does nothing off Android.</summary>
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className) { }
		public T GetStatic<T>(string fieldName) => Nothing<T>();
		public T Call<T>(string methodName, params object[] args) => Nothing<T>();
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) => Nothing<T>();
		public void Dispose() { }

		static T Nothing<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default;
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static string active = "Main";

		public static Scene GetActiveScene() => new Scene { name = active };

		/// <summary>Destroys every object (but those kept by DontDestroyOnLoad), makes the scene
		/// active and has the host build it through Engine.LoadScene.</summary>
		public static void LoadScene(string sceneName)
		{
			Engine.UnloadScene();
			active = sceneName;
			Engine.LoadScene?.Invoke(sceneName);
		}
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>Nothing is asserted by the scripts; the class keeps the namespace they use.</summary>
	public static class Assert { }
}
