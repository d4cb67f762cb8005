/*
 * Waits its duration and changes nothing, since Apply stays empty.
 */
namespace TaldaRio
{
	public class NodeActionDelay : NodeAction
	{
		public NodeActionDelay(float seconds) : base(seconds)
		{
		}
	}
}
