// Stand-in for the Unity engine: UnityEngine.GameObject (components, active state, global lookups).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;
		internal bool keepOnLoad;
		internal Vector2 viewSize = new Vector2(1, 1);

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			Attach(new Transform());
			if (inScene)
				PlayerLoop.Bring(this);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject => this;
		public bool activeSelf { get; internal set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// This stub accepts any string as a tag, while Unity throws when the tag is not defined in
		/// its tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public void SetActive(bool value)
		{
			if (activeSelf == value)
				return;
			activeSelf = value;
			PlayerLoop.RefreshLife(this);
		}

		internal void Attach(Component component)
		{
			component.gameObject = this;
			if (component is Transform t)
				transform = t;
			components.Add(component);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			foreach (var required in Required(componentType))
				AddComponent(required);
			var component = (Component)Activator.CreateInstance(componentType, true);
			Attach(component);
			if (inScene)
				PlayerLoop.Bring(component);
			return component;
		}

		// What [RequireComponent] on the type asks for and the object lacks.
		internal Type[] Required(Type componentType)
		{
			return componentType.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>()
				.Select(r => r.m_Type0).Where(t => GetComponent(t) == null).Distinct().ToArray();
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.isDestroyed);

		public T[] GetComponents<T>() => components.Where(c => c is T && !c.isDestroyed).Cast<T>().ToArray();

		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			if (includeInactive || activeInHierarchy)
				Collect(found, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive)
		{
			found.AddRange(GetComponents<T>());
			foreach (var child in transform.children)
				if (includeInactive || child.gameObject.activeSelf)
					child.gameObject.Collect(found, includeInactive);
		}

		public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			for (var t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					found.AddRange(t.gameObject.GetComponents<T>());
			return found.ToArray();
		}

		// Active scene objects only; "A/B" matches B whose parent is named A.
		public static GameObject Find(string name)
		{
			var path = name.Trim('/').Split('/');
			foreach (var candidate in PlayerLoop.SceneObjects())
			{
				if (candidate.name != path[path.Length - 1] || !candidate.activeInHierarchy)
					continue;
				var t = candidate.transform;
				int i = path.Length - 2;
				for (; i >= 0 && t.parent != null && t.parent.name == path[i]; i--)
					t = t.parent;
				if (i < 0 && (!name.StartsWith("/") || t.parent == null))
					return candidate;
			}
			return null;
		}

		/// <summary>
		/// An undefined tag gives an empty array in this stub, while Unity throws for a tag that is
		/// not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return PlayerLoop.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}
}
