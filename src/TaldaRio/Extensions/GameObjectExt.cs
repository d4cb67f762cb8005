/*
 * Extension helpers for game objects and components: getting or adding components, null-aware
 * access, hierarchy paths, child iteration and renderer visibility and sorting. Several overloads
 * on Component only forward to the GameObject version. The sorting setters come in two forms: one
 * changes only the object's own renderers, and the other changes every renderer below it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Extensions
{
	public static class GameObjectExt
	{
		public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
		{
			var component = gameObject.GetComponent<T>();
			// Unity's overloaded != treats a destroyed component as missing, so a new one is added
			// in its place.
			return component != null ? component : gameObject.AddComponent<T>();
		}

		public static T GetOrAddComponent<T>(this Component component) where T : Component
		{
			return component.gameObject.GetOrAddComponent<T>();
		}

		public static bool ValidGameObject(this Component component)
		{
			// Also false for a destroyed component, through Unity's null comparison.
			return component != null && component.gameObject != null;
		}

		public static bool ValidGameObject(this GameObject gameObject)
		{
			return gameObject != null;
		}

		public static GameObject GetGameObjectSafe(this Component component)
		{
			return component != null ? component.gameObject : null;
		}

		public static string GetGameObjectPath(this GameObject gameObject)
		{
			var path = gameObject.name;
			// Walks up to the root, so a Button under Panel under Root gives "Root/Panel/Button".
			for (var parent = gameObject.transform.parent; parent != null; parent = parent.parent)
			{
				path = parent.name + "/" + path;
			}
			return path;
		}

		public static string GetGameObjectPath(this Component component)
		{
			return component.gameObject.GetGameObjectPath();
		}

		/// <summary>
		/// Shows or hides every renderer below the component without deactivating anything.
		/// </summary>
		public static void SetVisible(this Component component, bool visible)
		{
			foreach (var renderer in component.GetComponentsInChildren<Renderer>(true))
			{
				renderer.enabled = visible;
			}
		}

		public static IEnumerable<Transform> Children(this Transform transform)
		{
			foreach (Transform child in transform)
			{
				yield return child;
			}
		}

		public static string GetSortingLayer(this GameObject gameObject)
		{
			// Takes the first renderer on the object or an active child; inactive children are
			// skipped.
			var renderer = gameObject.GetComponentInChildren<Renderer>();
			return renderer != null ? renderer.sortingLayerName : null;
		}

		public static string GetSortingLayer(this Component component)
		{
			return component.gameObject.GetSortingLayer();
		}

		public static int GetSortingOrder(this Component component)
		{
			var renderer = component.GetComponentInChildren<Renderer>();
			// Zero when there is no renderer, the same as a renderer's default order.
			return renderer != null ? renderer.sortingOrder : 0;
		}

		public static void SetSortingLayer(this GameObject gameObject, string sortingLayer)
		{
			// Only the object's own renderers change; SetSortingLayerRecursively also reaches the
			// children.
			foreach (var renderer in gameObject.GetComponents<Renderer>())
			{
				renderer.sortingLayerName = sortingLayer;
			}
		}

		public static void SetSortingOrder(this GameObject gameObject, int sortingOrder)
		{
			foreach (var renderer in gameObject.GetComponents<Renderer>())
			{
				renderer.sortingOrder = sortingOrder;
			}
		}

		public static void SetSortingLayerRecursively(this GameObject gameObject, string sortingLayer)
		{
			// Passing true includes renderers on inactive children.
			foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(true))
			{
				renderer.sortingLayerName = sortingLayer;
			}
		}

		/// <summary>
		/// Adds the delta to the sorting order of every renderer below the object that passes the filter.
		/// </summary>
		public static void IncSortingOrderRecursively(this GameObject gameObject, int delta, Func<Renderer, bool> filter = null)
		{
			// Inactive children are included; with delta 2, a renderer at order 5 moves to 7.
			foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(true))
			{
				if (filter == null || filter(renderer))
				{
					renderer.sortingOrder += delta;
				}
			}
		}
	}
}
