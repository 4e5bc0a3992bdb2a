// Part of the stand-in for the Unity player: the typed commands, doing what the player's devices,
// the UI's buttons and fields, or the editor's inspector would.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace Host
{
	public static class Commands
	{
		/// <summary>
		/// Runs one command; returns the seconds to let the frames run before the next one.
		/// </summary>
		public static float Execute(string line, TextWriter output)
		{
			// Words are split at spaces; a name with spaces in it is written in double quotes.
			string[] words = System.Text.RegularExpressions.Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
			if (words.Length == 0 || words[0].StartsWith("#")) return 0;
			try
			{
				switch (words[0])
				{
					case "press":
						KeyCode key;
						if (Enum.TryParse(words[1], out key)) Input.SimulateKeyDown(key);
						else Input.SimulateButtonDown(words[1]);
						break;
					case "touch":
						Input.SimulateTouch(new Vector2(Number(words[1]), Number(words[2])));
						break;
					case "call":
						GameObject target = Find(words[1]);
						if (words.Length > 3) target.SendMessage(words[2], Rest(words, 3));
						else target.SendMessage(words[2]);
						break;
					case "type":
						var field = Usable(Find(words[1]).GetComponent<TMP_InputField>());
						string text = Rest(words, 2);
						field.text = text;
						// Setting text alone does not raise onEndEdit in TextMeshPro, so the
						// command raises it itself, standing for a player who typed and then left
						// the field.
						field.onEndEdit.Invoke(text);
						break;
					case "set":
						Set(Find(words[1]), words[2], Rest(words, 3));
						break;
					case "add":
						Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(words[2]) ?? a.GetTypes().FirstOrDefault(t => t.Name == words[2])).First(t => t != null);
						Find(words[1]).AddComponent(type);
						break;
					case "wait":
						return Number(words[1]);
					case "show":
						output.Write(words.Length > 1 ? Describe(Find(words[1])) + Screen(Find(words[1]).transform) : Screen(null));
						break;
					default:
						output.WriteLine("Unknown command: " + words[0]);
						break;
				}
			}
			catch (Exception e)
			{
				output.WriteLine("Cannot do \"" + line.Trim() + "\": " + (e.InnerException ?? e).Message);
			}
			return 0;
		}

		static string Rest(string[] words, int from)
		{
			return string.Join(" ", words.Skip(from));
		}

		static float Number(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The named object, active ones first.
		/// </summary>
		public static GameObject Find(string name)
		{
			// Unlike Unity's GameObject.Find, which returns only active objects, this also finds
			// inactive ones, and takes an active one first when names repeat.
			var found = Engine.Objects.Where(o => o != null && o.name == name).OrderBy(o => o.activeInHierarchy ? 0 : 1).FirstOrDefault();
			if (found == null) throw new ArgumentException("no object named " + name);
			return found;
		}

		/// <summary>
		/// A player can use only a control that is shown and interactable.
		/// </summary>
		static T Usable<T>(T control) where T : UnityEngine.UI.Selectable
		{
			if (!control.gameObject.activeInHierarchy || !control.interactable) throw new ArgumentException(control.gameObject.name + " is not shown or not interactable");
			return control;
		}

		static void Set(GameObject gameObject, string name, string value)
		{
			foreach (Component component in gameObject.GetComponents<Component>())
			{
				Type type = component.GetType();
				// Reaching a hidden or non-interactable Selectable throws, even when a later
				// component holds the member; Unity's inspector has no such check.
				if (component is UnityEngine.UI.Selectable) Usable((UnityEngine.UI.Selectable)component);
				FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
				PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
				MethodInfo addListener = field == null ? null : field.FieldType.GetMethod("AddListener");
				if (addListener != null) Listen(field.GetValue(component), addListener, value.Split(' '));
				else if (field != null) field.SetValue(component, Convert(value, field.FieldType));
				else if (property != null && property.CanWrite) property.SetValue(component, Convert(value, property.PropertyType));
				else continue;
				return;
			}
			throw new ArgumentException(gameObject.name + " has no public " + name);
		}

		/// <summary>
		/// Hooks "OBJECT METHOD" onto an event, as the inspector's event list does.
		/// </summary>
		static void Listen(object unityEvent, MethodInfo addListener, string[] target)
		{
			Type handler = addListener.GetParameters()[0].ParameterType;
			Type[] arguments = handler.GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
			// Takes the first component on the target whose method of that name has parameters
			// matching the event's. In Unity's inspector, the component is chosen by name.
			Component component = Find(target[0]).GetComponents<Component>().First(c => c.GetType().GetMethod(target[1], arguments) != null);
			addListener.Invoke(unityEvent, new object[] { Delegate.CreateDelegate(handler, component, component.GetType().GetMethod(target[1], arguments)) });
		}

		static object Convert(string value, Type type)
		{
			if (type.IsEnum) return Enum.Parse(type, value, true);
			// A reference is dragged in by the name of its object, as in the inspector.
			if (type == typeof(GameObject)) return Find(value);
			if (typeof(Component).IsAssignableFrom(type)) return Find(value).GetComponents<Component>().First(type.IsInstanceOfType);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The active objects, or those under one object, with what a player sees of them.
		/// </summary>
		static string Screen(Transform under)
		{
			var text = new StringWriter();
			foreach (GameObject o in Engine.Objects.Where(o => o != null && o.activeInHierarchy && (under == null || Below(o.transform, under))))
			{
				Vector3 p = o.transform.position;
				text.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.00}, {2:0.00}, {3:0.00}){4}", Path(o.transform), p.x, p.y, p.z, Label(o)));
			}
			return text.ToString();
		}

		static bool Below(Transform t, Transform under)
		{
			return t != null && (t == under || Below(t.parent, under));
		}

		static string Path(Transform t)
		{
			return t.parent == null ? t.gameObject.name : Path(t.parent) + "/" + t.gameObject.name;
		}

		/// <summary>
		/// What a player sees of an object: its text, its image, its slider, toggle or colour.
		/// </summary>
		static string Label(GameObject o)
		{
			var t = o.GetComponent<TextMeshProUGUI>();
			var image = o.GetComponent<UnityEngine.UI.Image>();
			var slider = o.GetComponent<UnityEngine.UI.Slider>();
			var toggle = o.GetComponent<UnityEngine.UI.Toggle>();
			var renderer = o.GetComponent<Renderer>();
			if (t != null) return " \"" + t.text + "\"";
			if (image != null && image.sprite != null) return " [" + image.sprite.name + "]";
			if (slider != null) return " slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
			if (toggle != null) return toggle.isOn ? " [x]" : " [ ]";
			if (renderer != null && renderer.material != null) return " colour " + renderer.material.color;
			return string.Empty;
		}

		static string Describe(GameObject gameObject)
		{
			var text = new StringWriter();
			text.WriteLine(gameObject.name + (gameObject.activeSelf ? string.Empty : " (inactive)"));
			foreach (Component component in gameObject.GetComponents<Component>().Where(c => !(c is Transform)))
			{
				text.WriteLine("  " + component.GetType().Name);
				foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
					text.WriteLine("    " + f.Name + " = " + Show(f.GetValue(component)));
				foreach (PropertyInfo p in component.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.DeclaringType.Assembly == component.GetType().Assembly && p.GetIndexParameters().Length == 0))
				{
					object value;
					try { value = p.GetValue(component); } catch { continue; }
					text.WriteLine("    " + p.Name + " = " + Show(value));
				}
			}
			return text.ToString();
		}

		static string Show(object value)
		{
			if (value == null) return "null";
			var o = value as UnityEngine.Object;
			if (o != null) return o ? o.name : "null";
			if (value is System.Collections.ICollection) return value.GetType().Name + " of " + ((System.Collections.ICollection)value).Count;
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
