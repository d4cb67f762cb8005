/*
 * A screen popup that stacks above the popups opened before it, can dim what lies behind, and
 * closes through an outro that destroys its GameObject. The opened and IsClosing flags make Open
 * and Close each take effect once. Leave undoes what Open set: input, the shared visible-popup
 * count and the hidden mini game. Subscribers to OnVisibilityChanged and OnOutroStarted replace
 * the default intro and outro tweens, and the default destroy after the outro then does not run.
 * OnDie balances a popup destroyed while open without Close.
 */
using UnityEngine;
using TaldaRio.Events;
using TaldaRio.Extensions;
using TaldaRio.UI.Extensions;
using TaldaRio.UI.UITypes;

namespace TaldaRio
{
	public class Popup : WidgetContainer
	{
		public delegate void OnPopupDelegate(Popup popup);

		private const int DepthStep = 100;
		private const string DimName = "Dim";

		/// <summary>
		/// Number of open popups that count as covering the screen (see ShouldAddToPopupCount).
		/// </summary>
		public static int popusVisibleCount;

		/// <summary>
		/// Shared by all popups and raised once per Awake, so each new popup sorts DepthStep above
		/// the previous one; for example, the third popup after ResetDepth gets 3 * 100 = 300.
		/// </summary>
		private static int depth;

		public OnPopupDelegate OnOpen;
		public OnPopupDelegate OnClosed;
		public OnPopupDelegate OnIntroFinished;
		public OnPopupDelegate OnOutroStarted;
		public OnPopupDelegate OnPreDestroy;
		public new Node.OnPopupVisibilityChangedDelegate OnVisibilityChanged;

		[Header("Popup")]
		public bool Closable = true;
		public float OutroAnimationDuration = 0.4f;
		public string Tag;

		protected bool applyDim = true;

		private bool opened;

		public GameObject Dim { get; private set; }

		public bool IsClosing { get; private set; }

		public bool IsPreDestroyed { get; set; }

		public Vector2 Position
		{
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		/// <summary>
		/// Puts every popup opened from now on at the bottom of the stack again (on travel).
		/// </summary>
		public static void ResetDepth()
		{
			depth = 0;
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			depth++;
			defaultZ = depth * DepthStep;
		}

		public override int GetContainerSortingOrder()
		{
			return defaultZ;
		}

		/// <summary>
		/// Called on open, after the caller's initialisation and before the popup is sorted and shown.
		/// </summary>
		public virtual void PreInit()
		{
		}

		public virtual bool AffectsMiniGame()
		{
			return true;
		}

		public virtual bool ShouldAddToPopupCount()
		{
			return true;
		}

		protected virtual void RegisterDelegates()
		{
		}

		protected virtual void UnregisterDelegates()
		{
		}

		public void Open()
		{
			// A second Open, or an Open during closing, returns here, so the count and the mini
			// game change only once.
			if (opened || IsClosing)
			{
				return;
			}
			opened = true;
			PreInit();
			if (applyDim)
			{
				CreateDim();
			}
			EnableInput(true);
			if (ShouldAddToPopupCount())
			{
				popusVisibleCount++;
			}
			if (AffectsMiniGame())
			{
				Scene.HideMiniGame();
			}
			RegisterDelegates();
			if (OnOpen != null)
			{
				OnOpen(this);
			}
			GlobalEventManager.TriggerEvent(new PopupOpenedEvent(GetType().Name));
			if (OnVisibilityChanged != null)
			{
				OnVisibilityChanged(this, true);
			}
			else
			{
				IntroTween();
			}
		}

		public virtual void Close()
		{
			if (IsClosing)
			{
				return;
			}
			IsClosing = true;
			// A popup that was never opened has nothing from Open to undo, so it is destroyed at
			// once without Leave or close events.
			if (!opened)
			{
				PreDestroy();
				Utils.Destroy(gameObject);
				return;
			}
			Leave();
			UnregisterDelegates();
			if (OnClosed != null)
			{
				OnClosed(this);
			}
			GlobalEventManager.TriggerEvent(new PopupClosedEvent(GetType().Name));
			if (OnOutroStarted != null)
			{
				OnOutroStarted(this);
			}
			else
			{
				OutroTween();
			}
		}

		public virtual void IntroTween()
		{
			ShowNode(true, onFinished: () =>
			{
				if (OnIntroFinished != null)
				{
					OnIntroFinished(this);
				}
			});
		}

		public virtual void OutroTween()
		{
			ShowNode(false, OutroAnimationDuration, () =>
			{
				PreDestroy();
				Utils.Destroy(gameObject);
			});
		}

		protected override void OnDie()
		{
			base.OnDie();
			// Destroyed while open without Close: undo Open's effects and fire OnPreDestroy so
			// that popusVisibleCount and the mini game stay balanced.
			if (opened && !IsClosing)
			{
				IsClosing = true;
				Leave();
				PreDestroy();
			}
		}

		protected override void OnTouchBegan(InputData input)
		{
			base.OnTouchBegan(input);
			// The bounds leave out the Dim child, which covers the whole screen; a touch outside
			// the content closes a closable popup.
			if (Closable && !gameObject.GetMaxBounds(new[] { DimName }).Contains2D(input.TouchPos))
			{
				Close();
			}
		}

		public override bool OnBackButtonPressed()
		{
			if (!Closable)
			{
				return false;
			}
			Close();
			return true;
		}

		private void PreDestroy()
		{
			// Makes OnPreDestroy fire at most once, whichever of Close, the outro callback or
			// OnDie reaches it first.
			if (IsPreDestroyed)
			{
				return;
			}
			IsPreDestroyed = true;
			if (OnPreDestroy != null)
			{
				OnPreDestroy(this);
			}
		}

		private void Leave()
		{
			EnableInput(false);
			// These are the same virtual checks Open made, so they must give the same answer at
			// close as at open for the count and the mini game to balance.
			if (ShouldAddToPopupCount())
			{
				popusVisibleCount--;
			}
			if (AffectsMiniGame())
			{
				Scene.ShowMiniGame();
			}
		}

		private void CreateDim()
		{
			// A 1x1 near-black pixel at 0.72 alpha with 1 pixel per unit, scaled to the camera's
			// screen extents in world units, becomes a full-screen overlay at local z of 1.
			var image = new Texture2D(1, 1);
			image.SetPixel(0, 0, new Color(8.0f / 255, 8.0f / 255, 8.0f / 255, 0.72f));
			image.Apply();
			Dim = new GameObject(DimName);
			Dim.transform.parent = transform;
			var spriteRenderer = Dim.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f), 1);
			spriteRenderer.sortingLayerName = gameObject.GetSortingLayer();
			spriteRenderer.sortingOrder = -1; // raised under the content by UpdateSortingOrder
			var camera = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
			Dim.transform.localPosition = new Vector3(0, 0, 1);
			Dim.transform.localScale = new Vector3(camera.ScreenExtents.width, camera.ScreenExtents.height, 1);
		}
	}
}
