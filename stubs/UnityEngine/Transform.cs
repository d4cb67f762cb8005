// Stand-in for the Unity engine: UnityEngine.Transform (hierarchy, local and world pose).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value.x, value.y, value.z); }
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

		public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public void SetParent(Transform newParent)
		{
			if (ReferenceEquals(newParent, parentTransform))
				return;
			Vector3 worldPosition = position, worldScale = lossyScale;
			Quaternion worldRotation = rotation;
			AttachTo(newParent);
			position = worldPosition;
			rotation = worldRotation;
			var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
			localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			if (gameObject.inScene)
				PlayerLoop.RefreshLife(gameObject);
		}

		static float Divide(float a, float b) => b == 0 ? 0 : a / b;

		internal void AttachTo(Transform newParent)
		{
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
		}

		internal Vector3 TransformPoint(Vector3 point)
		{
			var inParent = localRotation * Vector3.Scale(localScale, point) + localPosition;
			return parent == null ? inParent : parent.TransformPoint(inParent);
		}

		internal Vector3 InverseTransformPoint(Vector3 point)
		{
			var inParent = parent == null ? point : parent.InverseTransformPoint(point);
			var unrotated = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(Divide(unrotated.x, localScale.x), Divide(unrotated.y, localScale.y), Divide(unrotated.z, localScale.z));
		}

		// Direct children, inactive ones included; "A/B" walks down one level per name.
		public Transform Find(string name)
		{
			var found = this;
			foreach (var part in name.Split('/'))
			{
				found = found.children.Find(child => child.name == part);
				if (found == null)
					return null;
			}
			return found;
		}

		public Transform FindChild(string name) => Find(name);

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	/// <summary>
	/// This stub's RectTransform has an empty body and adds nothing to Transform, unlike Unity,
	/// whose RectTransform carries anchors, pivot and size for UI layout.
	/// </summary>
	public class RectTransform : Transform
	{
	}
}
