namespace TaldaRio
{
	/// Fades the opacity of the Node on the GameObject (all its sprites and labels) from transparent to opaque
	public class NodeActionFadeIn : NodeAction
	{
		protected float from;
		protected float to = 1f;
		protected Node node;

		public NodeActionFadeIn(float duration, Interpolator interpolator = null) : base(duration, interpolator)
		{
		}

		protected override void OnRun()
		{
			node = GameObject.GetComponent<Node>();
		}

		protected override void Apply(float progress)
		{
			if (node)
			{
				node.SetOpacity(from + (to - from) * progress);
			}
		}
	}
}
