/*
 * Runs jobs one at a time in the background: Enqueue starts a job at once when idle and otherwise
 * stores it, and each finished job's callback logs any exception and starts the next stored one.
 * The busy flag lives in a static dictionary keyed by the Queue instance, so AsyncJobQueue objects
 * built on one Queue share it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Jobs
{
	public class AsyncJobQueue
	{
		private readonly Queue<IAsyncJob> queue;

		private class AsyncJobInner : IAsyncJob
		{
			private readonly AsyncJobDelegate dlgt;

			public AsyncJobInner(AsyncJobDelegate dlgt)
			{
				this.dlgt = dlgt;
			}

			public void Run()
			{
				dlgt();
			}
		}

		private bool Busy
		{
			get
			{
				lock (activeQueues)
				{
					if(!activeQueues.ContainsKey(queue))
						activeQueues.Add(queue, false);

					return activeQueues[queue];
				}
			}
			set
			{
				lock (activeQueues)
				{
					if(!activeQueues.ContainsKey(queue))
						activeQueues.Add(queue, false);

					activeQueues[queue] = value;
				}
			}
		}

		private static readonly Dictionary<Queue<IAsyncJob>, bool> activeQueues = new Dictionary<Queue<IAsyncJob>, bool>();

		public AsyncJobQueue(Queue<IAsyncJob> q = null)
		{
			this.queue = q ?? new Queue<IAsyncJob>();
		}

		public void Enqueue(AsyncJobDelegate taskDlgt)
		{
			this.Enqueue(new AsyncJobInner(taskDlgt));
		}

		public void Enqueue(IAsyncJob task)
		{
			lock (this.queue)
			{
				if (this.Busy)
					this.queue.Enqueue(task);
				else
				{
					this.Busy = true;
					this.TriggerTask(task);
				}
			}
		}

		private void TriggerTask(IAsyncJob task)
		{
			var op = new AsyncJobDelegate(task.Run);
			// BeginInvoke runs Run on a thread pool thread and passes the delegate as state so
			// TaskCallback can call EndInvoke on it.
			op.BeginInvoke(this.TaskCallback, op);
		}

		private void TaskCallback(IAsyncResult ar)
		{
			try
			{
				var op = ar.AsyncState as AsyncJobDelegate;
				op.EndInvoke(ar);
			}
			catch (Exception e)
			{
				PSLog.E(CommonLogCategories.Core, true)(
					PSLog.Format("Error detected in job queue {0}: {1}", this, e));
			}
			finally
			{
				// In finally so a failing job still lets the queue move on and, when empty, clears
				// Busy.
				this.NextTask();
			}
		}

		private void NextTask()
		{
			IAsyncJob task = null;

			lock (this.queue)
			{
				if (this.queue.Count > 0)
					task = this.queue.Dequeue();
				else
					this.Busy = false;
			}

			if (task != null)
			{
				this.TriggerTask(task);
			}
		}

		/// <summary>
		/// Drops waiting jobs only; a job already running still finishes, and its callback then
		/// calls NextTask.
		/// </summary>
		public void CancelJobs()
		{
			lock (this.queue)
			{
				this.queue.Clear();
				this.Busy = false;
			}
		}
	}
}
