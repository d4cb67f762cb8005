using System;
using UnityEngine;
using TaldaRio.UI;
using TaldaRio.Extensions;
using TaldaRio.UI.UITypes;
using TaldaRio.Analytics;

namespace TaldaRio {
	/// Must call Awake in subclasses
	public class Button : Widget {
		
		public delegate void OnBeginTouchDelegate(Button button); ///< Event sent whenever touch started on this button
		public delegate void OnTouchedDelegate(Button button); ///< Event parameters

		public static string ClickSoundPath = "btn-click"; ///< Sound played whenever button is selected

		public float BlockTime = 1f;
		[Tooltip ("Perform the actual touch once the scale down action finished (animations not supported!)")]
		public bool TouchOnFinished = true; ///< If set, perform the actual touch once the scale down action finished
		
		[Header ("Button: Event animations")]
		public AnimationClip pressedAnimation; ///< Animation played while pressing the button
		public AnimationClip releasedAnimation; ///< Animation played once the user touched the button
		public AnimationClip stationaryAnimation;  ///< Animation played while the button isn't pressed
		public AnimationClip awakeAnimation; ///< Animation for the awake state
		public GameObject particlePrefab; ///< Particle to be played after pressing the button
		protected GameObject particleToEmit;
		private Animation anim;

		public OnBeginTouchDelegate OnBeginTouch; ///< Event sent whenever touch started on this button
		public OnTouchedDelegate OnTouched; ///< Event parameters

		[Header ("Button: Inout")]
		public bool BlockInput;
		private Vector3 initialLablePosition;

		[Header ("Button: ScaleOnTouch")]
		public bool ScaleOnTouch = true;
		public bool ScaleSpriteOnly;

		[Header ("Button: Sprite Names")]
		public string EnabledSprite = string.Empty;
		public string DisabledSprite = string.Empty;
		protected string spriteNormal; ///< Name of the sprite to be shown when the button is enabled
		protected string spriteDisabled; ///< Name of the sprite to be shown when the button is disabled
		
		[Header ("Button: ShaderPresets")]
		public bool UsePreset;
		protected CustomShader customShader;
		public ShaderPreset CurrentPreset;
		public ShaderPreset NormalPreset;
		public ShaderPreset DisabledPreset;
		public ShaderPreset SelectedPreset;
		public ShaderPreset ExtraPreset;

		tk2dSpriteCollectionData collection;

		public tk2dBaseSprite CurrentSprite { get; protected set; } ///< Sprite presenting the buttons background
		public tk2dTextMesh ButtonLabel { get; protected set; } ///< Label presenting the buttons text
		
		/// The transform which contains the icon & price labels
		public Transform PricePanel { get; private set; }
		/// The sprite presenting the type of currency to buy this item
		public tk2dSprite PriceSprite { get; protected set; }
		/// The label presenting the price to buy this item
		public tk2dTextMesh PriceLabel { get; protected set; }

		public bool HasPrice { get; protected set; }

		public bool Selected { get; protected set; } ///< Whether the button is selected
		public bool Disabled { get; protected set; } ///< Whether the button is disabled
		
		public bool TouchPending { get; protected set; } ///< Whether a touch has been performed but no animation finished (yet)
		
		public RemoteSprite RemoteSprite { get; protected set; } ///< Remotely loaded bundle for sprite

		protected override void OnAwake() {
			base.OnAwake ();
			ConditionalInitCustomShader ();

			Selected = false;
			Disabled = false;

			CurrentSprite = gameObject.GetComponent<tk2dBaseSprite> ();
			
			ButtonLabel = GetChildLabel("Label");
			initialLablePosition = ButtonLabel != null ? ButtonLabel.transform.localPosition : Vector3.zero;
			
			PricePanel = GetChildTransform("PricePanel");
			if (PricePanel != null) {
				PriceSprite = this.GetChildWidget<tk2dSprite> ("SpritePrice", PricePanel);
				PriceLabel = this.GetChildWidget<tk2dTextMesh> ("LabelPrice", PricePanel);
			}

			UpdateSpriteCollection ();
			
			SetAnimations();
			SetParticle();
		}

		/// Load a remote sprite and set it as the button background
		public virtual RemoteSprite AddRemoteSprite( string spriteResource, DownloadController.CacheType cacheType = DownloadController.CacheType.VersionMem, ProjectSettings.SpinnerType spinner = ProjectSettings.SpinnerType.Default )
		{
			RemoteSprite = this.GetOrAddComponent<RemoteSprite>();
			RemoteSprite.Spinner = spinner;
			RemoteSprite.CacheType = cacheType;
			ContainsEvenIfNotVisible = true;

			// For example, "shop/buy" gives "shop/buy/normal" and "shop/buy/disabled". SetSprite
			// later prefixes these with "graphicsResources/mobile".
			spriteNormal = string.Format( "{0}/{1}", spriteResource, "normal" );
			spriteDisabled = string.Format( "{0}/{1}", spriteResource, "disabled" );

			return RemoteSprite;
		}

		/// Sets sprite info (if available) from values defined in the inspector
		protected virtual void UpdateSpriteCollection() {
			try {
				if ( CurrentSprite != null ) {
					if (CurrentSprite.CurrentSprite != null)
					{
						spriteNormal = CurrentSprite.CurrentSprite.name;
					}
					
					// The disabled name is derived from the normal one, e.g. "btn-green" becomes
					// "btn-green-disabled".
					spriteDisabled = spriteNormal + "-disabled";
					collection = CurrentSprite.Collection;
				}
			}
			catch (Exception e) {
				// The error is logged and not rethrown, so OnAwake still sets up animations and
				// particles.
				Debug.LogErrorFormat ("Failed to update sprite collection: {0}", e);
				Debug.LogException ( e );
			}
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			// Runs after OnAwake so the sprite and preset reflect the initial Disabled state.
			UpdateState ();
			if ( anim != null && awakeAnimation != null ) {
				PlayAnimation ( awakeAnimation );
			}

		}

		protected void ConditionalInitCustomShader() {
			if ( UsePreset ) {
				customShader = this.GetOrAddComponent<CustomShader>();
				if ( DisabledPreset == null ) {
					DisabledPreset = ShaderPreset.LoadOrNull ( "Buttons/DisabledRound" );
				}
			}
		}

		/// Loads the animation clips from the inspector and adds them to the animation component
		private void SetAnimations() {
			if (pressedAnimation != null || releasedAnimation != null || stationaryAnimation != null || awakeAnimation != null)
			{
				anim = gameObject.GetOrAddComponent<Animation>();
				// Keeps clips from playing on enable; they play only through PlayAnimation, which
				// looks them up by clip.name.
				anim.playAutomatically = false;
			}

			if (pressedAnimation != null)
				anim.AddClip(pressedAnimation, pressedAnimation.name);

			if(stationaryAnimation != null)
				anim.AddClip(stationaryAnimation, stationaryAnimation.name);

			if (releasedAnimation != null)
				anim.AddClip(releasedAnimation, releasedAnimation.name);

			if ( awakeAnimation != null )
				anim.AddClip ( awakeAnimation, awakeAnimation.name );
		}

		/// Creates a particle to be played when touching the button
		protected virtual void SetParticle() {
			if (particlePrefab != null) {
				particleToEmit = Instantiate(particlePrefab, transform.localPosition, Quaternion.identity);
				particleToEmit.transform.SetParent(transform);
				particleToEmit.transform.position = Vector3.zero;
				particleToEmit.transform.localPosition = Vector3.zero;
				
				Renderer particleRenderer = particleToEmit.GetComponent<ParticleSystem> ().GetComponent<Renderer>();
				particleRenderer.sortingLayerName = this.GetSortingLayer();
				// Draws one step above the button. The particle stays inactive until a touch is
				// reported.
				particleRenderer.sortingOrder = this.GetSortingOrder() + 1;
				
				particleToEmit.SetActive(false);
			}
		}
		
		/// <summary>
		/// Relies on anim existing, which SetAnimations ensures only for clips assigned before
		/// Awake. Stopping first makes the clip restart from the beginning.
		/// </summary>
		private void PlayAnimation(AnimationClip clip) {
			if (clip != null) {
				anim.Stop();
				anim.Play(clip.name);
				// The pressed clip hands over to the stationary loop when it ends.
				if (clip == pressedAnimation) {
					if (stationaryAnimation != null)
						anim.PlayQueued(stationaryAnimation.name);
				}
			}
		}

		/// Checks whether touching the widget should be allowed
		public override bool ContainsPoint (Vector2 point)
		{
			// Disabled buttons never receive touches.
			return !Disabled && base.ContainsPoint(point);
		}

		public override void OnTouchBegan ( InputData input )
		{
			// TouchPending blocks a new press until the previous release has been announced.
			if (!Selected && !Disabled && !TouchPending) {
				base.OnTouchBegan (input);
				
				BreakInputChain ();
				
				if (pressedAnimation != null) {
					PlayAnimation(pressedAnimation);
				}
				else {
					ScaleUp ();
				}
				
				if (particleToEmit != null) {
					// Deactivated on press so that reactivating it in NotifyTouched restarts the
					// effect.
					particleToEmit.SetActive(false);
				}
				
				Selected = true;
				TouchPending = false;

				if (OnBeginTouch != null)
					OnBeginTouch ( this );
			}
		}
		
		public override void OnTouchMoved(InputData input)
		{
			if (Selected && !Disabled && !TouchPending) {
				base.OnTouchMoved (input);
				// Any movement while pressed cancels the press without reporting a click.
				UnTouch ();
			}
		}
		
		protected virtual void NotifyTouched() {
			if (TouchPending) {
				WidgetContainer.PushInputEvent(this, "OnTouched");
				
				// State is reset before OnTouched runs, so handlers see an idle button and may
				// disable it.
				Selected = false;
				TouchPending = false;
				
				SoundOnClick();
				
				if (particleToEmit != null) {
					particleToEmit.SetActive(true);
				}

				// Blocks input on the current scene, if one exists, for BlockTime.
				if (BlockInput)
					GameController.GetCurrentScene ().Map (currentScene => currentScene.BlockInput (BlockTime));
				
				if (OnTouched != null) OnTouched(this);

				SendTouchAnaliticsEvent();
			}
		}
		
		private void SendTouchAnaliticsEvent()
		{
			// Extract Analytics data
			var eventBuilder = new UIAnalyticsEventBuilder()
				.SetUIAction(UIAction.CLICK)
				.SetUIType(GetWidgetType())
				.SetUIPath(GetWidgetPath())
				.SetWidgetName(GetWidgetName());
			
			GameController.GetCurrentScene().Map(currentScene =>	currentScene.AddEventSceneTimeParameter(eventBuilder) );
			
			TalsavikAnalytics.Instance.RegisterUIEvent( eventBuilder.Build() );
		}
		
		protected virtual UIType GetWidgetType() 
		{ 
			return UIType.BUTTON; 
		}
		
		protected virtual string GetWidgetPath()
		{
			return gameObject.GetGameObjectPath();
		}
		
		protected virtual string GetWidgetName()
		{
			return gameObject.name;
		}

		protected virtual bool CanTouchEnded() {
			return Selected && !Disabled && !TouchPending;
		}
		
		public override void OnTouchEnded (InputData input)
		{
			if (CanTouchEnded ()) {
				base.OnTouchEnded (input);
				
				// Set before NotifyTouched or ScaleDown run, because NotifyTouched only acts while
				// a touch is pending.
				TouchPending = true;
				
				// The release is normally announced from the scale-down finish handler. It is
				// announced here when nothing will wait for that: no waiting was asked for,
				// scaling is off, or a press/release clip pair replaces scaling. NotifyTouched
				// clears TouchPending, so the later finish handler call does nothing.
				if (!TouchOnFinished || !ScaleOnTouch || ( pressedAnimation != null && releasedAnimation != null ) ) { //If we don't need to wait, then we can just notify here
					NotifyTouched ();
				}
				
				ScaleDown();
			}
		}

		protected virtual void SoundOnClick() {
			// The Shouter is preferred; ClickSoundPath is only used when none exists.
			if (gameClient.Shouter != null)
				gameClient.Shouter.Shout(CommonShouterKeys.ButtonClick, null);
			else
				AudioManager.Instance.PlaySound(ClickSoundPath);
		}
		
		public virtual void UnTouch() {
			// TouchPending is cleared before ScaleDown so its finish handler does not report a
			// click.
			if (!Disabled && Selected) {
				Selected = false;
				IsTouching = false;
				TouchPending = false;
				ScaleDown();
			}
		}

		/// GameObject which will be scaled
		protected virtual GameObject GetScaleGameObject() {
			return gameObject;
		}

		protected virtual Vector2 GetDefaultScale() {
			return DefaultScale;
		}

		/// Raises button when touching it
		protected void ScaleUp()
		{
			if ( pressedAnimation != null ) {
				PlayAnimation ( pressedAnimation );
			}
			else if ( ScaleOnTouch ) {
				RunAction (GetScaleUpAction ()
				           .OnFinish (x => {
					if ( stationaryAnimation != null ) {
						PlayAnimation ( stationaryAnimation );
					}
				}), GetScaleGameObject ());
			}
		}
		
		protected virtual NodeAction GetScaleUpAction()
		{
			// Scales over 0.1 using only the x of the default scale, e.g. a default of 2 gives
			// 2.2.
			return new NodeActionScaleTo(0.1f, 1.1f * GetDefaultScale().x, ScaleSpriteOnly);
		}
		
		/// OnRelease animation
		protected void ScaleDown()
		{
			// With both clips set, the released clip replaces the scale action. No finish handler
			// runs on this path, so OnTouchEnded must have notified already.
			if ( pressedAnimation != null && releasedAnimation != null ) {
				PlayAnimation ( releasedAnimation );
			}
			else if ( ScaleOnTouch ) {
				RunAction (GetScaleDownAction ()
				           .OnFinish (x => {
					if ( stationaryAnimation != null ) {
						// Stops the stationary clip that the scale-up finish or the pressed clip's
						// queue started.
						anim.Stop();
					}
					
					// This is the deferred notification for TouchOnFinished. It only has an effect
					// if TouchPending is still set, so an UnTouch or Disable before this point
					// cancels the click.
					NotifyTouched ();
				}), GetScaleGameObject ());
			}
		}
		
		protected virtual NodeAction GetScaleDownAction()
		{
			return new NodeActionScaleTo(0.1f, 1f * GetDefaultScale().x, ScaleSpriteOnly);
		}
		
		/// Updates the shader presets if available
		public virtual void UpdatePreset() {
			ConditionalInitCustomShader();
			// Priority is disabled, then selected, then normal. A null preset leaves the shader
			// unchanged.
			var preset = Disabled ? DisabledPreset : (Selected ? SelectedPreset : NormalPreset);
			if (preset != null) {
				customShader.SetPreset (preset);
			}
		}

		/// Sets the button sprite based on whether the button is enabled or disabled
		public virtual void UpdateState() {
			SetSprite ( Disabled ? spriteDisabled : spriteNormal );
			if ( UsePreset ) {
				UpdatePreset ();
			}
		}
		
		/// Sets the button background from the sprite collection
		public virtual void SetSprite(string spriteName) {
			if (RemoteSprite)
			{
				RemoteSprite.SetSprite( Utils.CombinePaths( "graphicsResources/mobile", spriteName ), null );
			}
			else
			{
				if ( collection == null && CurrentSprite != null ) {
					UpdateSpriteCollection();
				}
				
				// Falls back to the normal sprite when the requested name, such as a missing
				// "-disabled" variant, is not in the collection.
				if (CurrentSprite != null && collection != null && collection.GetSpriteIdByName(spriteName) != -1) {
					CurrentSprite.SetSprite(collection, spriteName);
				}
				else if (CurrentSprite != null && collection != null && collection.GetSpriteIdByName(spriteNormal) != -1) {
					CurrentSprite.SetSprite(collection, spriteNormal);
				}
			}
		}
		
		public void SetLabel(string text) {
			if ( ButtonLabel != null )
				ButtonLabel.text = text;
		}
		
		/// Sets the price of this item in a given currency
		public void SetPrice(Pair<CurrencyType, long> price) {
			if (price != null) {
				SetPrice (price.First, price.Second);
			} else {
				// A null pair resolves to no amount, which hides the price.
				SetPrice (CurrencyType.Coins, default (long?));
			}
		}

		/// Sets the price of this item in a given currency
		public void SetPrice(CurrencyType currency, int? amount) {
			long? val;

			if ( amount.HasValue )
				val = amount.Value;
			else
				val = default ( long? );

			SetPrice (currency, val);
		}
		
		/// Sets the price of this item in a given currency
		public void SetPrice(CurrencyType currency, long? amount) {
			// A null amount, or no price widgets, hides the whole price panel.
			if (amount != null && (PriceLabel != null || PriceSprite != null)) {
				if (PriceLabel) {
					long amountValue = amount == null ? 0 : amount.Value;
					if (currency == CurrencyType.Points) {
						// Points show the amount plus the currency name, singular when the amount
						// is exactly 1. Other currencies show only the number.
						PriceLabel.text = string.Format ("{0} {1}", amountValue.ToStringLocale (), currency.ToStringLocale (amountValue == 1));
					} else {
						PriceLabel.text = amountValue.ToStringLocale ();
					}
				}

				if (PriceSprite) {
					// Any currency other than Coins uses the "credits" icon. The icon is hidden
					// for Points, which are named in the label.
					PriceSprite.SetSprite ( currency == CurrencyType.Coins ? "coin" : "credits" );
					PriceSprite.SetActive (currency != CurrencyType.Points);
				}

				ShowPrice ( true );
			} else {
				ShowPrice ( false );
			}
		}

		/// Sets the price of this item in a given currency
		public void SetPrice(CurrencyType currency, Item item) {
			if (item == null) {
				SetPrice (currency, default (long?));
				return;
			}
			
			SetPrice (item.GetBestCurrency (currency));
		}

		public void ShowPrice(bool show) {
			if (PricePanel) {
				PricePanel.SetActive (show);

				if (show) {
					GridLayout layout = PricePanel.GetComponent<GridLayout> ();
					// The grid is laid out again so the shown icon and label are arranged.
					layout.Map ( l => l.LayoutLater () );
				}
			}

			if (ButtonLabel) {
				// Without a price, the label moves to the button's origin; with a price, it
				// returns to its position from Awake.
				ButtonLabel.transform.localPosition = show ? initialLablePosition : Vector3.zero;
			}
			
			HasPrice = show;
		}
		
		/// Disables the button
		public void Disable()
		{
			// Pending state is cleared before ScaleDown so a release in progress is dropped
			// instead of reported. Disabled is set afterwards, and UpdateState then picks the
			// disabled sprite and preset.
			Selected = false;
			IsTouching = false;
			TouchPending = false;
			ScaleDown();
			Disabled = true;
			UpdateState();
			
			// The inspector sprite only overrides UpdateState's choice when no disabled preset is
			// set.
			if (!DisabledSprite.Equals(string.Empty) && DisabledPreset == null)
				SetSprite(DisabledSprite);
		}
		
		/// Enables the button
		public void Enable()
		{
			Disabled = false;
			UpdateState();

			// The inspector sprite only overrides UpdateState's choice when no normal preset is
			// set.
			if ( !EnabledSprite.Equals ( string.Empty ) && NormalPreset == null )
				SetSprite ( EnabledSprite );
		}
		
		/// Enables or disables the button
		public virtual void Enable(bool enable) {
			if (enable)
				Enable();
			else
				Disable();
		}
		
		public virtual void UpdateSprite(string spriteName, tk2dSpriteCollectionData collection = null) {
			// A null collection keeps the current one.
			if (collection != null)
				this.collection = collection;
			
			spriteNormal = spriteName;
			spriteDisabled = spriteNormal + "-disabled";
			
			UpdateState();
		}
	}
}
