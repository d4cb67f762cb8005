/*
 * Every Update passes the same delta to each child; finished children ignore it, and the parallel
 * finishes once all of them report HasFinished.
 */
namespace TaldaRio
{
	/// Runs its actions at the same time on its GameObject; finishes with the last of them
	public class NodeActionParallel : NodeAction
	{
		private readonly NodeAction[] actions;

		public NodeActionParallel(params NodeAction[] actions) : base(0f)
		{
			this.actions = actions;
		}

		public override void Run()
		{
			base.Run();
			foreach (var action in actions)
			{
				// Children without a target take the parallel's GameObject.
				if (action.GameObject == null)
				{
					action.GameObject = GameObject;
				}
				action.Run();
			}
		}

		public override void Update(float deltaSeconds)
		{
			if (HasFinished)
			{
				return;
			}
			var finished = true;
			foreach (var action in actions)
			{
				action.Update(deltaSeconds);
				// An empty array finishes on the first Update.
				finished &= action.HasFinished;
			}
			if (finished)
			{
				Stop(false);
			}
		}

		public override void Stop(bool silent)
		{
			if (!HasFinished)
			{
				foreach (var action in actions)
				{
					// Silent, so only the parallel's own finish callbacks fire.
					action.Stop(true);
				}
			}
			base.Stop(silent);
		}
	}
}
