// Stand-in for the engine's transforms: local position, rotation and scale under a parent; world values derive.
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent => parentTransform;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		internal N.Matrix4x4 localToWorld
		{
			get
			{
				N.Matrix4x4 local = N.Matrix4x4.CreateScale(localScale.N) * N.Matrix4x4.CreateFromQuaternion(localRotation.N) * N.Matrix4x4.CreateTranslation(localPosition.N);
				return parent == null ? local : local * parent.localToWorld;
			}
		}

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
			set { localPosition = parent == null ? value : parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// Private here, while Unity exposes lossyScale publicly. SetParent uses it to keep the
		/// world scale.
		/// </summary>
		Vector3 lossyScale
		{
			get
			{
				Vector3 p = parent == null ? Vector3.one : parent.lossyScale;
				return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
			}
		}

		public Vector3 TransformPoint(Vector3 point) => Vector3.From(N.Vector3.Transform(point.N, localToWorld));

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			N.Matrix4x4.Invert(localToWorld, out N.Matrix4x4 inverse);
			return Vector3.From(N.Vector3.Transform(point.N, inverse));
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
				localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
			else
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void Translate(Vector3 translation) => position += rotation * translation;

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 position = this.position, scale = lossyScale;
			Quaternion rotation = this.rotation;
			bool wasActive = gameObject.activeInHierarchy;
			Detach();
			parentTransform = parent;
			if (parent == null)
				Scene.roots.Add(gameObject);
			else
				parent.children.Add(this);
			if (worldPositionStays)
			{
				Vector3 p = parent == null ? Vector3.one : parent.lossyScale;
				SetPositionAndRotation(position, rotation);
				localScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
			}
			Scene.ActivationChanged(gameObject, wasActive);
		}

		internal void Detach()
		{
			if (parent == null)
				Scene.roots.Remove(gameObject);
			else
				parent.children.Remove(this);
			parentTransform = null;
		}

		/// Finds a child by name, inactive ones included; "a/b" goes down the path.
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string name in path.Split('/'))
			{
				current = current.children.Find(c => c.gameObject.name == name);
				if (current == null)
					return null;
			}
			return current;
		}

		internal virtual void CopyTo(Transform copy)
		{
			copy.localPosition = localPosition;
			copy.localRotation = localRotation;
			copy.localScale = localScale;
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// There are no anchors or pivot here: rect is always centred with exactly sizeDelta as its
		/// size. In Unity the pivot places it, and stretched anchors add the parent's size.
		/// </summary>
		public Vector2 sizeDelta { get; set; }

		/// Centred on the transform, of size sizeDelta.
		public Rect rect => new Rect(-sizeDelta / 2, sizeDelta);

		internal override void CopyTo(Transform copy)
		{
			base.CopyTo(copy);
			((RectTransform)copy).sizeDelta = sizeDelta;
		}
	}
}
