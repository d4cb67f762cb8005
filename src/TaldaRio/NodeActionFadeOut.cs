namespace TaldaRio
{
	/// Fades the opacity of the Node on the GameObject from its current opacity to transparent
	public class NodeActionFadeOut : NodeActionFadeIn
	{
		public NodeActionFadeOut(float duration, Interpolator interpolator = null) : base(duration, interpolator)
		{
		}

		protected override void OnRun()
		{
			base.OnRun();
			from = node ? node.GetOpacity() : 1f;
			to = 0f;
		}
	}
}
