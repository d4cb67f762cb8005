namespace TaldaRio
{
	/// Moves the GameObject along a spline, from its first point to its last one (or back when reversed)
	public class NodeActionFollowSpline : NodeAction
	{
		private readonly BSpline spline;
		private bool reverse;

		public NodeActionFollowSpline(float duration, BSpline spline) : base(duration)
		{
			this.spline = spline;
		}

		public NodeAction SetReverse(bool reverse)
		{
			this.reverse = reverse;
			return this;
		}

		protected override void Apply(float progress)
		{
			GameObject.transform.position = spline.Evaluate(reverse ? 1f - progress : progress);
		}
	}
}
