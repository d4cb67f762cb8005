/*
 * Captures the start rotation at Run and slerps toward the target on each Update.
 */
using UnityEngine;

namespace TaldaRio
{
	/// Turns the GameObject to a world rotation (absolute) or a local one
	public class NodeActionRotateToQuat : NodeAction
	{
		private readonly Quaternion target;
		private readonly bool absolute;
		private Quaternion from;

		public NodeActionRotateToQuat(float duration, Quaternion target, bool absolute) : base(duration)
		{
			this.target = target;
			this.absolute = absolute;
		}

		protected override void OnRun()
		{
			// Read at Run, not at construction.
			from = absolute ? GameObject.transform.rotation : GameObject.transform.localRotation;
		}

		protected override void Apply(float progress)
		{
			// Quaternion.Slerp clamps progress to 0..1, so overshooting interpolators stop at the
			// target instead of turning past it.
			var rotation = Quaternion.Slerp(from, target, progress);
			if (absolute)
			{
				GameObject.transform.rotation = rotation;
			}
			else
			{
				GameObject.transform.localRotation = rotation;
			}
		}
	}
}
