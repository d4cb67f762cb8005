/*
 * Extension helpers measure widgets in world space from their renderers: a visibility test, the
 * lowest sorting order, one renderer's bounds or the union of all below an object, scaled bounds,
 * and 2D containment on x and y. A static set filled by SetIgnoreBounds is shared by every call
 * and drops those objects and their subtrees from GetMaxBounds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TaldaRio.UI.Extensions
{
	/// <summary>
	/// Bounds, visibility and input-order helpers for widgets.
	/// </summary>
	public static class BoundsExt
	{
		private static readonly HashSet<GameObject> ignoredBounds = new HashSet<GameObject>();

		public static bool IsVisible(this Component component)
		{
			var renderers = component.GetComponentsInChildren<Renderer>();
			// An active object with no renderers counts as visible; otherwise at least one
			// renderer must be enabled.
			return component.gameObject.activeInHierarchy && (renderers.Length == 0 || renderers.Any(r => r.enabled));
		}

		public static int GetLowestSortingOrderInChildren(this Component component)
		{
			var renderers = component.GetComponentsInChildren<Renderer>();
			return renderers.Length == 0 ? 0 : renderers.Min(r => r.sortingOrder);
		}

		/// <summary>
		/// Leaves the object (and what is below it) out of its parents' bounds.
		/// </summary>
		public static void SetIgnoreBounds(this Component component, bool ignore)
		{
			if (ignore)
			{
				ignoredBounds.Add(component.gameObject);
			}
			else
			{
				ignoredBounds.Remove(component.gameObject);
			}
		}

		/// <summary>
		/// Bounds of the object's own renderer, or of everything below it when it has none.
		/// </summary>
		public static Bounds GetBounds(this GameObject gameObject)
		{
			var renderer = gameObject.GetComponent<Renderer>();
			return renderer != null ? renderer.bounds : gameObject.GetMaxBounds();
		}

		/// <summary>
		/// Bounds of every active renderer below the object, except below children named in ignore.
		/// </summary>
		public static Bounds GetMaxBounds(this GameObject gameObject, string[] ignore = null)
		{
			// With no unignored renderer the result is a zero-size box at the object's position;
			// the first renderer replaces it rather than merging, so that position is not forced
			// into the union.
			var bounds = new Bounds(gameObject.transform.position, Vector3.zero);
			var first = true;
			foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>())
			{
				if (IsIgnored(renderer.transform, gameObject.transform, ignore))
				{
					continue;
				}
				if (first)
				{
					bounds = renderer.bounds;
					first = false;
				}
				else
				{
					bounds.Encapsulate(renderer.bounds);
				}
			}
			return bounds;
		}

		public static Bounds GetScaledBounds(this Component component, float scale)
		{
			return Scale(component.gameObject.GetBounds(), scale);
		}

		public static Bounds GetScaledMaxBounds(this Component component, float scale)
		{
			return Scale(component.gameObject.GetMaxBounds(), scale);
		}

		public static bool Contains2D(this Bounds bounds, Vector2 point)
		{
			// Ignores z, and points on an edge count as inside.
			return point.x >= bounds.min.x && point.x <= bounds.max.x && point.y >= bounds.min.y && point.y <= bounds.max.y;
		}

		public static bool ContainsOther2D(this Bounds bounds, Bounds other)
		{
			return bounds.Contains2D(other.min) && bounds.Contains2D(other.max);
		}

		private static bool IsIgnored(Transform transform, Transform root, string[] ignore)
		{
			// Walks up from the renderer and stops before the root, so the root's own renderers
			// are never left out by its own ignore mark or name.
			for (var current = transform; current != root; current = current.parent)
			{
				if (ignoredBounds.Contains(current.gameObject) || (ignore != null && ignore.Contains(current.name)))
				{
					return true;
				}
			}
			return false;
		}

		private static Bounds Scale(Bounds bounds, float scale)
		{
			// Scales size about the center: a scale of 2 doubles width and height and keeps the
			// center.
			return new Bounds(bounds.center, bounds.size * scale);
		}
	}
}
