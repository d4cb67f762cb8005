/*
 * Routes one touch or left-mouse input per frame to the open containers, letting only the topmost
 * input-eating container and those above it act. Containers join or leave a shared static list
 * through EnableInput, and that list is kept sorted so that AlwaysOnTop containers and higher
 * sorting orders come last. On each update CheckInputs decides whether this container may act,
 * then HandleInput builds an InputData and offers it to child input handlers before falling back
 * to the OnTouch virtuals. When the UITrackInput log category is enabled, the static inputStack
 * records nested push and pop frames for that dispatch and logs them as one message at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.UI.UITypes;

namespace TaldaRio
{
	public class WidgetContainer : Node
	{
		#region Fields
		/// <summary>
		/// Sort keys for containers: a chat container (10) sorts after a default one (0), so it
		/// counts as above it in the input walk.
		/// </summary>
		public const int CONTAINER_ODER_DEFAULT     = 0;
		public const int CONTAINER_ODER_CHAT        = 10;

		[Header("WidgetContainer: Container behaviour")]
		public bool EatInput          = true;

		public bool AlwaysOnTop = false;

		//This is set by widget and not by the user
		[HideInInspector]
		public static bool breakInputChain = false;
		
		/// <summary>
		/// True when there is no scene, the scene holds its input mutex or block, the scene is not
		/// ready, or the admin menu is showing.
		/// </summary>
		public static bool InputBlocked {
			get {
				return 	CurrentScene == null ||
						CurrentScene.IsInputBlocked ||
						!CurrentScene.IsSceneReady ||
						AdminMenu.IsShowing();
			}
		}
		#endregion

		#region Virtuals and API method
		/// <summary>
		/// Override to place a container in the stack; the same value also becomes its update order
		/// through GetUpdateOrder.
		/// </summary>
		public virtual int GetContainerSortingOrder(){
			return CONTAINER_ODER_DEFAULT;
		}
		
		public static void SortContainers(){
			openWidgetContainers.Sort(containerSorter);
		}

		/// <summary>
		/// UpdateSortingOrder runs on every call, but the list is re-sorted only when the add or
		/// remove actually changed its membership.
		/// </summary>
		public void EnableInput(bool enable) {
			bool changed = false;
			if(enable) {
				changed = openWidgetContainers.AddUnique(this);
			}
			else {
				changed = openWidgetContainers.Remove(this);
			}

			UpdateSortingOrder();

			if(changed) {
				SortContainers();
			}
		}

		public virtual bool CheckInputs(){
			
			// Tracking is refreshed from the log setting here; the branch below only logs why
			// input is blocked and does not affect the result.
			TrackInputStack = PSLog.IsEnabled(CommonLogCategories.UITrackInput);
			if(TrackInputStack) {

				if(CurrentScene == null) {
		            PSLog.L(CommonLogCategories.UITrackInput).Invoke(PSLog.Format("InputBlocked : No scene found"));
				}
				else {
					if(CurrentScene.IsInputBlocked){
			        	PSLog.L(CommonLogCategories.UITrackInput).Invoke(PSLog.Format("InputBlocked : Scene mutex"));
					}
					
					if(!CurrentScene.IsSceneReady){
			        	PSLog.L(CommonLogCategories.UITrackInput).Invoke(PSLog.Format("InputBlocked : Scene is not yet ready"));
			        }
				}
			}

			// The ad block is checked only while the application is playing.
			if((Application.isPlaying && GameController.Instance != null && GameController.Instance.BlockInputForAd) || InputBlocked){
				return false;
			}

			if(openWidgetContainers.Count == 0 || Traveler.IsTraveling) {
				return false;
			}

			WidgetContainer container = null;
			// Walks from the topmost container down. With [A, B, C] where only C eats input, B and
			// A return false and C returns true. A container missing from the list returns true
			// only if no registered container eats input.
			for(int i = openWidgetContainers.Count - 1 ; i >= 0; i--) {
				container = openWidgetContainers[i];
				if(this == container) {
					break;
				}
				else if(container.EatInput) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns whether the back press was handled; the base class handles nothing.
		/// </summary>
		public virtual bool OnBackButtonPressed()
		{
			return false;
		}
		#endregion

		#region Awake
		protected override void OnAwake() {
			base.OnAwake();
			GameController.RegisterUpdateCallbackPriotity(this, false, false);
		}
		#endregion

		#region Sorting
		public override int GetUpdateOrder() {
			return GetContainerSortingOrder();
		}
		private static ContainerSorter containerSorter = new ContainerSorter();
		private class ContainerSorter : IComparer<WidgetContainer>{
			/// <summary>
			/// Nulls sort first. An AlwaysOnTop container always sorts after one without the flag,
			/// so a top default (0) lands above a plain chat (10). Containers with the same flag
			/// are ordered by ascending sorting order.
			/// </summary>
			public int Compare(WidgetContainer a, WidgetContainer b) {
				
				if(a == null || b == null) {
					return a == null ? -1 : 1;
				}
				
				if(a.AlwaysOnTop == b.AlwaysOnTop) {
					return (a.GetContainerSortingOrder()).CompareTo(b.GetContainerSortingOrder());
				}
				return (a.AlwaysOnTop && !b.AlwaysOnTop) ? 1 : -1;
			}
		}
		#endregion Sorting
		
		#region Input
		
		protected virtual void OnTouchBegan(InputData input) {
			PushInputEvent(this, "OnTouchBegan");
		}
		
		protected virtual void OnTouchEnded(InputData input) {
			PushInputEvent(this, "OnTouchEnded");
		}

		protected virtual void OnTouchMoved(InputData input) {
			PushInputEvent(this, "OnTouchMoved");
		}

		/// <summary>
		/// When CheckInputs refuses, no input is generated or dispatched this frame.
		/// </summary>
		protected override void OnUpdate() {
			base.OnUpdate();
			//Let us not waste time updating if we should not
			try {
				if(!CheckInputs())
				{
					return;
				}
			}
			finally {
			}
			HandleInput();
		}
		
		/// <summary>
		/// Child processors and scene processors are sorted together, and this object's own Widget
		/// is appended after sorting so it is offered last.
		/// </summary>
		protected virtual List<IInputHandler> GetInputWidgetList(){
			List<IInputHandler> inputWidgets = Node.GetAllChildrenInputProcessors(gameObject, 1);
			inputWidgets.AddRange(CurrentScene.GetInputProcessors());
			inputWidgets.Sort(Widget.widgetInputSorter);
			Widget widget = GetComponent<Widget>();
			if(widget != null) {
				inputWidgets.Add(widget);
			}
			return inputWidgets;
		}
		
		/// <summary>
		/// The first handler that returns true while the input is held ends dispatch with true; a
		/// true on a release frame does not stop the loop. Each indented push is matched by one
		/// PopIndent, including the extra pop for the "Consumed" frame.
		/// </summary>
		protected virtual bool HandleChildrenInput(InputData inputData){
			try {
				PushInputEvent(this, "HandleChildrenInput", inputData, true);

				List<IInputHandler> inputWidgets = GetInputWidgetList();
				
				if(inputWidgets != null && inputWidgets.Count > 0) {
					for(var i = 0; i < inputWidgets.Count; ++i) {
						try {
							PushInputEvent(inputWidgets[i], "HandleInput", inputData, true);
							if(inputWidgets[i].HandleInput(inputData) && inputData.IsHeld) {
								PushInputEvent(inputWidgets[i], "Consumed", null, true);
								PopIndent();
								return true;
							}
						}
						finally {
							PopIndent();
						}
					}
				}
				return false;
			}
			finally {
				PopIndent();
			}
		}

		/// <summary>
		/// Only the first touch is read; stationary or cancelled phases yield null, which sends
		/// GenerateInputData on to the mouse.
		/// </summary>
		private static InputData GenerateMobileInputData()
		{
			InputData inputData = null;
			if(Input.touchCount > 0) {
				Touch adjTouch = Input.GetTouch(0);

				if (adjTouch.phase == TouchPhase.Began ||
				    adjTouch.phase == TouchPhase.Moved ||
				    adjTouch.phase == TouchPhase.Ended) {
					// The touch point is converted through Camera.main, and TouchPos keeps only
					// its x and y.
					inputData = new InputData() {
						WorldPos = Camera.main.ScreenToWorldPoint(adjTouch.position)
					};
					inputData.TouchPos = new Vector2(inputData.WorldPos.x, inputData.WorldPos.y);
					inputData.IsHeld = adjTouch.phase == TouchPhase.Began || 
									   adjTouch.phase == TouchPhase.Moved;
					inputData.IsDown = adjTouch.phase == TouchPhase.Began;
					inputData.IsUp = adjTouch.phase == TouchPhase.Ended;
					inputData.touch = adjTouch;
				}
			}
			return inputData;
		}
		
		/// <summary>
		/// The left button gives held and IsDown on the press frame, held alone while dragging, and
		/// only IsUp on the release frame; with neither held nor up the result is null.
		/// </summary>
		private static InputData GenerateDesktopInputData()
		{
			InputData inputData = null;
			bool held = Input.GetMouseButton(0);
			bool up = Input.GetMouseButtonUp(0);
			if(held || up) {
				inputData = new InputData() {
					WorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition)
				};
				inputData.TouchPos = new Vector2(inputData.WorldPos.x, inputData.WorldPos.y);
				inputData.IsHeld = held;
				inputData.IsDown = Input.GetMouseButtonDown(0);
				inputData.IsUp = up;
			}
			return inputData;
		}
		
		/// <summary>
		/// Touch takes priority over the mouse; any exception is logged and null is returned, so
		/// the caller skips the frame.
		/// </summary>
		public static InputData GenerateInputData() {
			try {
				InputData data = GenerateMobileInputData();
				if(data == null) {
					data = GenerateDesktopInputData();
				}
				return data;
			}
			catch(Exception e) {
				Debug.LogErrorFormat("Failed to generate input data: {0}", e);
				Debug.LogException(e);
				return null;
			}
		}

		public static bool TrackInputStack = false;
		private static List<InputFrame> inputStack = null;
		private static int stackIndent = 0;

		/// <summary>
		/// One preformatted trace line, indented by stackIndent + 1 spaces, with "-&gt;" for a push
		/// and "&lt;-" for a pop.
		/// </summary>
		private struct InputFrame {
			string text;
			string indentStr;
			string frame;
			bool isPush;

			private InputFrame(object sender, string message, InputData data, bool isPush) {
				indentStr = " ".Repeat(stackIndent + 1);
				var widget = sender as Node;
				if(widget) {
					text = string.Format("{0}: {1}{2}", widget.GetGameObjectPath(), message, data == null ? string.Empty : string.Format(" ({0})", data));
				}
				else {
					text = string.Format("{0}: {1}{2}", sender, message, data == null ? string.Empty : string.Format(" ({0})", data));
				}

				this.isPush = isPush;


				if(!isPush)
					frame = string.Format("{0}<- {1}", indentStr, text);
				else
					frame = string.Format("{0}-> {1}", indentStr, text);
			}

			private InputFrame(string text, bool isPush) {
				this.text = text;
				this.isPush = isPush;

				indentStr = " ".Repeat(stackIndent + 1);
				if(!isPush)
					frame = string.Format("{0}<- {1}", indentStr, text);
				else
					frame = string.Format("{0}-> {1}", indentStr, text);
			}

			public override string ToString() {
				return frame;
			}

			public static InputFrame Create(object sender, string message, InputData data, bool isPush) {
				return new InputFrame(sender, message, data, isPush);
			}

			/// <summary>
			/// Reuses the source frame's text with a new direction and the current indent;
			/// PopIndent uses it to echo the last recorded frame.
			/// </summary>
			public static InputFrame Create(InputFrame sourceFrame, bool isPush) {
				return new InputFrame(sourceFrame.text, isPush);
			}
		}
		#endregion
		
		/// <summary>
		/// Records only while tracking, so InitInputEvents must have created inputStack first.
		/// Indent raises the depth before the frame is built, so the frame itself appears one level
		/// deeper.
		/// </summary>
		public static void PushInputEvent(object sender, string message, InputData data = null, bool indent = false) {
			if(TrackInputStack) {
				if(indent)
					stackIndent++;
				inputStack.Add(InputFrame.Create(sender, message, data, true));
			}
		}

		/// <summary>
		/// Appends a closing copy of the most recent frame, not necessarily its matching push.
		/// Nothing happens at depth zero, and depth only rises while tracking.
		/// </summary>
		public static void PopIndent() {
			if(stackIndent > 0) {
				inputStack.Add(InputFrame.Create(inputStack.GetLastOrDefault(), false));
				stackIndent--;
			}
		}

		public void PopInputEvents() {
			if(TrackInputStack) {
				StringBuilder sb = new StringBuilder("\n");

				for(int i = 0; i < inputStack.Count; i++) {
					sb.AppendLine(inputStack[i].ToString());
				}

				PSLog.L(CommonLogCategories.UITrackInput).Invoke(PSLog.Format(sb.ToString()));
			}
		}

		/// <summary>
		/// Clears the trace at the start of each HandleInput, so each logged message covers one
		/// frame's dispatch.
		/// </summary>
		public void InitInputEvents() {
			if(TrackInputStack) {
				inputStack = inputStack ?? new List<InputFrame>();
				inputStack.Clear();
				stackIndent = 0;
			}
		}

		/// <summary>
		/// Children get the first chance at the input. If none consumes it, a held input with
		/// IsDown goes to OnTouchBegan, other held input goes to OnTouchMoved, and a release goes
		/// to OnTouchEnded.
		/// </summary>
		protected virtual void HandleInput() {
			InputData inputData = GenerateInputData();
			
			if(inputData == null) {
				return;
			}
			
			TrackInputStack = PSLog.IsEnabled(CommonLogCategories.UITrackInput);
			InitInputEvents();
			
			// Cleared at the start of each dispatch.
			breakInputChain = false;
			PushInputEvent(this, "HandleInput", inputData);
			
			if(inputData.IsHeld) {
				if(!HandleChildrenInput(inputData)) {
					if(inputData.IsDown) {
						OnTouchBegan(inputData);
					}
					else {
						OnTouchMoved(inputData);
					}
				}
			}
			else if(inputData.IsUp){
				if(!HandleChildrenInput(inputData)) {
					OnTouchEnded(inputData);
				}
			}

			PopInputEvents();
		}
		
		#region Mutex block
		
		public void BlockInputMutex()
		{
			CurrentScene.Map((Scene scene) => scene.BlockInputMutex());
		}
		
		public void UnblockInputMutex()
		{
			CurrentScene.Map((Scene scene) => scene.UnblockInputMutex());
		}

		public void BlockInput()
		{
			// Uses a default block time of 1.
			BlockInput(1f);
		}

		/// <summary>
		/// The block is delegated to the current scene.
		/// </summary>
		public virtual void BlockInput(float blockTime)
		{
			CurrentScene.Map((Scene scene) => scene.BlockInput(blockTime));
		}

		#endregion
	}
}
