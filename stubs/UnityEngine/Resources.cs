// Stand-in for the Unity engine: UnityEngine.Resources. Prefabs are JSON views in the output's Resources folder (see ViewLoader);
// other files there load as TextAsset. No art: textures, sounds and the like load as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path) => Load(path, typeof(Object));

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		// A view loads as its root GameObject (or a component of it), any file as a TextAsset when one is asked for.
		public static Object Load(string path, Type systemTypeInstance)
		{
			bool text = systemTypeInstance == typeof(TextAsset);
			if (!loaded.TryGetValue((text ? "text:" : "") + path, out var asset))
			{
				var file = Path.Combine(ViewLoader.Folder("Resources"), path);
				var directory = Path.GetDirectoryName(file);
				var found = Directory.Exists(directory) ? Directory.GetFiles(directory, Path.GetFileName(file) + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(file)).ToArray() : new string[0];
				var view = text ? null : found.FirstOrDefault(f => f.EndsWith(".json") && ViewLoader.IsView(f));
				if (view != null)
					asset = ViewLoader.Build(File.ReadAllText(view), view).Single();
				else if (found.Length > 0)
					asset = new TextAsset(File.ReadAllText(found[0])) { name = Path.GetFileName(path) };
				loaded[(text ? "text:" : "") + path] = asset;
			}
			if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(systemTypeInstance))
				return prefab.GetComponent(systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		// Loaded at once; the request is done when yielded.
		public static ResourceRequest LoadAsync(string path) => new ResourceRequest { asset = Load(path), isDone = true };

		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };

		// Scene objects and loaded assets, inactive ones included.
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			var roots = PlayerLoop.SceneObjects().Where(g => g.transform.parent == null).Concat(loaded.Values.OfType<GameObject>());
			var all = loaded.Values.Where(a => a != null && !(a is GameObject)).ToList();
			foreach (var root in roots)
				foreach (var transform in root.GetComponentsInChildren<Transform>(true))
				{
					all.Add(transform.gameObject);
					all.AddRange(transform.gameObject.components);
				}
			return all.Where(type.IsInstanceOfType).ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}
}
