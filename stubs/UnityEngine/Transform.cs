// Stand-in for the Unity engine: Transform, the hierarchy and placement of a GameObject. World
// position and rotation are composed from the local values up the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;

		public Transform parent { get => parentTransform; set => SetParent(value, true); }
		public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }

		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
			set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

		/// <summary>
		/// Scale is left out here because this Transform has none, unlike Unity's TransformPoint
		/// and InverseTransformPoint, which also apply the transform's scale.
		/// </summary>
		internal Vector3 TransformPoint(Vector3 p) => position + rotation * p;

		internal Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);

		/// <summary>Moves along the object's own axes, as the engine does by default.</summary>
		public void Translate(Vector3 translation, Space relativeTo = Space.Self) => position += relativeTo == Space.World ? translation : rotation * translation;

		public void LookAt(Transform target) { if (target != null) LookAt(target.position); }
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, Vector3.up);
		}

		public void SetParent(Transform newParent) => SetParent(newParent, true);
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			for (var t = newParent; t != null; t = t.parentTransform)
				if (t == this) { Debug.LogError("Cannot make " + name + " a child of itself"); return; }
			Vector3 p = position; Quaternion r = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
			}
			Engine.Reparent(this);
		}

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	public enum Space { World, Self }
}
