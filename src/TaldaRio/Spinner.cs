/*
 * Turns its transform about the local Z axis at DegreesPerSecond, scaled by frame time, while
 * Play's flag is set.
 */
using UnityEngine;

namespace TaldaRio
{
	/// A loading indicator: turns round while playing
	public class Spinner : MonoBehaviour
	{
		public float DegreesPerSecond = 360f;

		private bool playing;

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}

		void Update()
		{
			if (playing)
			{
				transform.localRotation = transform.localRotation * Quaternion.Euler(0f, 0f, -DegreesPerSecond * Time.deltaTime);
			}
		}
	}
}
