namespace TaldaRio
{
	public static class NodeActionFactory
	{
		/// Scales the node from nothing to its full size (show) or back to nothing (hide)
		public static NodeAction CreateShowHideNodeAnim(Node node, bool show, float duration, Interpolator interpolator)
		{
			var scale = show ? 1f : 0f;
			return new NodeActionScaleTo(duration, scale) { Interpolator = interpolator, GameObject = node.gameObject };
		}
	}
}
