/*
 * Delays a button's press so it doesn't fire while the user is scrolling. A touch start only
 * records its position, and the base press happens after the touch has been held for 0.05 seconds.
 * Each frame, the first touch is checked for having moved, and a move past the threshold or
 * outside the button cancels the pending press. A release goes to the base only while a press is
 * pending or selected.
 */
using System;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	/// Must call Awake in subclasses
	public class ButtonScrollBar : Button {
		
		private static readonly float ELAPSED_TO_SELECT = 0.05f;
		/// <summary>
		/// Integer division, fixed once per class load: a 1080-pixel screen gives 10 pixels.
		/// </summary>
		private static readonly float MAX_DISTANCE_TO_MOVED = Screen.width / 100;

		protected float timePressed;
		protected bool touchBegan;
		protected UI.UITypes.InputData touchPosBegan;

		protected override void OnAwake ()
		{
			base.OnAwake ();
			
			touchBegan = false;
			timePressed = 0;
			
			GameController.RegisterUpdateCallback(this);
		}

		protected override void OnUpdate()
		{
			base.OnUpdate ();

			if ( Input.touchCount > 0 ) {
				var t = Input.GetTouch ( 0 );
				if ( t.phase == TouchPhase.Moved ) {
					var input = WidgetContainer.GenerateInputData ();
					ScrollTouchMoved ( input );
				}
			}

			// Fires OnContinuedTouch on each such frame past the delay, until Selected is set or
			// the touch ends.
			if ( touchBegan && !Selected ) {
				timePressed += Time.deltaTime;
				
				if ( timePressed >= ELAPSED_TO_SELECT ) {
					OnContinuedTouch ();
				}
			}
		}

		public override void OnTouchBegan ( UI.UITypes.InputData input )
		{
			// A second start while one is pending or selected is ignored.
			if ( !IsTouched () && !Disabled) {
				timePressed = 0f;
				touchBegan = true;
				touchPosBegan = input;
			}
		}

		protected virtual void OnContinuedTouch() {
			base.OnTouchBegan ( touchPosBegan );
		}
		
		protected void ScrollTouchMoved(UI.UITypes.InputData input) {
			if ( HasMoved(input.TouchPos) && IsTouched () ) {
				OnTouchMoved ( input );
			}
		}
		
		public override void OnTouchMoved (UI.UITypes.InputData input)
		{
			base.OnTouchMoved ( input );
			// Clears the pending press, so a scroll never turns into a tap.
			touchBegan = false;
			timePressed = 0f;
		}
		
		public override void OnTouchEnded (UI.UITypes.InputData input)
		{
			if ( IsTouched () && !Disabled) {
				base.OnTouchEnded ( input );
				touchBegan = false;
				timePressed = 0f;
				
				if ( BlockInput ) 
					GameController.GetCurrentScene().Map( currentScene => currentScene.BlockInput ( 1f ) );
			}
		}
		
		protected virtual bool IsTouched() {
			return touchBegan || Selected;
		}
		
		protected virtual bool HasMoved(Vector2 newPos) {
			// False before any touch starts.
			return touchPosBegan != null && ( !ContainsPoint ( newPos ) || Math.Abs( Vector2.Distance( newPos, touchPosBegan.TouchPos ) ) > MAX_DISTANCE_TO_MOVED  );
		}
	}
}
