/*
 * With zero duration, the first Update applies progress 1 once, calling the action, then finishes.
 */
using System;

namespace TaldaRio
{
	public class NodeActionInvoke : NodeAction
	{
		private readonly Action action;

		public NodeActionInvoke(Action action) : base(0f)
		{
			this.action = action;
		}

		protected override void Apply(float progress)
		{
			action();
		}
	}
}
