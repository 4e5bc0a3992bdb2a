// Stand-in for the Unity engine: the console log, application paths, PlayerPrefs kept in a JSON
// file, Resources, SystemInfo of this machine, JsonUtility, scenes and assertions. Android calls do
// nothing here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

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
		public static void LogWarningFormat(string format, params object[] args) => Write("Warning", string.Format(format, args));
		public static void LogErrorFormat(string format, params object[] args) => Write("Error", string.Format(format, args));
		public static void LogException(Exception exception) => LogException(exception, null);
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
		public override string ToString() => text;
	}

	public static class Resources
	{
		/// <summary>Resources/&lt;path&gt;.txt (or any extension) beside the program, as a TextAsset;
		/// null when there is none.</summary>
		public static Object Load(string path)
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
			string dir = Path.GetDirectoryName(Path.Combine(folder, path));
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(path);
			string file = Path.Combine(dir, name + ".txt");
			if (!System.IO.File.Exists(file))
				file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
			return file == null ? null : new TextAsset(System.IO.File.ReadAllText(file)) { name = name };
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
		public static string processorType => CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
		public static int processorFrequency => (int)double.Parse(CpuInfo("cpu MHz") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
		public static string graphicsDeviceName => "Null Device";
		public static int graphicsDeviceID => 0;
		public static string graphicsDeviceType => "Null";
		public static string graphicsDeviceVendor => "";

		static string CpuInfo(string key)
		{
			try
			{
				return System.IO.File.ReadLines("/proc/cpuinfo").Where(l => l.StartsWith(key))
					.Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
			}
			catch (Exception) { return null; }
		}
	}

	/// <summary>Through Newtonsoft.Json, with the engine's rule: the public and [SerializeField]
	/// fields only.</summary>
	public static class JsonUtility
	{
		class FieldsOnly : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type type) =>
				type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))).Cast<MemberInfo>().ToList();
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
			protected override JsonContract CreateContract(Type type) =>
				typeof(System.Collections.IDictionary).IsAssignableFrom(type) ? CreateObjectContract(type) : base.CreateContract(type);
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

		public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
	}

	/// <summary>Android's Java bridge: does nothing off Android.</summary>
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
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
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null)
		{
			if (!condition) Debug.LogError("Assertion failed" + (message == null ? "" : ": " + message));
		}
	}
}
