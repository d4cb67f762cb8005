using System;
using UnityEngine;

namespace TaldaRio
{
	/// An animation step run by a Node (Node.RunAction) on a GameObject over real time, fed by Node.UpdateActions every frame
	public abstract class NodeAction
	{
		private Action<NodeAction> onFinish;

		protected float duration;
		protected float elapsed;

		public GameObject GameObject { get; set; }
		public Interpolator Interpolator { get; set; }
		public string Tag { get; set; }
		public bool HasFinished { get; private set; }

		protected NodeAction(float duration, Interpolator interpolator = null)
		{
			this.duration = duration;
			Interpolator = interpolator;
		}

		public NodeAction OnFinish(Action<NodeAction> callback)
		{
			onFinish += callback;
			return this;
		}

		public virtual void Run()
		{
			elapsed = 0f;
			HasFinished = false;
			if (GameObject != null)
			{
				OnRun();
			}
		}

		/// Ends the action where it is; unless silent, its finish callbacks run
		public virtual void Stop(bool silent)
		{
			if (HasFinished)
			{
				return;
			}
			HasFinished = true;
			if (!silent && onFinish != null)
			{
				onFinish(this);
			}
		}

		public virtual void Update(float deltaSeconds)
		{
			if (HasFinished)
			{
				return;
			}
			if (GameObject == null)
			{
				Stop(true);
				return;
			}
			elapsed += deltaSeconds;
			var t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
			Apply(Interpolator != null ? Interpolator.Apply(t) : t);
			if (t >= 1f)
			{
				Stop(false);
			}
		}

		/// Called when the action starts on its GameObject: read the start values here
		protected virtual void OnRun()
		{
		}

		/// Sets the GameObject at the given progress (0 = start, 1 = end; may overshoot with elastic curves)
		protected virtual void Apply(float progress)
		{
		}

		protected static Vector3 LerpUnclamped(Vector3 from, Vector3 to, float progress)
		{
			return from + (to - from) * progress;
		}

		public override string ToString()
		{
			return string.Format("{0}(duration:{1}, elapsed:{2}, target:{3}, tag:{4})", GetType().Name, duration, elapsed, GameObject, Tag);
		}
	}
}
