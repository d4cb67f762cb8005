using UnityEngine;

namespace TaldaRio
{
	/// Easing curve of a node action: maps the elapsed fraction (0..1) to the progress fraction. The base curve is linear.
	public class Interpolator
	{
		public static readonly Interpolator Exp10In = new ExpIn(2, 10);

		public virtual float Apply(float t)
		{
			return t;
		}

		/// Smooth start and end (Perlin's fade curve)
		public class Fade : Interpolator
		{
			public override float Apply(float t)
			{
				return t * t * t * (t * (t * 6 - 15) + 10);
			}
		}

		class ExpIn : Interpolator
		{
			readonly float value, power, min, scale;

			public ExpIn(float value, float power)
			{
				this.value = value;
				this.power = power;
				min = Mathf.Pow(value, -power);
				scale = 1 / (1 - min);
			}

			public override float Apply(float t)
			{
				return (Mathf.Pow(value, power * (t - 1)) - min) * scale;
			}
		}

		/// Overshoots the target and settles on it, oscillating with the given period
		public class ElasticOut : Interpolator
		{
			readonly float period;

			public ElasticOut(float period = 0.3f)
			{
				this.period = period;
			}

			public override float Apply(float t)
			{
				if (t <= 0 || t >= 1)
				{
					return t;
				}
				return Mathf.Pow(2, -10 * t) * Mathf.Sin((t - period / 4) * 2 * Mathf.PI / period) + 1;
			}
		}

		/// Winds up around the start, oscillating with the given period, then leaves for the target
		public class ElasticIn : Interpolator
		{
			readonly float period;

			public ElasticIn(float period)
			{
				this.period = period;
			}

			public override float Apply(float t)
			{
				if (t <= 0 || t >= 1)
				{
					return t;
				}
				t -= 1;
				return -Mathf.Pow(2, 10 * t) * Mathf.Sin((t - period / 4) * 2 * Mathf.PI / period);
			}
		}

		public class BounceOut : Interpolator
		{
			public override float Apply(float t)
			{
				if (t < 1 / 2.75f)
				{
					return 7.5625f * t * t;
				}
				if (t < 2 / 2.75f)
				{
					t -= 1.5f / 2.75f;
					return 7.5625f * t * t + 0.75f;
				}
				if (t < 2.5f / 2.75f)
				{
					t -= 2.25f / 2.75f;
					return 7.5625f * t * t + 0.9375f;
				}
				t -= 2.625f / 2.75f;
				return 7.5625f * t * t + 0.984375f;
			}
		}
	}
}
