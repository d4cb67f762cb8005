// Stand-in for the Unity engine: UnityEngine.Object, base of every engine object (equal to null once destroyed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool isDestroyed;

		public string name
		{
			get { return this is Component component ? component.gameObject.name : objectName; }
			set { if (this is Component component) component.gameObject.name = value; else objectName = value; }
		}

		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
		public override int GetHashCode() => base.GetHashCode();

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.isDestroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static Object Instantiate(Object original) => Copy(original, null, Quaternion.identity);

		public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, Quaternion.identity);

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Copy(original, position, rotation);

		// The copy is placed before its Awake runs, as in Unity.
		static Object Copy(Object original, Vector3? position, Quaternion rotation)
		{
			var map = new Dictionary<Object, Object>();
			if (original is GameObject gameObject)
				return Clone(gameObject, map, position, rotation);
			if (original is Component component)
			{
				Clone(component.gameObject, map, position, rotation);
				return map[component];
			}
			// Any other kind of object gets a shallow field copy here, so its reference fields are
			// shared with the original; Unity copies such objects, a ScriptableObject for one,
			// through serialization.
			var copy = (Object)original.MemberwiseClone();
			copy.objectName = original.name + "(Clone)";
			return copy;
		}

		public static void Destroy(Object obj) => Destroy(obj, 0);

		public static void Destroy(Object obj, float t)
		{
			if (obj)
				PlayerLoop.ScheduleDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			var gameObject = target as GameObject ?? (target as Component)?.gameObject;
			if (gameObject != null)
				gameObject.keepOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectsOfType(typeof(T)).FirstOrDefault();

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var gameObject in PlayerLoop.SceneObjects())
			{
				if (!gameObject.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(gameObject))
					found.Add(gameObject);
				foreach (var component in gameObject.components)
					if (type.IsInstanceOfType(component))
						found.Add(component);
			}
			return found.ToArray();
		}

		// Deep copy of a hierarchy: serialized fields copied, references inside the hierarchy remapped to the copy.
		static GameObject Clone(GameObject original, Dictionary<Object, Object> map, Vector3? position, Quaternion rotation)
		{
			var copy = CopyObjects(original, map);
			copy.name = original.name + "(Clone)";
			if (position.HasValue)
			{
				copy.transform.localPosition = position.Value;
				copy.transform.localRotation = rotation;
			}
			foreach (var pair in map)
				if (pair.Key is Component source && !(source is Transform))
					CopyFields(source, (Component)pair.Value, map);
			PlayerLoop.Bring(copy);
			return copy;
		}

		static GameObject CopyObjects(GameObject original, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name, false);
			copy.activeSelf = original.activeSelf;
			copy.tag = original.tag;
			copy.viewSize = original.viewSize;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (var component in original.components)
				if (!(component is Transform))
				{
					var added = (Component)Activator.CreateInstance(component.GetType(), true);
					copy.Attach(added);
					if (component is Behaviour behaviour)
						((Behaviour)added).enabledSelf = behaviour.enabledSelf;
					map[component] = added;
				}
			foreach (var child in original.transform.children)
				CopyObjects(child.gameObject, map).transform.AttachTo(copy.transform);
			return copy;
		}

		// Engine stand-in components copy all their fields; the game's scripts only their serialized ones, as Unity does.
		static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
		{
			bool engineType = source.GetType().Assembly == typeof(Object).Assembly;
			for (var type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (engineType || IsSerialized(field))
					{
						object value = CopyValue(field.GetValue(source), map, engineType);
						if (value != Skip)
							field.SetValue(target, value);
					}
		}

		internal static bool IsSerialized(FieldInfo field)
		{
			return !field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField)));
		}

		static readonly object Skip = new object();

		static object CopyValue(object value, Dictionary<Object, Object> map, bool engineType)
		{
			// A null is kept as null here, while Unity's deserialization gives a copied script an
			// empty array or list, or a new instance of a serializable class, in place of a null
			// serialized field.
			if (value == null || value is string || value.GetType().IsValueType)
				return value;
			if (value is Object reference)
				return map.TryGetValue(reference, out var mapped) ? mapped : value;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, engineType), i);
				return copy;
			}
			var type = value.GetType();
			if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (var item in list)
					copy.Add(CopyValue(item, map, engineType));
				return copy;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
			{
				var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (IsSerialized(field))
						field.SetValue(copy, CopyValue(field.GetValue(value), map, engineType));
				return copy;
			}
			return engineType ? value : Skip;
		}
	}
}
