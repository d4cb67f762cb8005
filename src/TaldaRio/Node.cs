/*
 * A MonoBehaviour base class that turns Unity lifecycle and visibility messages into virtual
 * hooks, each followed by an optional post-delegate. It keeps a list of NodeActions that
 * GameController drives through UpdateActions: RunAction registers the node with AddNode, and the
 * node is removed again once the list empties. It finds child components by name, loads downloaded
 * images onto quads, and loads popups asynchronously from Resources. Static counters and a static
 * loading-popup list are shared by every Node and back the uniqueness checks. OnDestroy
 * unregisters updates, stops actions, then calls OnDie, which clears server listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;
using Object = UnityEngine.Object;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;
using TaldaRio.UI.UITypes;

namespace TaldaRio
{
	public class Node : MonoBehaviour, IUpdateHandler
	{
		/// <summary>
		/// Signature of the static OnPopupVisibilityChanged event, which LoadPopupAsync raises for
		/// every popup it creates.
		/// </summary>
		public delegate void OnPopupVisibilityChangedDelegate(Popup p, bool visible);

		/// <summary>
		/// Scale set by OnAwake in play mode and by UpdateScale.
		/// </summary>
		[HideInInspector]
		public Vector3 DefaultScale;

		/// <summary>
		/// Actions stepped by UpdateActions; stays null until the first successful RunAction.
		/// </summary>
		public List<NodeAction> RunningActions;

		public static event OnPopupVisibilityChangedDelegate OnPopupVisibilityChanged;

		public Action<Node> OnPostAwake;
		public Action<Node> OnPostReset;
		public Action<Node> OnPostStart;
		public Action<Node> OnPostDie;
		public Action<Node, bool> OnPostActivate;
		public Action<Node, bool> OnPostVisilibity;

		/// <summary>
		/// The show/hide animation started by ShowNode, kept so a later ShowNode call can stop it
		/// before starting another.
		/// </summary>
		private NodeAction showHideAnim = null;

		/// <summary>
		/// Cached in OnAwake only while playing; outside play mode it stays null, which is why
		/// ClearServerListeners checks it.
		/// </summary>
		protected GameClient gameClient;

		/// <summary>
		/// Shared by all nodes: DownloadImage increments it before a request and its callback
		/// decrements it.
		/// </summary>
		protected static int activeDownloads = 0;

		protected int defaultZ;

		protected static List<WidgetContainer> openWidgetContainers = new List<WidgetContainer>(8);

		/// <summary>
		/// Reads and writes Time.timeScale directly, so it affects the whole game, not just this
		/// node.
		/// </summary>
		public static float Slomo
		{
			get { return Time.timeScale; }
			set { Time.timeScale = value; }
		}

		#region IUpdateHandler

		public void HandleUpdate()
		{
			OnUpdate();
		}

		protected virtual void OnUpdate()
		{
		}

		public void HandleLateUpdate()
		{
			OnLateUpdate();
		}

		protected virtual void OnLateUpdate()
		{
		}

		/// <summary>
		/// The default order is 0; subclasses override it to be ordered differently by the update
		/// dispatcher.
		/// </summary>
		public virtual int GetUpdateOrder()
		{
			return 0;
		}

		/// <summary>
		/// Updates only when the game object is valid and this component is active and enabled.
		/// </summary>
		public virtual bool CanUpdate()
		{
			return this.ValidGameObject() && isActiveAndEnabled;
		}

		#endregion

		/// <summary>
		/// Ignores the request while Traveler.IsTraveling, so the time scale in effect at that
		/// moment is kept.
		/// </summary>
		public static void SetSlomo(float slomo)
		{
			if (!Traveler.IsTraveling)
			{
				Slomo = slomo;
			}
		}

		/// <summary>
		/// A 3D body gets detectCollisions toggled and is woken or put to sleep. A 2D body is only
		/// woken or slept, because Rigidbody2D has no detectCollisions flag here. A node with
		/// neither body is left unchanged.
		/// </summary>
		public virtual void SetCollisions(bool enable)
		{
			if (GetComponent<Rigidbody>() != null)
			{
				GetComponent<Rigidbody>().detectCollisions = enable;
				if (enable)
				{
					GetComponent<Rigidbody>().WakeUp();
				}
				else
				{
					GetComponent<Rigidbody>().Sleep();
				}
			}
			if (GetComponent<Rigidbody2D>() != null)
			{
				if (enable)
				{
					GetComponent<Rigidbody2D>().WakeUp();
				}
				else
				{
					GetComponent<Rigidbody2D>().Sleep();
				}
			}
		}

		/// <summary>
		/// A 3D body counts as colliding if it is awake or detectCollisions is on. A 2D body counts
		/// only if it is awake. Returns false when there is no body.
		/// </summary>
		public virtual bool HasCollisions()
		{
			return (GetComponent<Rigidbody>() != null &&
			        (!GetComponent<Rigidbody>().IsSleeping() || GetComponent<Rigidbody>().detectCollisions)) ||
			       (GetComponent<Rigidbody2D>() != null && !GetComponent<Rigidbody2D>().IsSleeping());
		}


		public static Scene CurrentScene
		{
			get { return GameController.GetCurrentScene(); }
		}

		/// <summary>
		/// Reads GameClient.Instance each time rather than the cached gameClient field, so it also
		/// works outside play mode.
		/// </summary>
		public IShouter CurrentShouter
		{
			get { return GameClient.Instance.Shouter; }
		}


		public bool IsActive
		{
			get { return ComponentExt.IsActive(this); }
		}

		public bool IsActiveInHierarchy
		{
			get { return gameObject.activeInHierarchy; }
		}

		public Vector2 InitialPosition { get; private set; }

		public Vector3 InitialPosition3 { get; private set; }

		public Vector2 InitialPositionAbsolute { get; private set; }

		public Vector3 InitialPositionAbsolute3 { get; private set; }

		public Vector2 InitialScale { get; private set; }

		public Quaternion InitialRotation { get; private set; }

		public Quaternion InitialRotationAbsolute { get; private set; }

		#region Unity Lifecycle

		/// <summary>
		/// The initial transform values are captured after OnAwake, so any transform change a
		/// subclass makes in OnAwake becomes the initial value. The Vector2 variants drop z.
		/// </summary>
		public void Awake()
		{
			OnAwake();
			InitialPosition = transform.localPosition;
			InitialPositionAbsolute = transform.position;
			InitialPosition3 = transform.localPosition;
			InitialPositionAbsolute3 = transform.position;
			InitialScale = transform.localScale;
			InitialRotation = transform.localRotation;
			InitialRotationAbsolute = transform.rotation;
			if (OnPostAwake != null)
			{
				OnPostAwake(this);
			}
		}

		public void Reset()
		{
			OnReset();
			if (OnPostReset != null)
			{
				OnPostReset(this);
			}
		}

		public void Start()
		{
			OnStart();
			if (OnPostStart != null)
			{
				OnPostStart(this);
			}
		}

		/// <summary>
		/// Unregistering first keeps the dispatcher from calling this node during teardown.
		/// StopAllActions runs here and again in the base OnDie; the second call finds an empty
		/// list.
		/// </summary>
		public void OnDestroy()
		{
			GameController.UnregisterUpdateCallback(this);

			StopAllActions();

			OnDie();
			if (OnPostDie != null)
			{
				OnPostDie(this);
			}
		}

		/// <summary>
		/// Runs only in the editor outside play mode, so OnEditorChanged never fires during
		/// gameplay.
		/// </summary>
		public void OnValidate()
		{
			if (!Application.isPlaying)
			{
				OnEditorChanged();
			}
		}

		public void OnEnable()
		{
			OnActiveChanged(true);
			if (OnPostActivate != null)
			{
				OnPostActivate(this, true);
			}
		}

		public void OnDisable()
		{
			OnActiveChanged(false);
			if (OnPostActivate != null)
			{
				OnPostActivate(this, false);
			}
		}

		/// <summary>
		/// Subclasses overriding this should call base, or gameClient and DefaultScale stay unset.
		/// </summary>
		protected virtual void OnAwake()
		{
			if (Application.isPlaying)
			{
				gameClient = GameClient.Instance;
				DefaultScale = gameObject.transform.localScale;
			}
		}

		protected virtual void OnReset()
		{
		}

		/// <summary>
		/// The base Start registers server commands. An override that skips base will not
		/// subscribe.
		/// </summary>
		protected virtual void OnStart()
		{
			RegisterServerCommands();
		}

		protected virtual void OnDie()
		{
			StopAllActions();
			ClearServerListeners();
		}

		protected virtual void OnEditorChanged()
		{
		}

		protected virtual void OnActiveChanged(bool bEnable)
		{
		}

		#endregion

		#region Visibility

		public void OnBecameInvisible()
		{
			OnVisibilityChanged(false);
			if (OnPostVisilibity != null)
			{
				OnPostVisilibity(this, false);
			}
		}

		public void OnBecameVisible()
		{
			OnVisibilityChanged(true);
			if (OnPostVisilibity != null)
			{
				OnPostVisilibity(this, true);
			}
		}

		protected virtual void OnVisibilityChanged(bool visible)
		{
		}

		#endregion

		#region Commands

		protected virtual void RegisterServerCommands()
		{
		}

		#endregion

		/// <summary>
		/// Uses the cached gameClient, so it needs OnAwake to have run in play mode.
		/// </summary>
		public T GetShouter<T>() where T : IShouter
		{
			return gameClient.GetShouter<T>();
		}

		public T GetAnimManager<T>() where T : IAnimationManager
		{
			return gameClient.GetAnimManager<T>();
		}

		#region Server

		/// <summary>
		/// Listeners are keyed by this node and the event name, which lets ClearServerListeners
		/// drop all of them at once.
		/// </summary>
		protected void SubscribeToServerEvent(string name, Action<ServerCommand> handler)
		{
			gameClient.RegisterServerListener(this, name, handler);
		}

		/// <summary>
		/// Unwraps the "params" entry of the SmartFox event. The handler gets null when that entry
		/// is not an ISFSObject.
		/// </summary>
		protected void SubscribeToServerExtension(string name, Action<ISFSObject> handler)
		{
			gameClient.RegisterServerListener(this, name,
				command => handler.Invoke(command.SmartFoxEvent.Params["params"] as ISFSObject));
		}

		protected void UnsubscribeToServerEvent(string name)
		{
			gameClient.UnregisterServerListener(this, name);
		}

		public virtual void ClearServerListeners()
		{
			if (gameClient != null)
			{
				gameClient.UnregisterServerListener(this);
			}
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// Keeps DefaultScale and the live localScale in step.
		/// </summary>
		public void UpdateScale(Vector3 scale)
		{
			DefaultScale = scale;
			gameObject.transform.localScale = DefaultScale;
		}

		public Transform GetTransform(string targetTransform)
		{
			return GetWidget<Transform>(targetTransform);
		}

		public GameObject GetGameObject(string targetGameObject)
		{
			var result = GetWidget<Transform>(targetGameObject);
			return result ? result.gameObject : null;
		}

		public tk2dBaseSprite GetBaseSprite(string sprite)
		{
			return GetWidget<tk2dBaseSprite>(sprite);
		}

		public tk2dSprite GetSprite(string sprite)
		{
			return GetWidget<tk2dSprite>(sprite);
		}

		public tk2dSlicedSprite GetSlicedSprite(string sprite)
		{
			return GetWidget<tk2dSlicedSprite>(sprite);
		}

		public Button GetButton(string button)
		{
			return GetWidget<Button>(button);
		}

		public CheckBox GetCheckBox(string checkBox)
		{
			return GetWidget<CheckBox>(checkBox);
		}

		public tk2dTextMesh GetLabel(string label)
		{
			return GetWidget<tk2dTextMesh>(label);
		}

        public Avatar GetAvatar(string avatar) {
            return GetWidget<Avatar>(avatar);
        }


        public Node GetNode(string node)
        {
            return GetWidget<Node>(node);
        }

		public ParticleEmitter GetParticleEmitter(string targetParticleEmitter)
		{
			return GetWidget<ParticleEmitter>(targetParticleEmitter);
		}

		/// <summary>
		/// GameObject.Find searches the whole scene by name, not just this node's children. Returns
		/// null when no object has that name or it lacks a T.
		/// </summary>
		public T GetWidget<T>(string widgetName) where T : Component
		{
			var widgetClass = default (T);
			var widget = GameObject.Find(widgetName);
			if (widget != null)
			{
				widgetClass = widget.GetComponent<T>();
			}
			return widgetClass;
		}

		#region Children

		public Transform GetChildTransform(string transform)
		{
			return GetChildWidget<Transform>(transform);
		}

		public RectTransform GetChildRectTransform(string transform)
		{
			return GetChildWidget<RectTransform>(transform);
		}

		public AnchorTransform GetChildAnchorTransform(string transform)
		{
			return GetChildWidget<AnchorTransform>(transform);
		}

		/// <summary>
		/// NullChain returns null instead of reading gameObject when no Transform was found.
		/// </summary>
		public GameObject GetChildGameObject(string gameObject)
		{
			return GetChildWidget<Transform>(gameObject).NullChain(t => t.gameObject);
		}

		public tk2dSprite GetChildSprite(string sprite)
		{
			return GetChildWidget<tk2dSprite>(sprite);
		}

		public tk2dSlicedSprite GetChildSlicedSprite(string sprite)
		{
			return GetChildWidget<tk2dSlicedSprite>(sprite);
		}

		public tk2dBaseSprite GetChildBaseSprite(string sprite)
		{
			return GetChildWidget<tk2dBaseSprite>(sprite);
		}

		public Button GetChildButton(string button)
		{
			return GetChildWidget<Button>(button);
		}

		public CheckBox GetChildCheckBox(string checkBox)
		{
			return GetChildWidget<CheckBox>(checkBox);
		}

		public Label GetChildPsLabel(string label)
		{
			return GetChildWidget<Label>(label);
		}

		public tk2dTextMesh GetChildLabel(string label)
		{
			return GetChildWidget<tk2dTextMesh>(label);
		}

        public Avatar GetChildAvatar(string avatar)
        {
            return GetChildWidget<Avatar>(avatar);
        }

        public Node GetChildNode(string node)
        {
            return GetChildWidget<Node>(node);
        }

		public ParticleEmitter GetChildParticleEmitter(string targetParticleEmitter)
		{
			return GetChildWidget<ParticleEmitter>(targetParticleEmitter);
		}

		/// <summary>
		/// Searches under this node's own game object.
		/// </summary>
		public T GetChildWidget<T>(string widgetName) where T : Component
		{
			return GetChildWidget<T>(widgetName, gameObject);
		}

		public T GetChildWidget<T>(string widgetName, Component parent) where T : Component
		{
			return GetChildWidget<T>(widgetName, parent.GetGameObjectSafe());
		}

		/// <summary>
		/// Tries FindChild on the direct children first, then a depth-first search by name. Any
		/// exception, such as a null parent, is logged and default(T) is returned instead of being
		/// thrown.
		/// </summary>
		public T GetChildWidget<T>(string widgetName, GameObject parent) where T : Component
		{
			try
			{
				var widgetClass = default (T);
				var widget = default (GameObject);
				var child = parent.transform.FindChild(widgetName);
				if (child)
				{
					widget = child.gameObject;
				}
				if (!widget)
				{
					widget = GetFirstChildByNameRecursive(parent, widgetName);
				}
				if (widget != null)
				{
					widgetClass = widget.GetComponent<T>();
				}

				return widgetClass;
			}
			catch (Exception ex)
			{
				DebugUtils.LogException(ex);
				return default (T);
			}
		}

		/// <summary>
		/// Looks only at direct children, never deeper. A null parent falls back to this node's
		/// game object.
		/// </summary>
		public List<T> GetAllChildrenWidget<T>(GameObject parent) where T : class
		{
			return GetAllChildrenWidget<T>(parent, false);
		}

		public List<T> GetAllChildrenWidget<T>(GameObject parent, bool onlyActive) where T : class
		{
			var children = new List<T>();

			var obj = parent ?? gameObject;
			foreach (Transform t in obj.transform)
			{
				var comp = t.GetComponent<T>();

				if (comp != null)
				{
					if (!onlyActive || (t.gameObject.activeInHierarchy))
					{
						children.Add(comp);
					}
				}
			}
			return children;
		}

		/// <summary>
		/// A child that has Widget components counts toward depth. If active in the hierarchy it is
		/// collected, and its subtree is searched only while depth &gt; 1; if inactive, the whole
		/// subtree is skipped. A child without widgets is passed through at the same depth. With
		/// depth 1, a plain container holding a widget grandchild still yields that grandchild.
		/// </summary>
		public static List<IInputHandler> GetAllChildrenInputProcessors(GameObject parent, int depth = 1)
		{
			var children = new List<IInputHandler>();
			foreach (Transform t in parent.transform)
			{
				var comps = t.GetComponents<Widget>();
				if (comps != null && comps.Length > 0)
				{
					if (t.gameObject.activeInHierarchy)
					{
						children.AddRange(comps);
						if (depth > 1)
						{
							children.AddRange(GetAllChildrenInputProcessors(t.gameObject, depth - 1));
						}
					}
				}
				else
				{
					children.AddRange(GetAllChildrenInputProcessors(t.gameObject, depth));
				}
			}
			return children;
		}

		/// <summary>
		/// Collects components depth-first in pre-order over the whole subtree, each node before
		/// its descendants.
		/// </summary>
		public List<T> GetAllChildrenWidgetRecursive<T>(GameObject parent) where T : Component
		{
			return GetAllChildrenWidgetRecursive<T>(parent, false);
		}

		/// <summary>
		/// The onlyActive filter applies to each component, but the search still descends into
		/// every child.
		/// </summary>
		public List<T> GetAllChildrenWidgetRecursive<T>(GameObject parent, bool onlyActive) where T : Component
		{
			var children = new List<T>();
			var obj = parent ?? gameObject;
			foreach (Transform t in obj.transform)
			{
				var comp = t.GetComponent<T>();
				if (comp != null)
				{
					if (!onlyActive || comp.gameObject.activeInHierarchy)
					{
						children.Add(comp);
					}
				}
				if (t.gameObject != null)
				{
					children.AddRange(GetAllChildrenWidgetRecursive<T>(t.gameObject, onlyActive));
				}
			}
			return children;
		}

		/// <summary>
		/// Tries a direct FindChild first. It then checks each child's name and descends
		/// depth-first, stopping at the first match, so the shallower branch earlier in sibling
		/// order wins.
		/// </summary>
		private static GameObject GetFirstChildByNameRecursive(GameObject gameObject, string childName)
		{
			var child = default (GameObject);
			var transform = gameObject.transform.FindChild(childName);
			if (transform)
			{
				child = transform.gameObject;
			}
			if (!child)
			{
				foreach (Transform t in gameObject.transform)
				{
					child = t.gameObject.name == childName
						? t.gameObject
						: GetFirstChildByNameRecursive(t.gameObject, childName);
					if (child)
					{
						break;
					}
				}
			}
			return child;
		}

		#endregion

		#endregion

		#region Download stuff

		protected static int PendingDownloads()
		{
			return activeDownloads;
		}

		/// <summary>
		/// Prefixes the url with "graphicsResources" and the project parent name before delegating
		/// to DownloadImage.
		/// </summary>
		public void DownloadGraphicsResources(string url, GameObject imgHolder,
			DownloadController.CacheType cacheType = DownloadController.CacheType.ExpireTime, object cacheValue = null,
			Vector2 size = new Vector2(), Action<bool, GameObject> OnCompleted = null)
		{
			DownloadImage(Utils.CombinePaths("graphicsResources", ProjectSettings.GetParentName(), url), imgHolder, cacheType, cacheValue, size, OnCompleted);
		}

		/// <summary>
		/// Fails at once, calling back with (false, null), when there is no holder or this node is
		/// inactive. Otherwise the holder's current aspect ratio is kept, and its x scale is
		/// stretched to fit the texture's aspect ratio.
		/// </summary>
		public void DownloadImage(string url, GameObject imgHolder,
			DownloadController.CacheType cacheType = DownloadController.CacheType.ExpireTime, object cacheValue = null,
			Vector2 size = new Vector2(), Action<bool, GameObject> OnCompleted = null)
		{
			if (imgHolder == null || !IsActive)
			{
				if (OnCompleted != null)
				{
					OnCompleted(false, null);
				}
				return;
			}
			var dc = GameController.GetInstance().DownloadController;
			Vector2 prevScale = imgHolder.transform.localScale;
			// The ratio comes from the mesh bounds times the scale ratio. The renderer fallback
			// reads world bounds, which already include scale.
			var meshFilter = imgHolder.GetComponent<MeshFilter>().NullChain(f => f.sharedMesh);
			float prevRatio;
			if (meshFilter != null)
			{
				prevRatio = meshFilter.bounds.size.x / meshFilter.bounds.size.y;
				prevRatio *= prevScale.x / prevScale.y;
			}
			else
			{
				prevRatio = imgHolder.GetComponent<Renderer>().bounds.size.x / imgHolder.GetComponent<Renderer>().bounds.size.y;
				Debug.LogWarning(imgHolder.name + " should already contain a MeshFilter", gameObject);
			}

			if (cacheValue == null)
			{
				// With no cache value given, it defaults to 3600.
				cacheValue = 60 * 60;
			}

			activeDownloads++;

			dc.DownloadImage(url, cacheType, cacheValue, (success, texture) =>
			{
				if (success && texture != null && imgHolder != null)
				{
					RenderUtils.ConvertToQuadMesh(imgHolder, true);
					RenderUtils.CreateSpriteFromTexture(texture, imgHolder.GetComponent<Renderer>());

					// A positive size overrides the previous scale. For example, mesh bounds 2×1
					// at scale (1,1) give prevRatio 2; a 100×100 texture gives newRatio 1, so x
					// becomes 1 × 1/2 = 0.5.
					var place = size.x > 0f && size.y > 0f ? size : prevScale;
					var newRatio = (float)texture.width / texture.height;

					place.x *= newRatio / prevRatio;

					imgHolder.transform.localScale = place;

					if (OnCompleted != null)
					{
						OnCompleted(true, imgHolder);
					}
				}
				else if (OnCompleted != null)
				{
					OnCompleted(false, imgHolder);
				}
				// Decremented on both the success and the failure path, so PendingDownloads counts
				// only callbacks still outstanding.
				activeDownloads--;
			}, true);
		}

		#endregion

		#region Actions

		public virtual bool RunAction(NodeAction action, Component comp)
		{
			return RunAction(action, comp.GetGameObjectSafe());
		}

		/// <summary>
		/// Works only in play mode with a non-null action and a live GameController. The action's
		/// target defaults to this node's game object. AddNode makes the controller call
		/// UpdateActions. On failure it logs which part was missing and returns false.
		/// </summary>
		public virtual bool RunAction(NodeAction action, GameObject GameObject = null)
		{
			if (Application.isPlaying)
			{
				var gameController = GameController.Instance;
				if (action != null && gameController)
				{
					if (RunningActions == null)
					{
						RunningActions = new List<NodeAction>();
					}
					var idx = RunningActions.Count;
					RunningActions.Add(action);
					RunningActions[idx].GameObject = GameObject ?? gameObject;
					RunningActions[idx].Run();

					gameController.AddNode(this);

					return true;
				}

				var scene = GameController.GetCurrentScene();
				PSLog.L(CommonLogCategories.NodeActions, true)(PSLog.Format("Failed to run action =>  action: {0} - scene: {1}", 
					action == null ? "MISSING ACTION" : action.ToString(),
					!scene ? "MISSING SCENE" : scene.ToString()
				));
			}
			return false;
		}

		/// <summary>
		/// Stops each action with Stop(true), empties the list and removes the node from the
		/// controller. Nothing happens if no action ever ran.
		/// </summary>
		public virtual void StopAllActions()
		{
			if (Application.isPlaying)
			{
				var gameController = GameController.Instance;
				if (RunningActions != null && gameController)
				{
					for (var i = 0; i < RunningActions.Count; i++)
					{
						RunningActions[i].Stop(true);
					}
					RunningActions.Clear();
					gameController.RemoveNode(this);
				}
			}
		}

		/// <summary>
		/// With a given action, that instance is removed from the list without being stopped.
		/// Otherwise the method removes null entries and entries whose runtime type equals T
		/// exactly (subclasses are not matched), filtered by Tag when actionTag is not null. When
		/// the list is empty before or after, the node is removed from the controller.
		/// </summary>
		public virtual void StopAction<T>(T action = null, string actionTag = null) where T : NodeAction
		{
			if (!HasRunningActions())
			{
				var gameController = GameController.Instance;
				if (gameController)
				{
					gameController.RemoveNode(this);
				}
				return;
			}
			if (action != null)
			{
				RunningActions.Remove(action);
			}
			else
			{
				for (var i = RunningActions.Count - 1; i >= 0; i--)
				{
					var t = RunningActions[i];
					if (t == null || (typeof(T) == t.GetType() && (actionTag == null || actionTag == t.Tag)))
					{
						RunningActions.RemoveAt(i);
					}
				}
			}
			if (!HasRunningActions())
			{
				var gameController = GameController.Instance;
				if (gameController)
				{
					gameController.RemoveNode(this);
				}
			}
		}

		/// <summary>
		/// Returns true when actions were stepped, and false when the list is empty or the node is
		/// inactive or disabled.
		/// </summary>
		public virtual bool UpdateActions(float deltaSeconds)
		{
			if (RunningActions != null && RunningActions.Count > 0 && IsActive && enabled)
			{
				// Scales the delta by the time scale. For example, Slomo 0.5 with a delta of 0.02
				// gives each action 0.01.
				var scaledDelta = Slomo * deltaSeconds;
				// The loop runs backward so that removing finished actions does not skip entries.
				// The bounds check covers an action's Update that shrinks the list by more than
				// one.
				for (var i = RunningActions.Count - 1; i >= 0; i--)
				{
					if (i >= RunningActions.Count)
					{
						continue;
					}
					var action = RunningActions[i];
					if(action != null)
						action.Update(scaledDelta);

					if (action == null || action.HasFinished)
					{
						RunningActions.Remove(action);
					}
				}

				if (RunningActions.Count == 0)
				{
					var gameController = GameController.Instance;
					if (gameController)
					{
						gameController.RemoveNode(this);
					}
				}
				return true;
			}
			return false;
		}

		public bool HasRunningActions()
		{
			return (RunningActions != null && RunningActions.Count > 0);
		}

		/// <summary>
		/// The opacity is clamped first, so 1.5 becomes 1. Only the alpha is changed, on active
		/// tk2d sprites, text meshes and SpriteRenderers in this node and its children.
		/// </summary>
		public virtual void SetOpacity(float opacity)
		{
			opacity = Mathf.Clamp01(opacity);
			var sprites = GetComponentsInChildren<tk2dBaseSprite>();
			foreach (var spriteRef in sprites)
			{
				spriteRef.color = Utils.ColorWithAlpha(spriteRef.color, opacity);
			}
			var texts = GetComponentsInChildren<tk2dTextMesh>();
			foreach (var textRef in texts)
			{
				textRef.color = Utils.ColorWithAlpha(textRef.color, opacity);
			}
			var renders = GetComponentsInChildren<SpriteRenderer>();
			foreach (var rend in renders)
			{
				rend.color = Utils.ColorWithAlpha(rend.color, opacity);
			}
		}

        /// <summary>
        /// Applies the RGB of color while keeping each renderer's own alpha.
        /// </summary>
        public void SetColor(Color color) {
            var sprites = GetComponentsInChildren<tk2dBaseSprite>();
            foreach (var spriteRef in sprites)
            {
                spriteRef.color = Utils.ColorWithAlpha(color, spriteRef.color.a);
            }
            var texts = GetComponentsInChildren<tk2dTextMesh>();
            foreach (var textRef in texts)
            {
                textRef.color = Utils.ColorWithAlpha(color, textRef.color.a);
            }
            var renders = GetComponentsInChildren<SpriteRenderer>();
            foreach (var rend in renders)
            {
                rend.color = Utils.ColorWithAlpha(color, rend.color.a);
            }
        }

        /// <summary>
        /// Returns the alpha of the first renderer found, checking tk2d sprites, then text meshes,
        /// then SpriteRenderers. Returns 1 when there are none.
        /// </summary>
        public float GetOpacity()
        {
            foreach (var sprite in GetComponentsInChildren<tk2dBaseSprite>())
            {
                return sprite.color.a;
            }
            foreach (var text in GetComponentsInChildren<tk2dTextMesh>())
            {
                return text.color.a;
            }
            foreach (var render in GetComponentsInChildren<SpriteRenderer>())
            {
                return render.color.a;
            }
            return 1f;
        }
        
		/// <summary>
		/// Hiding an already inactive node just calls onFinished. Otherwise the running show/hide
		/// animation is stopped, the node is activated, and the scale is reset to 0 for showing or
		/// 1 for hiding before the new animation runs.
		/// </summary>
		public void ShowNode(bool show, float duration = 0.4f, Action onFinished = null, Interpolator interpolator = null)
		{
			if (!IsActive && !show)
			{
				if (onFinished != null)
				{
					onFinished();
				}
				return;
			}
			if (showHideAnim != null)
            {
                StopAction(showHideAnim);
            }
            this.SetActive(true);
            transform.localScale = show ? Vector3.zero : Vector3.one;
            showHideAnim = NodeActionFactory.CreateShowHideNodeAnim(this, show, duration, interpolator);
            RunAction(showHideAnim.OnFinish(a =>
            {
                if (onFinished != null)
                {
                    onFinished();
                }
            }));
        }

		#endregion

		#region Immport

		protected virtual GameObject InstantiateObject(GameObject go)
		{
			return InstantiateObject(go, transform);
		}

		protected virtual GameObject InstantiateObject(GameObject go, Transform parent)
		{
			return InstantiateObject(go, parent, Vector2.zero);
		}

		/// <summary>
		/// The copy takes the parent's localScale as its own localScale. The overloads place it at
		/// the local origin, since Vector2.zero converts to a zero Vector3.
		/// </summary>
		protected virtual GameObject InstantiateObject(GameObject go, Transform parent, Vector3 newPos)
		{
			var newGo = Instantiate(go) as GameObject;
			newGo.transform.parent = parent;
			newGo.transform.localScale = parent.localScale;
			newGo.transform.localPosition = newPos;
			UpdateSortingOrder();
			return newGo;
		}

		#endregion

		#region Popups & Messages

		/// <summary>
		/// Has no Equals override, so list lookups match by reference: each load's own instance
		/// identifies that load.
		/// </summary>
		protected class PopupTag
		{
			public readonly Type PopupType;
			public readonly string Tag;

			public PopupTag(Type popupType, string tag)
			{
				PopupType = popupType;
				Tag = tag;
			}
		}

		/// <summary>
		/// Entries for popups whose prefab is still loading. It is shared by all nodes and checked
		/// by IsPopupLoading.
		/// </summary>
		protected static readonly List<PopupTag> _loadingPopups = new List<PopupTag>();
		/// <summary>
		/// Counts load coroutines still running. ClosePopup removes list entries without changing
		/// it, so it can exceed the list size.
		/// </summary>
		private static int numLoadingPopups = 0;

		private void DumpLoadingPopups(string prefix)
		{
			Debug.Log(string.Format("[{0}] Loading Popups", prefix));
			foreach (var x in _loadingPopups)
			{
				Debug.Log(string.Format(" > {0}, {1}", x.PopupType, x.Tag));
			}
		}

		public bool OpenPopupUnique<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null,
			string popupTag = null, string prefabName = null) where T : Popup
		{
			return OpenPopupUnique<T>("Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag, prefabName);
		}


		public bool OpenPopupUniqueGame<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null,
			string popupTag = null, string prefabName = null) where T : Popup
		{
			return OpenPopupUnique<T>(ProjectSettings.GetResourceFolder(false) + "/Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag, prefabName);
		}

		/// <summary>
		/// StartCoroutine runs LoadPopupAsync up to its first yield right away, so the loading
		/// entry exists before this returns. A second call in the same frame therefore returns
		/// false.
		/// </summary>
		public bool OpenPopupUnique<T>(string root, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null,
			string popupTag = null, string prefabName = null) where T : Popup
		{
			if (IsPopupOpen<T>(popupTag))
				return false;
			OpenPopup(root, onPopupLoaded, onPreDestroy, popupTag, prefabName);
			return true;
		}

		public void OpenPopup<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null,
			string popupTag = null, string prefabName = null) where T : Popup
		{
			// Combining the delegates runs the caller's callback first and Open second. With a
			// null callback only Open runs.
			LoadPopup<T>(onPopupLoaded + (p => p.Open()), onPreDestroy, popupTag, prefabName);
		}

		public void OpenPopupGame<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null,
			string popupTag = null, string prefabName = null) where T : Popup
		{
			LoadPopupGame<T>(onPopupLoaded + (p => p.Open()), onPreDestroy, popupTag, prefabName);
		}

		public void OpenPopup<T>(string root, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null,
			string popupTag = null, string prefabName = null) where T : Popup
		{
			LoadPopup(root, onPopupLoaded + (p => p.Open()), onPreDestroy, popupTag, prefabName);
		}

		public void OpenPopup<T>(string root, Vector2 position, Action<T> onPopupLoaded = null,
			Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null) where T : Popup
		{
			LoadPopup(root, position, onPopupLoaded + (p => p.Open()), onPreDestroy, popupTag, prefabName);
		}

		private IEnumerator OpenPopupAsync<T>(string root, Vector2 position, Action<T> onPopupLoaded,
			Popup.OnPopupDelegate onPreDestroy, string popupTag = null, string prefabName = null) where T : Popup
		{
			return LoadPopupAsync(root, position, onPopupLoaded + (p => p.Open()), onPreDestroy, popupTag, prefabName);
		}

		public void LoadPopup<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null,
			string popupTag = null, string prefabName = null) where T : Popup
		{
			LoadPopup("Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag, prefabName);
		}

		public void LoadPopupGame<T>(Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null,
			string popupTag = null, string prefabName = null) where T : Popup
		{
			LoadPopup(ProjectSettings.GetParentName() + "/Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag, prefabName);
		}

		public void LoadPopup<T>(string root, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null,
			string popupTag = null, string prefabName = null) where T : Popup
		{
			LoadPopup(root, Vector2.zero, onPopupLoaded, onPreDestroy, popupTag, prefabName);
		}

		public void LoadPopup<T>(string root, Vector2 position, Action<T> onPopupLoaded = null,
			Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null, string prefabName = null) where T : Popup
		{
			// Needs this component active, since the load runs as a coroutine on it.
			StartCoroutine(LoadPopupAsync(root, position, onPopupLoaded, onPreDestroy, popupTag, prefabName));
		}

		/// <summary>
		/// Returns null and logs when instantiation throws, for example on a null asset from a
		/// missing resource. It also returns null when the asset is not a GameObject.
		/// </summary>
		private T InstantiatePopup<T>(Object prefab, string popupName) where T : Popup
		{
			try
			{
				var go = Instantiate(prefab) as GameObject;
				return go.GetComponent<T>();
			}
			catch (Exception ex)
			{
				PSLog.F(CommonLogCategories.Core, true, ex)(PSLog.Format("Failed to instantiate: popup:{0}, error:{1}", popupName, ex));
			}
			return default(T);
		}

		/// <summary>
		/// The prefab path is root plus prefabName, or the full type name of T when prefabName is
		/// null. The finally block removes this load's entry and decrements the counter, including
		/// when the load is aborted.
		/// </summary>
		private IEnumerator LoadPopupAsync<T>(string root, Vector2 position, Action<T> onPopupLoaded,
			Popup.OnPopupDelegate onPreDestroy, string popupTag = null, string prefabName = null) where T : Popup
		{
			var type = typeof(T);
			var prtag = new PopupTag(type, popupTag);
			_loadingPopups.Add(prtag);
			numLoadingPopups++;

			try
			{
				var popupName = prefabName ?? type.ToString();

				var resource = Resources.LoadAsync(Utils.CombinePaths(root, popupName));
				yield return resource;
				// ClosePopup removes the entry to cancel a popup that is still loading, so nothing
				// is instantiated.
				if (!_loadingPopups.Contains(prtag))
					yield break; // closed (ClosePopup) while loading

				var popup = InstantiatePopup<T>(resource.asset, popupName);
				if (popup != null)
				{
					popup.Position = position;
					popup.Tag = popupTag;
					// Fires the static event and plays the intro tween on every visibility change,
					// both showing and hiding.
					popup.OnVisibilityChanged = (p, visible) =>
					{
						if (OnPopupVisibilityChanged != null)
							OnPopupVisibilityChanged(p, visible);
						popup.IntroTween();
					};
					popup.OnOutroStarted = p => popup.OutroTween();
					popup.IsPreDestroyed = false;
					// Assigning here replaces any existing handler; the caller's onPreDestroy is
					// then appended after it.
					popup.OnPreDestroy = p =>
					{
						if (OnPopupVisibilityChanged != null)
							OnPopupVisibilityChanged(popup, false);
					};
					popup.OnPreDestroy += onPreDestroy;

					if (onPopupLoaded != null)
					{
						onPopupLoaded(popup);
					}
				}
			}
			finally
			{
				_loadingPopups.Remove(prtag);
				numLoadingPopups--;
			}
		}

		/// <summary>
		/// FindObjectsOfType returns only active objects. Popups already closing are skipped, and a
		/// null tag matches any popup of type T.
		/// </summary>
		public T FindPopup<T>(string popupTag = null) where T : Popup
		{
			var popups = FindObjectsOfType(typeof(T));
			foreach (var popup in popups)
			{
				var popupRef = popup as T;
				if (popupRef != null)
				{
					if (popupRef.IsClosing)
						continue;
					if (popupTag == null || popupTag.Equals(popupRef.Tag))
					{
						return popupRef;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Closes every matching instance, including ones already closing. A null or empty tag also
		/// cancels every pending load of T; otherwise only loads with exactly that tag are
		/// cancelled.
		/// </summary>
		public void ClosePopup<T>(string popupTag = null) where T : Popup
		{
			var type = typeof(T);
			var popups = FindObjectsOfType(typeof(T));
			foreach (var popup in popups)
			{
				var popupRef = popup as T;
				if (popupRef != null)
				{
					if (popupTag == null || popupTag.Equals(popupRef.Tag))
					{
						popupRef.Close();
					}
				}
			}
			if (string.IsNullOrEmpty(popupTag))
			{
				_loadingPopups.RemoveAll(t => t.PopupType == type);
			}
			else
			{
				_loadingPopups.RemoveAll(t => t.PopupType == type && !string.IsNullOrEmpty(t.Tag) && t.Tag.Equals(popupTag));
			}
		}

		public bool IsPopupOpen<T>(string popupTag = null) where T : Popup
		{
			return IsPopupLoading<T>(popupTag) || FindPopup<T>(popupTag) != null;
		}

		public int NumPopupLoading()
		{
			return numLoadingPopups;
		}

		/// <summary>
		/// With no tag, any pending load of T counts. With a tag, only loads stored with that same
		/// non-empty tag count.
		/// </summary>
		public bool IsPopupLoading<T>(string popupTag = null) where T : Popup
		{
			var type = typeof(T);
			var prtag = _loadingPopups.FindAll(t =>
			{
				if (string.IsNullOrEmpty(popupTag))
				{
					return t.PopupType == type;
				}
				return t.PopupType == type && !string.IsNullOrEmpty(t.Tag) && t.Tag.Equals(popupTag);
			});
			return prtag.Count > 0;
		}

		public void UpdateSortingOrder()
		{
			// Only renderers whose sortingOrder is below 100 are passed to the increment.
			gameObject.IncSortingOrderRecursively(defaultZ, r => r != null && r.sortingOrder < 100);
		}

		public void ShowMessage(string message, string title = null, Action<bool> onAccept = null, string popupTag = null,
			bool hasButton = true, ShaderPreset buttonPreset = null, bool autoClose = false)
		{
			// Wraps the two-argument popup callback and passes on only the accept flag.
			OpenPopup<PopupSystem>(p =>
			{
				p.Init(message, PopupSystem.CustomType.SimpleMessage, title, false, (accept, remember) =>
				{
					if (onAccept != null)
					{
						onAccept(accept);
					}
				}, hasButton, buttonPreset, autoClose);
			}, null, popupTag);
		}

		public void ShowMessageRemember(string message, string title = null, Action<bool, bool> onAccept = null,
			string popupTag = null)
		{
			OpenPopup<PopupSystem>(p =>
			{
				p.Init(message, PopupSystem.CustomType.SimpleMessage, title, true, (accept, remember) =>
				{
					if (onAccept != null)
					{
						onAccept(accept, remember);
					}
				});
			}, null, popupTag);
		}

		/// <summary>
		/// The stored key is "game.reminder.key." plus key, so "quit" becomes
		/// "game.reminder.key.quit". If it exists, the action runs with no popup. Accepting runs
		/// the action and saves or clears the key based on the remember flag. Declining does
		/// nothing.
		/// </summary>
		public void CheckReminderAndRun(string message, string key, Action action, string title = null, string popupTag = null)
		{
			var finalKey = string.Format("game.reminder.key.{0}", key);
			if (PlayerPrefs.HasKey(finalKey))
			{
				action();
			}
			else
			{
				OpenPopup<PopupSystem>(p =>
				{
					p.Init(message, PopupSystem.CustomType.SimpleMessage, title, true, (accept, remember) =>
					{
						if (accept)
						{
							action();
							if (remember)
							{
								PlayerPrefs.SetInt(finalKey, 1);
							}
							else
							{
								PlayerPrefs.DeleteKey(finalKey);
							}
						}
					});
				}, null, popupTag);
			}
		}

		/// <summary>
		/// A null or empty tag does nothing, so untagged messages cannot be closed here.
		/// </summary>
		public void CloseMesssage(string popupTag)
		{
			if (!string.IsNullOrEmpty(popupTag))
			{
				ClosePopup<PopupSystem>(popupTag);
			}
		}

		public void ForgetReminder(string key)
		{
			PlayerPrefs.DeleteKey(string.Format("game.reminder.key.{0}", key));
		}

		/// <summary>
		/// An empty message falls back to "PopupLoading.loading" and an empty optional message
		/// becomes null. The game-specific prefab root is used when Redirector finds the path
		/// there. Returns false when a loading popup with this tag is already open or loading.
		/// </summary>
		public bool ShowLoading(string message = null, string popupTag = null, Action<PopupLoading> onLoaded = null,
			Action<PopupLoading> onFinished = null, string optionalMessage = null, bool locale = true)
		{
			Action<PopupLoading> loadMethod = popup =>
			{
				if (locale)
				{
					popup.SetTextLocale(!string.IsNullOrEmpty(message) ? message : "PopupLoading.loading", !string.IsNullOrEmpty(optionalMessage) ? optionalMessage : null);
				}
				else
				{

					popup.SetText(!string.IsNullOrEmpty(message) ? message : "PopupLoading.loading", !string.IsNullOrEmpty(optionalMessage) ? optionalMessage : null);
				}
				if (onLoaded != null)
				{
					onLoaded(popup);
				}
				// onFinished is tied to the end of the intro tween, not to the load.
				popup.OnIntroFinished += p =>
				{
					if (onFinished != null)
					{
						onFinished(popup);
					}
				};
			};
			var gameClient = GameClient.Instance;
			var popupPath = gameClient.GetLoadingPopupPath();
			if (Redirector.PopupGameExists(popupPath))
				return OpenPopupUniqueGame(loadMethod, null, popupTag, popupPath);

			return OpenPopupUnique(loadMethod, null, popupTag, popupPath);
		}

		public void CloseLoading(string popupTag = null)
		{
			if (!string.IsNullOrEmpty(popupTag))
			{
				ClosePopup<PopupLoading>(popupTag);
			}
		}

		public bool IsLoadingShown()
		{
			return IsPopupOpen<PopupLoading>();
		}

		/// <summary>
		/// Unless locale is false, the text is treated as a key and looked up in Locales.
		/// </summary>
		public void ShowErrorMessage(string text, PopupError.FeedbackType type, bool locale = true, string popupTag = null)
		{
			OpenPopup<PopupError>(x =>
			{
				x.SetText(!locale ? text : Locales.GetInstance().Get(text));
				x.SetFeedback(type);
			}, null, popupTag);
		}

		/// <summary>
		/// An existing dialog with the same tag is closed first, so a new one replaces it. Each
		/// button reports its result and then closes the dialog. Without a cancel button, accept is
		/// centred at x = 0.
		/// </summary>
		public void ShowDialog(string title, string message, Action<PopupGeneric.ResultCode> onResult = null, bool hasCancel = true,
			bool locale = true, string popupTag = null, string acceptTxtBtn = null, string cancelTxtBtn = null, bool hasClose = true)
		{
			if (!string.IsNullOrEmpty(popupTag))
			{
				ClosePopup<PopupGeneric>(popupTag);
			}
			OpenPopup<PopupGeneric>(p =>
			{
				p.Init(!locale ? title : Locales.GetInstance().Get(title), !locale ? message : Locales.GetInstance().Get(message),
					PopupGeneric.ButtonsLayout.AcceptCancel, acceptTxtBtn, cancelTxtBtn);
				p.buttonAccept.OnTouched = (button) =>
				{
					if (onResult != null)
					{
						onResult(PopupGeneric.ResultCode.Accept);
					}
					p.Close();
				};
				if (hasCancel)
				{
					p.buttonCancel.OnTouched = (button) =>
					{
						if (onResult != null)
						{
							onResult(PopupGeneric.ResultCode.Cancel);
						}
						p.Close();
					};
				}
				else
				{
					p.buttonCancel.SetActive(false);
					p.buttonAccept.transform.localPosition = new Vector2(0f, p.buttonAccept.transform.localPosition.y);
				}
				if (hasClose)
				{
					p.buttonClose.OnTouched = (button) =>
					{
						if (onResult != null)
						{
							onResult(PopupGeneric.ResultCode.Close);
						}
						p.Close();
					};
				}
				else
				{
					p.buttonClose.SetActive(false);
				}
			}, null, popupTag);
		}

		/// <summary>
		/// Only the accept button is shown, and it calls onRetry whatever the result.
		/// </summary>
		protected virtual void ShowErrorDialog(Action onRetry, string title, string message, bool locale = true,
			string popupTag = null)
		{
			ShowDialog(title, message, result => { onRetry(); }, false, locale, popupTag, null, null, false);
		}

		public void CloseDialog(string popupTag)
		{
			if (!string.IsNullOrEmpty(popupTag))
			{
				ClosePopup<PopupGeneric>(popupTag);
			}
		}

		#endregion
	}
}
