namespace TaldaRio
{
	/// A slider that snaps to one of its values, spread evenly along its width
	public class DiscreteSlider : Slider
	{
		public delegate void OnValueChangedDelegate(float oldValue, float newValue, float sanitizedValue);

		public OnValueChangedDelegate OnValueChanged;

		private float[] values = new float[0];

		public float[] Values
		{
			set { values = value ?? new float[0]; }
		}

		/// Shows the first value not below the given one (the last value if all are below it)
		public void SetValue(float value)
		{
			var index = 0;
			while (index < values.Length - 1 && values[index] < value)
			{
				index++;
			}
			SetIndex(index);
		}

		protected override void OnDragged(float fraction)
		{
			if (values.Length == 0)
			{
				return;
			}
			var oldValue = SliderValue;
			var newValue = values[0] + (values[values.Length - 1] - values[0]) * fraction;
			SetIndex(UnityEngine.Mathf.RoundToInt(fraction * (values.Length - 1)));
			if (OnValueChanged != null)
			{
				OnValueChanged(oldValue, newValue, SliderValue);
			}
		}

		private void SetIndex(int index)
		{
			if (values.Length == 0)
			{
				return;
			}
			SliderValue = values[index];
			PlaceKnob(values.Length > 1 ? (float)index / (values.Length - 1) : 0f);
		}
	}
}
