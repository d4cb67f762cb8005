/*
 * Only the current child is updated; when it finishes, the next one is run and updated in the same
 * frame, so zero-length steps chain without a frame's gap. An empty array finishes on the first
 * Update.
 */
namespace TaldaRio
{
	/// Runs its actions one after the other on its GameObject
	public class NodeActionSequence : NodeAction
	{
		private readonly NodeAction[] actions;
		private int current;

		public NodeActionSequence(params NodeAction[] actions) : base(0f)
		{
			this.actions = actions;
		}

		public override void Run()
		{
			base.Run();
			current = 0;
			RunCurrent();
		}

		private void RunCurrent()
		{
			if (current < actions.Length)
			{
				if (actions[current].GameObject == null)
				{
					actions[current].GameObject = GameObject;
				}
				actions[current].Run();
			}
		}

		public override void Update(float deltaSeconds)
		{
			if (HasFinished)
			{
				return;
			}
			while (current < actions.Length)
			{
				actions[current].Update(deltaSeconds);
				if (!actions[current].HasFinished)
				{
					return;
				}
				// Leftover time isn't carried over: the next child gets Update(0), which applies
				// its start state.
				deltaSeconds = 0f;
				current++;
				RunCurrent();
			}
			Stop(false);
		}

		public override void Stop(bool silent)
		{
			if (!HasFinished && current < actions.Length)
			{
				// Only the running child is stopped; later ones never ran.
				actions[current].Stop(true);
			}
			base.Stop(silent);
		}
	}
}
