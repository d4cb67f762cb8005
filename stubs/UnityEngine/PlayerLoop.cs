// Stand-in for the Unity engine: the player loop. PlayerLoop.RunFrame() runs one frame; the player and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static readonly Queue<Action> pendingLoads = new Queue<Action>();
		static bool quitSent;

		class Invocation
		{
			public MonoBehaviour owner;
			public string methodName;
			public float time, repeatRate;
			public int frame;
		}

		// Runs the action that many frames later, as an SDK answers the game: an exception in it is logged, as Unity does.
		internal static void Later(int frames, Action action) =>
			pendingLoads.Enqueue(frames > 1 ? () => Later(frames - 1, action) : (Action)(() =>
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}));

		// One frame, in Unity's order: scene loads, Start, FixedUpdate, Update, invokes, coroutines, LateUpdate, end of frame, destroys.
		public static void RunFrame()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			for (int loads = pendingLoads.Count; loads > 0; loads--)
				pendingLoads.Dequeue()();
			StartScripts();
			// FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
			// times a frame, once for each fixed timestep that the elapsed time covers.
			SendToLive("FixedUpdate");
			StartScripts();
			SendToLive("Update");
			RunInvocations();
			ResumeCoroutines(false);
			SendToLive("LateUpdate");
			ResumeCoroutines(true);
			ProcessDestroys();
			if (Application.QuitRequested && !quitSent)
			{
				quitSent = true;
				SendToAll("OnApplicationQuit");
			}
		}

		// The app ends and the engine starts empty, as for a new run in the same process: OnApplicationQuit (unless sent),
		// every object destroyed (DontDestroyOnLoad ones too, and those made while destroying), nothing queued, no input.
		public static void Reset()
		{
			if (!quitSent)
				SendToAll("OnApplicationQuit");
			for (int pass = 0; pass < 10 && sceneObjects.Count > 0; pass++)
				foreach (var gameObject in SceneObjects())
					if (gameObject.transform.parent == null)
						DestroyNow(gameObject);
			sceneObjects.Clear();
			scripts.Clear();
			coroutines.Clear();
			invocations.Clear();
			destroyQueue.Clear();
			pendingLoads.Clear();
			quitSent = Application.QuitRequested = false;
			Input.Reset();
		}

		static void SendToAll(string message, params object[] args)
		{
			foreach (var script in scripts.ToArray())
				if (script.live && !script.isDestroyed)
					Call(script, message, args);
		}

		static void SendToLive(string message)
		{
			foreach (var script in scripts.ToArray())
				if (script.live && script.started && !script.isDestroyed)
					Call(script, message);
		}

		static void StartScripts()
		{
			for (bool any = true; any;)
			{
				any = false;
				foreach (var script in scripts.ToArray())
					if (script.live && !script.started && !script.isDestroyed)
					{
						any = script.started = true;
						if (Call(script, "Start") is IEnumerator routine)
							StartCoroutine(script, routine);
					}
			}
		}

		internal static GameObject[] SceneObjects() => sceneObjects.ToArray();

		// A magic method by name on the most-derived type, whatever its accessibility; null when the script has none.
		internal static object Call(MonoBehaviour target, string methodName, params object[] args)
		{
			var type = target.GetType();
			if (!methods.TryGetValue((type, methodName, args.Length), out var method))
			{
				for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
				methods[(type, methodName, args.Length)] = method;
			}
			if (method == null)
				return null;
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// Puts a new object (or a copied or loaded hierarchy) into the scene: Awake and OnEnable where active.
		// Every object of the roots is in the scene before the first of them gets Awake.
		internal static void Bring(params GameObject[] roots)
		{
			foreach (var gameObject in roots.SelectMany(Hierarchy))
			{
				gameObject.inScene = true;
				sceneObjects.Add(gameObject);
				scripts.AddRange(gameObject.components.OfType<MonoBehaviour>());
			}
			foreach (var root in roots)
				RefreshLife(root);
		}

		internal static void Bring(Component component)
		{
			if (component is MonoBehaviour script)
			{
				scripts.Add(script);
				RefreshLife(script);
			}
		}

		static List<GameObject> Hierarchy(GameObject root)
		{
			var all = new List<GameObject> { root };
			for (int i = 0; i < all.Count; i++)
				all.AddRange(all[i].transform.children.Select(child => child.gameObject));
			return all;
		}

		internal static void RefreshLife(GameObject root)
		{
			foreach (var gameObject in Hierarchy(root))
				foreach (var script in gameObject.components.OfType<MonoBehaviour>().ToArray())
					RefreshLife(script);
		}

		internal static void RefreshLife(MonoBehaviour script)
		{
			if (script.isDestroyed || !script.gameObject.inScene)
				return;
			bool active = script.gameObject.activeInHierarchy;
			if (active && !script.awoken)
			{
				script.awoken = true;
				Call(script, "Awake");
			}
			bool live = script.enabledSelf && script.gameObject.activeInHierarchy && !script.isDestroyed;
			if (live && !script.live)
			{
				script.live = true;
				Call(script, "OnEnable");
			}
			else if (!live && script.live)
			{
				script.live = false;
				Call(script, "OnDisable");
				if (!script.gameObject.activeInHierarchy)
					StopCoroutines(c => c.owner == script);
			}
		}

		internal static void ScheduleDestroy(Object obj, float time) => destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));

		static void ProcessDestroys()
		{
			var due = destroyQueue.FindAll(entry => entry.Value <= Time.time);
			destroyQueue.RemoveAll(entry => entry.Value <= Time.time);
			foreach (var entry in due)
				DestroyNow(entry.Key);
		}

		// OnDisable, then OnDestroy of every script that woke, then the objects become null.
		internal static void DestroyNow(Object obj)
		{
			if (!obj)
				return;
			if (obj is GameObject root)
			{
				var all = Hierarchy(root);
				var rootScripts = all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
				foreach (var script in rootScripts)
					if (script.live)
					{
						script.live = false;
						Call(script, "OnDisable");
					}
				foreach (var script in rootScripts)
					if (script.awoken)
						Call(script, "OnDestroy");
				root.transform.AttachTo(null);
				foreach (var gameObject in all)
				{
					gameObject.isDestroyed = true;
					sceneObjects.RemoveAll(g => ReferenceEquals(g, gameObject));
					foreach (var component in gameObject.components)
						Forget(component);
				}
			}
			else if (obj is Component component)
			{
				if (component is MonoBehaviour script)
				{
					if (script.live)
					{
						script.live = false;
						Call(script, "OnDisable");
					}
					if (script.awoken)
						Call(script, "OnDestroy");
				}
				component.gameObject.components.RemoveAll(c => ReferenceEquals(c, component));
				Forget(component);
			}
			else
				obj.isDestroyed = true;
		}

		static void Forget(Component component)
		{
			component.isDestroyed = true;
			if (component is MonoBehaviour script)
			{
				scripts.RemoveAll(s => ReferenceEquals(s, script));
				StopCoroutines(c => c.owner == script);
				CancelInvokes(script, null);
			}
		}

		// Single-mode scene change: every root object not kept by DontDestroyOnLoad goes at once.
		internal static void DestroyScene()
		{
			foreach (var gameObject in SceneObjects())
				if (gameObject.transform.parent == null && !gameObject.keepOnLoad)
					DestroyNow(gameObject);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.inScene || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(owner, routine);
			coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		static void Step(Coroutine coroutine)
		{
			bool more;
			try
			{
				more = coroutine.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more || coroutine.done)
			{
				coroutine.done = true;
				coroutines.Remove(coroutine);
				return;
			}
			var yielded = coroutine.routine.Current;
			if (yielded is IEnumerator nested)
				yielded = StartCoroutine(coroutine.owner, nested);
			coroutine.waitingFor = yielded;
			coroutine.waitFrame = Time.frameCount;
			if (yielded is WaitForSeconds wait)
				coroutine.waitUntil = Time.time + wait.seconds;
		}

		static bool Ready(Coroutine coroutine, bool endOfFrame)
		{
			if (coroutine.waitingFor is WaitForEndOfFrame)
				return endOfFrame;
			if (endOfFrame || Time.frameCount <= coroutine.waitFrame)
				return false;
			switch (coroutine.waitingFor)
			{
				case WaitForSeconds _: return Time.time >= coroutine.waitUntil;
				case Coroutine inner: return inner.done;
				case AsyncOperation operation: return operation.isDone;
				// Any other yield, null included, resumes in the next frame after Update here;
				// Unity resumes a coroutine that yields WaitForFixedUpdate right after FixedUpdate
				// instead.
				default: return true;
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (var coroutine in coroutines.ToArray())
				if (!coroutine.done && Ready(coroutine, endOfFrame))
					Step(coroutine);
		}

		internal static void StopCoroutines(Predicate<Coroutine> match)
		{
			foreach (var coroutine in coroutines.FindAll(match))
			{
				coroutine.done = true;
				coroutines.Remove(coroutine);
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
		{
			invocations.Add(new Invocation { owner = owner, methodName = methodName, time = Time.time + time, repeatRate = repeatRate, frame = Time.frameCount });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string methodName)
		{
			invocations.RemoveAll(i => i.owner == owner && (methodName == null || i.methodName == methodName));
		}

		static void RunInvocations()
		{
			foreach (var invocation in invocations.ToArray())
			{
				if (!invocations.Contains(invocation) || invocation.time > Time.time || invocation.frame >= Time.frameCount)
					continue;
				if (invocation.repeatRate > 0)
					invocation.time += invocation.repeatRate;
				else
					invocations.Remove(invocation);
				Call(invocation.owner, invocation.methodName);
			}
		}
	}
}
