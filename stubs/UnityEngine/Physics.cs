// Stand-in for the Unity engine: Rigidbody, Rigidbody2D and Collider2D. No simulation: bodies only keep their sleep state,
// and a 2D collider is a box of its view's size around the object.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public bool detectCollisions = true;
		bool sleeping;

		public void WakeUp() => sleeping = false;
		public void Sleep() => sleeping = true;
		public bool IsSleeping() => sleeping;
	}

	public class Rigidbody2D : Component
	{
		bool sleeping;

		public void WakeUp() => sleeping = false;
		public void Sleep() => sleeping = true;
		public bool IsSleeping() => sleeping;
	}

	public class Collider2D : Behaviour
	{
		public bool OverlapPoint(Vector2 point)
		{
			Vector3 center = transform.position, scale = transform.lossyScale;
			var size = gameObject.viewSize;
			return Mathf.Abs(point.x - center.x) <= Mathf.Abs(size.x * scale.x) / 2 && Mathf.Abs(point.y - center.y) <= Mathf.Abs(size.y * scale.y) / 2;
		}
	}
}
