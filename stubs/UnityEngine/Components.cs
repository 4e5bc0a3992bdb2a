// Stand-in for the Unity engine: renderers, materials, animators, sound and effects, cameras and
// assets. Nothing is drawn, animated or heard: of what the scripts set, these keep as data what the
// host's `show` and the tests read. Physics finds nothing; GUI draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>Any name is found.</summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		public Color color = Color.white;

		public Material(Shader shader) { name = shader?.name ?? ""; }
		public Material(Material source) { color = source.color; name = source.name; }
	}

	public class Texture : Object { }

	public class Sprite : Object
	{
		/// <summary>An empty picture that only has a name (the host's art).</summary>
		public static Sprite Blank(string name) => new Sprite { name = name };
	}

	public class Renderer : Component
	{
		[SerializeField] Material sharedMaterial;
		bool ownMaterial;

		/// <summary>Like the engine, the first read gives this renderer its own copy of the shared
		/// material, so one object's colour changes leave the others alone.</summary>
		public Material material
		{
			get
			{
				if (!ownMaterial && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial); ownMaterial = true; }
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = true; }
		}
	}

	public class LineRenderer : Renderer
	{
		public List<Vector3> positions = new List<Vector3>();

		public void SetVertexCount(int count)
		{
			while (positions.Count < count) positions.Add(Vector3.zero);
			if (positions.Count > count) positions.RemoveRange(count, positions.Count - count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index >= positions.Count) SetVertexCount(index + 1);
			positions[index] = position;
		}

		public void SetColors(Color start, Color end) { }
		public void SetWidth(float start, float end) { }
	}

	/// <summary>Keeps the triggers and bools set; no state machine runs.</summary>
	public class Animator : Behaviour
	{
		/// <summary>Triggers set and not reset, oldest first (the last 50).</summary>
		public readonly List<string> triggers = new List<string>();
		public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public float speed = 1;

		public void SetTrigger(string name)
		{
			triggers.Remove(name);
			triggers.Add(name);
			if (triggers.Count > 50) triggers.RemoveAt(0);
		}
		public void ResetTrigger(string name) => triggers.Remove(name);
		public void SetBool(string name, bool value) => bools[name] = value;
		public void SetFloat(string name, float value) { }
		public void Play(string stateName) { }
	}

	/// <summary>Plays nothing.</summary>
	public class AudioSource : Behaviour
	{
		public void Play() { }
	}

	/// <summary>Emits nothing.</summary>
	public class ParticleSystem : Component
	{
		public void Play() { }
	}

	public class Camera : Behaviour
	{
		/// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (var g in Engine.Objects)
					if (g.activeInHierarchy && g.tag == "MainCamera" && g.GetComponent<Camera>() is Camera c && c.enabled) return c;
				return null;
			}
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
	}

	public static class Physics
	{
		/// <summary>There are no colliders: nothing is hit.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			return false;
		}
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
	}

	/// <summary>Draws nothing (OnGUI is never called by this stand-in).</summary>
	public static class GUI
	{
		public static void Label(Rect position, string text, GUIStyle style) { }
	}
}
