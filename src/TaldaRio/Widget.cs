/*
 * Hit-tests a point against the widget's bounds or collider and routes held, down and up input
 * through itself and its child input handlers. HandleInput asks CanHandleInput whether the point
 * is inside, can offer the event to children through HandleChildrenInput first, and then raises
 * OnTouchBegan, OnTouchMoved or OnTouchEnded, which track IsTouching. The static
 * WidgetContainer.breakInputChain flag is shared by all widgets: once BreakInputChain sets it,
 * containment and propagation checks fail and HandleInput reports the event as consumed. Input
 * steps are recorded through WidgetContainer.PushInputEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.UI.Extensions;
using TaldaRio.UI.UITypes;

namespace TaldaRio
{
	public class Widget : Node, IInputHandler
	{
		#region fields
		
		[Header("Widget: Touch")]
		public bool MoveEventInside = false;

		public bool PropagateTouch = false;
		[Tooltip("If TRUE we will pass through input even if we can not handle it out selfs")]
		public bool PropagateTouchPassThrough = false;
		[Tooltip("Always capture input even if the chain is broken by any of our children")]
		public bool AlwaysCaptureInput;

		[Header("Widget: Bounds")]
		public bool UseMaxBounds = false;
		public bool UseColliderIfExists = false;
		public bool InitialIgnoreBounds = false;
		
		[Header("Widget: Bounds Advanced")]
		[Tooltip("If TRUE the widget contains check will be true even if it's not visible. Use with care!")]
		public bool ContainsEvenIfNotVisible = false;
		
		public bool HasInput = true;

		public float ScaleBounds = 1.0f;

		public bool IsTouching { get; protected set; }

		/// <summary>
		/// Shared comparer that puts the handler with the highest GetInputOrder first when input is
		/// offered to children.
		/// </summary>
		public static WidgetInputSorter widgetInputSorter = new WidgetInputSorter();
		
		#endregion
		
		#region Input
		
		public class WidgetInputSorter : IComparer<IInputHandler> 
		{
			public int Compare(IInputHandler a, IInputHandler b) 
			{
				// Reversed operands give descending order: orders 1, 5, 3 sort to 5, 3, 1.
				return b.GetInputOrder().CompareTo(a.GetInputOrder());
			}
		}
		
		/// <summary>
		/// Sets a shared static flag, so the base CanHandleInput, ShouldPropagateTouch and
		/// ShouldPropagateTouchPassThrough return false and HandleInput returns true while it stays
		/// set.
		/// </summary>
		protected void BreakInputChain() {
			WidgetContainer.breakInputChain = true;
		}

		public virtual int GetInputOrder() {
			return this.GetLowestSortingOrderInChildren();
		}

		public virtual List<IInputHandler> GetInputWidgetList() {
			var inputWidgets = Node.GetAllChildrenInputProcessors(gameObject, 1);
			inputWidgets.Sort(widgetInputSorter);
			return inputWidgets;
		}

		/// <summary>
		/// Offers the event to children in sorted order; a true result ends the loop only when
		/// inputData.IsHeld, so other input reaches every child.
		/// </summary>
		public virtual bool HandleChildrenInput(InputData inputData) {
			try {
				WidgetContainer.PushInputEvent(this, "HandleChildrenInput", inputData, true);
				
				List<IInputHandler> inputWidgets = GetInputWidgetList();
				
				if(inputWidgets != null && inputWidgets.Count > 0) {
					for(var i = 0; i < inputWidgets.Count; ++i) {
						try {
							WidgetContainer.PushInputEvent(inputWidgets[i], "HandleInput", inputData, true);
							if(inputWidgets[i].HandleInput(inputData) && inputData.IsHeld) {
								WidgetContainer.PushInputEvent(inputWidgets[i], "Consumed", null, true);
								WidgetContainer.PopIndent();
								return true;
							}
						}
						finally {
							WidgetContainer.PopIndent();
						}
					}
				}
				return false;
			}
			finally {
				WidgetContainer.PopIndent();
			}
		}

		public virtual bool CanHandleInput(InputData inputData) {
			// Short-circuits: with HasInput false or the chain broken, ContainsPoint is not
			// evaluated.
			bool contains = HasInput && !WidgetContainer.breakInputChain && ContainsPoint(inputData.TouchPos);
			// The log message evaluates ContainsPoint again, so this only runs when
			// TrackInputStack is on.
			if(!contains && WidgetContainer.TrackInputStack) {
				WidgetContainer.PushInputEvent(this, 
				                               string.Format("CanHandleInput false => HasInput:{0}, WidgetContainer.breakInputChain:{1}, ContainsPoint:{2}", 
				                             HasInput, 
				                             WidgetContainer.breakInputChain, 
				                             ContainsPoint(inputData.TouchPos)), 
				                             inputData);
			}
			return contains;
		}

		/// <summary>
		/// Returns true when a child consumed held input or the chain is broken; this widget's own
		/// touch callbacks never make it consume.
		/// </summary>
		public virtual bool HandleInput(InputData inputData) {
			bool consume = false;
			if(inputData.IsHeld) {
				if (CanHandleInput(inputData)) {
					// Children get first chance only with PropagateTouch; if one consumes, this
					// widget's began and moved callbacks are skipped unless AlwaysCaptureInput is
					// set.
					consume = ShouldPropagateTouch() && HandleChildrenInput(inputData);
					if (!consume || AlwaysCaptureInput) {
						if (inputData.IsDown) {
							OnTouchBegan(inputData);
						}
						else if (IsTouching && MoveEventInside) {
							// Moves inside the bounds are reported only with MoveEventInside and
							// only after a touch began here.
							OnTouchMoved(inputData);
						}
					}
				}
				else if(IsTouching) {
					// A touch that began here keeps receiving moves after the point leaves the
					// bounds.
					OnTouchMoved(inputData);
				}
				else if (ShouldPropagateTouchPassThrough()) {
					// Outside the bounds and not touching, children can still get the input when
					// PropagateTouchPassThrough is set.
					consume = HandleChildrenInput(inputData);
				}
			} 
			else if(inputData.IsUp) {
				// The release reaches children without a containment check, so a child that began
				// a touch can end it anywhere; the result is ignored.
				HandleChildrenInput(inputData);
				if(IsTouching) {
					OnTouchEnded(inputData);
				}
			}
			return consume || WidgetContainer.breakInputChain;
		}
		
		#endregion
		
		#region Node overrides
		
		protected override void OnAwake() {
			base.OnAwake();
			// Applies the inspector setting once at startup; later changes go through
			// IgnoreBounds.
			if(InitialIgnoreBounds) {
				IgnoreBounds(InitialIgnoreBounds);
			}
		}
		
		#endregion

		#region BoundsCheck
		
		public void IgnoreBounds(bool ignore)
		{
			this.SetIgnoreBounds(ignore);
		}

		public virtual Bounds GetBounds()
		{
			return this.gameObject.GetBounds();
		}

		public virtual Bounds GetMaxBounds(string[] ignore = null)
		{
			return this.gameObject.GetMaxBounds(ignore);
		}

		public bool Intersects(Widget other)
		{
			return GetBounds().Intersects(other.GetBounds());
		}

		public bool ContainsOther(Widget other)
		{
			return GetBounds().ContainsOther2D(other.GetBounds());
		}

		[Obsolete("Contains(Vector2 point) is deprecated, please use ContainsPoint(Vector2 point) instead.")]
		public bool Contains(Vector2 point)
		{
			// Unlike ContainsPoint, skips the visibility, collider and ScaleBounds handling and
			// always uses max bounds.
			return GetMaxBounds().Contains2D(point);
		}

		public bool IsNear(Widget other, float threshold)
		{
			// Compares squared lengths to avoid a square root: threshold 2 tests sqrMagnitude < 4.
			// Uses full 3D positions, so z counts, unlike SqrDistTo.
			return (other.transform.position - transform.position).sqrMagnitude < threshold * threshold;
		}

		public float SqrDistTo(Vector2 point)
		{
			return (point - (Vector2)transform.position).sqrMagnitude;
		}

		public float SqrDistTo(Widget other)
		{
			return ((Vector2)(other.transform.position - transform.position)).sqrMagnitude;
		}
		#endregion
		
		#region Touch methods

		public virtual void OnTouchBegan(InputData input) {
			WidgetContainer.PushInputEvent(this, "OnTouchBegan");
			IsTouching = true;
		}

		public virtual void OnTouchMoved(InputData input) {
			WidgetContainer.PushInputEvent(this, "OnTouchMoved");
		}

		public virtual void OnTouchEnded(InputData input) {
			WidgetContainer.PushInputEvent(this, "OnTouchEnded");
			IsTouching = false;
		}

		#endregion
		
		#region Contains
		
		protected virtual bool CheckContainsPoint(Vector2 point) {
			
			// A hidden widget contains no point unless ContainsEvenIfNotVisible is set.
			if(!ContainsEvenIfNotVisible && !this.IsVisible()) {
				return false;
			}
			
			// The collider replaces the bounds test only when the flag is set and a Collider2D
			// exists; ScaleBounds is not applied to it.
			if(UseColliderIfExists && GetComponent<Collider2D>() != null) {
				return GetComponent<Collider2D>().OverlapPoint(point);
			}
			else {
				return UseMaxBounds 
					? this.GetScaledMaxBounds(ScaleBounds).Contains2D(point) 
					: this.GetScaledBounds(ScaleBounds).Contains2D(point);
			}
		}
		
		public virtual bool ContainsPoint(Vector2 point) {
			return CheckContainsPoint(point);
		}
		
		public virtual bool ShouldPropagateTouch()
		{
			return PropagateTouch && !WidgetContainer.breakInputChain;
		}
		
		public virtual bool ShouldPropagateTouchPassThrough()
		{
			return PropagateTouchPassThrough && !WidgetContainer.breakInputChain;
		}

		public virtual bool CheckInputs()
		{
			// True if any WidgetContainer on this object or its parents reports true, stopping at
			// the first.
			WidgetContainer[] widgetContainers = GetComponentsInParent<WidgetContainer>();
			foreach(WidgetContainer container in widgetContainers)
			{
				if(container.CheckInputs())
				{
					return true;
				}
			}
			return false;
		}
		
		public void BlockInputMutex()
		{
			// Does nothing when no current scene is set.
			if(CurrentScene)
			{
				CurrentScene.BlockInputMutex();
			}
		}
		
		public void UnblockInputMutex()
		{
			if(CurrentScene)
			{
				CurrentScene.UnblockInputMutex();
			}
		}
		
		#endregion
	}
}
