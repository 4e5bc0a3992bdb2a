// Stand-in for the Unity engine: the frame loop and life cycle (Awake, OnEnable, Start, FixedUpdate,
// Update, coroutines, Invoke, LateUpdate, OnDisable, OnDestroy, Destroy at the end of the frame),
// Instantiate, SendMessage, and the clocks. Engine is what the host and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>The frame driver: the host and the tests run the game through these calls.</summary>
	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(MonoBehaviour owner, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
		static readonly List<Object> destroys = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Assembly engineAssembly = typeof(Engine).Assembly;

		/// <summary>Set by the host: builds the named scene when SceneManager.LoadScene is called.</summary>
		public static Action<string> LoadScene;

		/// <summary>The live GameObjects, in creation order (a snapshot).</summary>
		public static IReadOnlyList<GameObject> Objects => objects.ToArray();

		/// <summary>Runs one frame of deltaTime real seconds (scaled by Time.timeScale for game time).</summary>
		public static void Frame(float deltaTime)
		{
			Input.BeginFrame();
			Time.frameCount++;
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.unscaledNow += deltaTime;
			Time.now += Time.deltaTime;

			// Start runs before the first Update, also for behaviours added by another's Start.
			for (int pass = 0; pass < 10 && Each(null); pass++) { }
			try
			{
				Time.inFixed = true;
				Time.deltaTime = Time.fixedDeltaTime;
				while (Time.fixedDeltaTime > 0 && Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-9)
				{
					Time.fixedNow += Time.fixedDeltaTime;
					Each("FixedUpdate");
				}
			}
			finally
			{
				Time.inFixed = false;
				Time.deltaTime = deltaTime * Time.timeScale;
			}
			Each("Update");
			RunCoroutines();
			RunInvokes();
			Each("LateUpdate");

			var due = destroys.ToArray();
			destroys.Clear();
			foreach (var d in due) DestroyNow(d);
			Input.EndFrame();
		}

		/// <summary>Runs frames at about 60 a second, in real time, for that many seconds.</summary>
		public static void RunRealTime(float seconds)
		{
			const double period = 1.0 / 60.0;
			var clock = Stopwatch.StartNew();
			double last = 0, next = period;
			while (last < seconds)
			{
				double now = clock.Elapsed.TotalSeconds;
				if (now < next) { Thread.Sleep(Math.Max(1, (int)((next - now) * 1000))); continue; }
				Frame((float)(now - last));
				last = now;
				next = Math.Max(next + period, now + period * 0.5);
			}
		}

		/// <summary>Destroys every object at once and resets clocks, input, invokes and coroutines.</summary>
		public static void Reset()
		{
			for (int pass = 0; pass < 3 && objects.Count > 0; pass++)
				foreach (var g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
			foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
			objects.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroys.Clear();
			Time.now = Time.unscaledNow = Time.fixedNow = 0;
			Time.deltaTime = Time.unscaledDeltaTime = 0;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			Time.frameCount = 0;
			Input.Clear();
		}

		internal static void Register(GameObject g) => objects.Add(g);

		internal static GameObject FindActive(Func<GameObject, bool> match) =>
			objects.ToArray().FirstOrDefault(g => g.activeInHierarchy && match(g));

		/// <summary>For SceneManager.LoadScene: everything goes but what DontDestroyOnLoad kept.</summary>
		internal static void UnloadScene()
		{
			foreach (var g in objects.ToArray())
				if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad) DestroyNow(g);
		}

		// ---- messages -------------------------------------------------------------------------

		/// <summary>A parameterless method of that name, looked up from the runtime type through its
		/// bases (declared members only, public or not), so a subclass's own method hides the base's.</summary>
		static MethodInfo Method(Type type, string name)
		{
			lock (methods)
			{
				if (methods.TryGetValue((type, name), out var found)) return found;
				for (var t = type; found == null && t != null && t.Assembly != engineAssembly; t = t.BaseType)
					found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
				methods[(type, name)] = found;
				return found;
			}
		}

		static void Call(MonoBehaviour mb, MethodInfo method, object[] args = null)
		{
			try
			{
				if (method.Invoke(mb, args) is IEnumerator routine) StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
			catch (Exception e) { Debug.LogException(e, mb); }
		}

		static void Send(MonoBehaviour mb, string message)
		{
			var m = Method(mb.GetType(), message);
			if (m != null) Call(mb, m);
		}

		/// <summary>Sends a frame message to every started, enabled behaviour on active objects (with
		/// a null message: calls Start on those that have not started yet, telling whether any had).</summary>
		static bool Each(string message)
		{
			bool any = false;
			foreach (var g in objects.ToArray())
			{
				if (!g.activeInHierarchy) continue;
				foreach (var c in g.components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.destroyed || !mb.enabledFlag || !g.activeInHierarchy) continue;
					if (message == null)
					{
						if (mb.started || !mb.awoken) continue;
						mb.started = any = true;
						Send(mb, "Start");
					}
					else if (mb.started) Send(mb, message);
				}
			}
			return any;
		}

		/// <summary>Brings the behaviours of these objects in line with their active state: Awake
		/// and OnEnable for the newly active, OnDisable (and their coroutines stopped) for the others.</summary>
		static void Refresh(IEnumerable<GameObject> tree)
		{
			foreach (var g in tree.ToArray())
			{
				foreach (var c in g.components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
					if (g.activeInHierarchy)
					{
						if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
						if (mb.enabledFlag && !mb.enableSent && g.activeInHierarchy && !mb.destroyed)
						{
							mb.enableSent = true;
							Send(mb, "OnEnable");
						}
					}
					else
					{
						if (mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
						StopCoroutines(mb);
					}
				}
			}
		}

		static List<GameObject> Subtree(GameObject root)
		{
			var list = new List<GameObject> { root };
			for (int i = 0; i < list.Count; i++)
				foreach (var child in list[i].transform.children) list.Add(child.gameObject);
			return list;
		}

		internal static void SetActive(GameObject g, bool value)
		{
			if (g.destroyed || g.activeFlag == value) return;
			g.activeFlag = value;
			Refresh(Subtree(g));
		}

		internal static void Reparent(Transform t) => Refresh(Subtree(t.gameObject));

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b.enabledFlag == value) return;
			b.enabledFlag = value;
			if (!(b is MonoBehaviour mb) || !mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			if (value && !mb.enableSent) { mb.enableSent = true; Send(mb, "OnEnable"); }
			else if (!value && mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
		}

		internal static Component AddComponent(GameObject g, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
			{
				Debug.LogError("AddComponent: cannot add " + type + " to " + g.name);
				return null;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			FillDefaults(c, type, 0);
			c.owner = g;
			g.components.Add(c);
			if (c is MonoBehaviour) Refresh(new[] { g });
			return c;
		}

		/// <summary>Like a UI button's call: reaches every behaviour of an active object that has the
		/// method, enabled or not; a string argument is converted to the parameter type.</summary>
		internal static void SendMessage(GameObject g, string name, object value, bool hasValue)
		{
			bool received = false;
			foreach (var c in g.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed || !g.activeInHierarchy) continue;
				MethodInfo best = null;
				for (var t = c.GetType(); best == null && t != null && t.Assembly != engineAssembly; t = t.BaseType)
				{
					var named = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1).ToList();
					best = named.FirstOrDefault(m => m.GetParameters().Length == (hasValue ? 1 : 0)) ?? named.FirstOrDefault();
				}
				if (best == null) continue;
				received = true;
				var ps = best.GetParameters();
				if (ps.Length == 0) { Call(mb, best); continue; }
				object arg;
				try { arg = Convert(value, ps[0].ParameterType); }
				catch (Exception e) { Debug.LogError("SendMessage " + name + ": cannot pass " + value + " as " + ps[0].ParameterType.Name + ": " + e.Message); continue; }
				Call(mb, best, new[] { arg });
			}
			if (!received) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		static object Convert(object value, Type type)
		{
			if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsInstanceOfType(value)) return value;
			if (type.IsEnum) return Enum.Parse(type, value.ToString(), true);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		// ---- coroutines and invokes ---------------------------------------------------------

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
			if (mb.destroyed || !mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = mb, routine = routine };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		/// <summary>Runs the coroutine up to its next wait.</summary>
		static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e, co.owner); co.finished = true; return; }
			if (!more) { co.finished = true; return; }
			co.waitingOn = co.routine.Current;
			co.waitFrame = Time.frameCount;
			if (co.waitingOn is WaitForSeconds w) co.resumeAt = Time.now + w.seconds;
		}

		static bool Ready(Coroutine co)
		{
			switch (co.waitingOn)
			{
				case WaitForSeconds _: return Time.now >= co.resumeAt;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount > co.waitFrame;
			}
		}

		static void RunCoroutines()
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.finished) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.finished = true; continue; }
				if (Ready(co)) Step(co);
			}
			coroutines.RemoveAll(c => c.finished);
		}

		internal static void StopCoroutine(MonoBehaviour mb, Coroutine co) { if (co != null && co.owner == mb) co.finished = true; }
		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (var co in coroutines) if ((object)co.owner == mb) co.finished = true;
		}

		internal static void Invoke(MonoBehaviour mb, string method, float time) => invokes.Add((mb, method, Time.now + time));

		static void RunInvokes()
		{
			var due = invokes.Where(i => i.due <= Time.now || i.owner.destroyed).OrderBy(i => i.due).ToList();
			invokes.RemoveAll(i => i.due <= Time.now || i.owner.destroyed);
			foreach (var (owner, name, _) in due)
			{
				if (owner.destroyed) continue;
				var m = Method(owner.GetType(), name);
				if (m == null) Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
				else Call(owner, m);
			}
		}

		// ---- destroy -----------------------------------------------------------------------

		internal static void Destroy(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			destroys.Add(obj);
		}

		static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			if (obj is GameObject g)
			{
				var tree = Subtree(g);
				var behaviours = tree.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
				foreach (var mb in behaviours) if (mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
				foreach (var mb in behaviours) if (mb.awoken) Send(mb, "OnDestroy");
				foreach (var o in tree)
				{
					foreach (var c in o.components) c.destroyed = true;
					o.destroyed = true;
					objects.Remove(o);
				}
				g.transform.parentTransform?.children.Remove(g.transform);
				foreach (var mb in behaviours) StopCoroutines(mb);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					if (mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
					if (mb.awoken) Send(mb, "OnDestroy");
					StopCoroutines(mb);
				}
				c.owner.components.Remove(c);
				c.destroyed = true;
			}
			else obj.destroyed = true;
		}

		// ---- instantiate -------------------------------------------------------------------

		/// <summary>Clones a GameObject with its children and components; references into the cloned
		/// hierarchy point at the clones. Awake and OnEnable run if the clone is active.</summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			var source = (GameObject)original;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			var root = CloneTree(source, null, map, pairs);
			root.name = source.name + "(Clone)";
			root.transform.localPosition = position ?? source.transform.position;
			root.transform.localRotation = rotation ?? source.transform.rotation;
			foreach (var (from, to) in pairs) CopyFields(from, to, from.GetType(), map, 0);
			Refresh(Subtree(root));
			return root;
		}

		static GameObject CloneTree(GameObject source, GameObject parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var g = new GameObject(source.name) { activeFlag = source.activeFlag, tag = source.tag, layer = source.layer };
			map[source] = g;
			map[source.transform] = g.transform;
			if (parent != null)
			{
				g.transform.parentTransform = parent.transform;
				parent.transform.children.Add(g.transform);
				g.transform.localPosition = source.transform.localPosition;
				g.transform.localRotation = source.transform.localRotation;
			}
			foreach (var c in source.components)
			{
				if (c is Transform) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.owner = g;
				if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
				g.components.Add(copy);
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (var child in source.transform.children.ToArray()) CloneTree(child.gameObject, g, map, pairs);
			return g;
		}

		/// <summary>The fields the engine would serialize: public or [SerializeField], not readonly
		/// or [NonSerialized], of a serializable type (engine base classes excluded).</summary>
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType))
						yield return f;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
		{
			foreach (var f in SerializedFields(type)) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}

		/// <summary>As the engine's serializer leaves a new component: no null strings, lists, arrays
		/// or serializable class instances (object references stay null).</summary>
		static void FillDefaults(object obj, Type type, int depth)
		{
			foreach (var f in SerializedFields(type))
			{
				var t = f.FieldType;
				if (f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(t) || t.IsValueType) continue;
				object value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : null;
				if (value == null && depth < 8)
				{
					try { value = Activator.CreateInstance(t, true); }
					catch (MissingMethodException) { continue; }
					FillDefaults(value, t, depth + 1);
				}
				f.SetValue(obj, value);
			}
		}

		static bool Serialized(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
			if (t.IsValueType && t.Assembly == engineAssembly) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface
				&& !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
		}

		static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
			var t = value.GetType();
			if (t.IsValueType || value is string) return value;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				return copy;
			}
			if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(t);
				foreach (var item in list) copy.Add(CopyValue(item, map, depth));
				return copy;
			}
			if (depth >= 8) return value;
			try
			{
				var copy = Activator.CreateInstance(t, true);
				CopyFields(value, copy, t, map, depth + 1);
				return copy;
			}
			catch (MissingMethodException) { return value; }
		}
	}

	public static class Time
	{
		internal static double now, unscaledNow, fixedNow;
		internal static bool inFixed;

		/// <summary>Game time at the start of this frame (in FixedUpdate: of this fixed step).</summary>
		public static float time => (float)(inFixed ? fixedNow : now);
		public static float unscaledTime => (float)unscaledNow;
		/// <summary>This frame's game time; fixedDeltaTime inside FixedUpdate.</summary>
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		/// <summary>
		/// In this stub only its own assembly can set fixedDeltaTime, and Reset puts it back to
		/// 0.02. In Unity, scripts may assign it.
		/// </summary>
		public static float fixedDeltaTime { get; internal set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	/// <summary>
	/// Only the four arrow keys exist here, with Unity's numbers for them. Unity's KeyCode has
	/// every key, mouse button and joystick button.
	/// </summary>
	public enum KeyCode { UpArrow = 273, DownArrow, RightArrow, LeftArrow }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	/// <summary>
	/// This stub's Touch carries only position and phase. Unity's Touch also has fingerId,
	/// deltaPosition, tapCount and more.
	/// </summary>
	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>Input for one frame, as the host or a test simulates it: what is simulated between
	/// frames is seen by the next frame only.</summary>
	public static class Input
	{
		static readonly object gate = new object();
		static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();
		static readonly HashSet<string> pendingButtons = new HashSet<string>(), buttons = new HashSet<string>();
		static readonly List<Touch> pendingTouches = new List<Touch>(), touches = new List<Touch>();

		public static void SimulateKeyDown(KeyCode key) { lock (gate) pendingKeys.Add(key); }
		public static void SimulateButtonDown(string buttonName) { lock (gate) pendingButtons.Add(buttonName); }
		public static void SimulateTouch(Vector2 position)
		{
			// Each simulated touch is in the Began phase and is seen for one frame only, then
			// dropped at EndFrame. In Unity, a held touch goes on through Moved or Stationary to
			// Ended.
			lock (gate) pendingTouches.Add(new Touch { position = position, phase = TouchPhase.Began });
		}

		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
		/// <summary>
		/// A button name that was never defined gives false here. Unity instead throws an
		/// ArgumentException for a button not set up in the input manager.
		/// </summary>
		public static bool GetButtonDown(string buttonName) => buttons.Contains(buttonName);
		public static bool anyKeyDown => keys.Count > 0 || buttons.Count > 0;
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];

		internal static void BeginFrame()
		{
			lock (gate)
			{
				keys.UnionWith(pendingKeys); pendingKeys.Clear();
				buttons.UnionWith(pendingButtons); pendingButtons.Clear();
				touches.AddRange(pendingTouches); pendingTouches.Clear();
			}
		}

		internal static void EndFrame() { keys.Clear(); buttons.Clear(); touches.Clear(); }

		internal static void Clear()
		{
			lock (gate) { pendingKeys.Clear(); pendingButtons.Clear(); pendingTouches.Clear(); }
			EndFrame();
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The screen is always 1920 by 1080 here, whatever the host. Unity gives the current
		/// window or display size in pixels.
		/// </summary>
		public static int width => 1920;
		public static int height => 1080;
	}
}
