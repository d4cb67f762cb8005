/*
 * Carries one touch: WorldPos, TouchPos, held, down and up flags and the Unity Touch; ToString
 * leaves out WorldPos and touch.
 */
using UnityEngine;

namespace TaldaRio.UI.UITypes
{
	public class InputData
	{
		public Vector3 WorldPos;
		public Vector2 TouchPos;
		public bool IsHeld;
		public bool IsDown;
		public bool IsUp;
		public Touch touch;

		public override string ToString()
		{
			return string.Format("position:{0} held:{1} down:{2} up:{3}", TouchPos, IsHeld, IsDown, IsUp);
		}
	}
}
