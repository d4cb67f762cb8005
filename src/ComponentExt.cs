using UnityEngine;

/// <summary>
/// Activation helpers for components and game objects (global so every scene-graph file sees them).
/// </summary>
public static class ComponentExt
{
	public static void SetActive(this Component component, bool active)
	{
		component.gameObject.SetActive(active);
	}

	public static bool IsActive(this Component component)
	{
		return component != null && component.gameObject.activeSelf;
	}

	public static bool IsActive(this GameObject gameObject)
	{
		return gameObject != null && gameObject.activeSelf;
	}
}
