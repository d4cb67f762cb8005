using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	/// A clamped uniform B-spline (cubic, or lower with fewer points) through the world positions of its child transforms, in order
	public class BSpline : MonoBehaviour
	{
		public Vector3 GetPoint(int index)
		{
			return Points()[index];
		}

		private List<Vector3> Points()
		{
			var points = new List<Vector3>();
			foreach (Transform child in transform)
			{
				points.Add(child.position);
			}
			return points;
		}

		/// The point at t (0 = first control point, 1 = last one)
		public Vector3 Evaluate(float t)
		{
			var controlPoints = Points();
			var count = controlPoints.Count;
			var degree = System.Math.Min(3, count - 1);
			if (degree < 1)
			{
				return count == 0 ? transform.position : controlPoints[0];
			}
			t = Mathf.Clamp01(t);
			var span = System.Math.Min(degree + Mathf.FloorToInt(t * (count - degree)), count - 1);
			var points = new Vector3[degree + 1];
			for (var j = 0; j <= degree; j++)
			{
				points[j] = controlPoints[j + span - degree];
			}
			for (var r = 1; r <= degree; r++)
			{
				for (var j = degree; j >= r; j--)
				{
					var i = j + span - degree;
					var knot = Knot(i, count, degree);
					var alpha = (t - knot) / (Knot(i + degree + 1 - r, count, degree) - knot);
					points[j] = points[j - 1] * (1 - alpha) + points[j] * alpha;
				}
			}
			return points[degree];
		}

		private static float Knot(int i, int count, int degree)
		{
			return i <= degree ? 0f : i >= count ? 1f : (float)(i - degree) / (count - degree);
		}
	}
}
