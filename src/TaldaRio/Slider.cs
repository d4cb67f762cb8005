using UnityEngine;
using TaldaRio.UI.UITypes;

namespace TaldaRio
{
	/// A value picked by dragging the child "Knob" along the slider's width: 0 at its left edge, Max at its right one
	/// (whole numbers only unless Continous)
	public class Slider : Widget
	{
		public bool Continous = true;
		public float DefaultValue;
		public float Max = 1f;

		protected Transform knob;

		public float SliderValue { get; protected set; }

		protected override void OnAwake()
		{
			base.OnAwake();
			MoveEventInside = true;
			knob = GetChildTransform("Knob");
			SliderValue = DefaultValue;
			PlaceKnob(Max != 0f ? SliderValue / Max : 0f);
		}

		public override void OnTouchBegan(InputData input)
		{
			base.OnTouchBegan(input);
			BreakInputChain();
			Drag(input);
		}

		public override void OnTouchMoved(InputData input)
		{
			base.OnTouchMoved(input);
			Drag(input);
		}

		private void Drag(InputData input)
		{
			var bounds = GetBounds();
			OnDragged(bounds.size.x > 0f ? Mathf.Clamp01((input.TouchPos.x - bounds.min.x) / bounds.size.x) : 0f);
		}

		/// The knob was dragged to a fraction (0..1) of the slider's width
		protected virtual void OnDragged(float fraction)
		{
			var value = fraction * Max;
			SliderValue = Continous ? value : Mathf.Round(value);
			PlaceKnob(Max != 0f ? SliderValue / Max : 0f);
		}

		protected void PlaceKnob(float fraction)
		{
			if (knob == null)
			{
				return;
			}
			var bounds = GetBounds();
			var position = knob.position;
			knob.position = new Vector3(bounds.min.x + fraction * bounds.size.x, position.y, position.z);
		}
	}
}
