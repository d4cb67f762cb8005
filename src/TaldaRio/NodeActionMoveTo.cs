/*
 * Captures the start position at Run, in the chosen space, and interpolates toward the target on
 * each Update.
 */
using UnityEngine;

namespace TaldaRio
{
	/// Moves the GameObject to a world position (absolute) or a local one
	public class NodeActionMoveTo : NodeAction
	{
		private readonly Vector3 target;
		private readonly bool absolute;
		private Vector3 from;

		public NodeActionMoveTo(float duration, Vector3 target, bool absolute = false, Interpolator interpolator = null) : base(duration, interpolator)
		{
			this.target = target;
			this.absolute = absolute;
		}

		protected override void OnRun()
		{
			// Read at Run, so the move starts from wherever the object is at that moment.
			from = absolute ? GameObject.transform.position : GameObject.transform.localPosition;
		}

		protected override void Apply(float progress)
		{
			// Unclamped, so elastic interpolators can carry the object past the target.
			var position = LerpUnclamped(from, target, progress);
			if (absolute)
			{
				GameObject.transform.position = position;
			}
			else
			{
				GameObject.transform.localPosition = position;
			}
		}
	}
}
