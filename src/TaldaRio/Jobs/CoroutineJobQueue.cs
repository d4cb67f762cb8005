/*
 * Runs coroutine jobs one after another on a MonoBehaviour owner. Start launches Process, which
 * checks the queue once per frame and waits for each dequeued job's coroutine to finish before
 * taking the next. EnqueueJob, EnqueueJobs and EnqueueWait append jobs and return the queue for
 * chaining, and Stop halts the loop and discards pending jobs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Jobs
{
	public class CoroutineJobQueue
	{
		private MonoBehaviour owner;
		private Coroutine currentCoroutine;
		private Queue<IEnumerator> jobQueue = new Queue<IEnumerator>();
		private bool run;
		
		public CoroutineJobQueue(MonoBehaviour owner)
		{
			this.owner = owner;
		}
		
		public IEnumerator[] Jobs
		{
			get
			{
				// Queue.ToArray returns a snapshot copy, so changing the array does not alter the
				// queue.
				return jobQueue.ToArray();
			}
		}
		
		public CoroutineJobQueue Start()
		{
			this.run = true;
			this.currentCoroutine = owner.StartCoroutine(this.Process());
			
			return this;
		}
		
		public CoroutineJobQueue Stop()
		{
			try
			{
				if(this.owner != null && this.currentCoroutine != null)
				{
					this.owner.StopCoroutine(this.currentCoroutine);
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
			finally
			{
				this.run = false;
				this.currentCoroutine = null;
				// Pending jobs are dropped here, so a later Start begins with an empty queue.
				this.jobQueue.Clear();
			}
			
			return this;
		}
		
		public CoroutineJobQueue EnqueueJob(IEnumerator job)
		{
			this.jobQueue.Enqueue(job);
			
			return this;
		}
		
		public CoroutineJobQueue EnqueueJobs(IEnumerable<IEnumerator> jobs)
		{
			foreach(var job in jobs)
				this.EnqueueJob(job);
			
			return this;
		}
		
		public CoroutineJobQueue EnqueueWait(float time)
		{
			this.jobQueue.Enqueue(Wait(time));
			return this;
		}
		
		private IEnumerator Wait(float time)
		{
			yield return new WaitForSeconds(time);
		}
		
		private IEnumerator Process()
		{
			while(this.run)
			{
				if(this.jobQueue.Count > 0)
				{
					yield return owner.StartCoroutine(jobQueue.Dequeue());
				}
				else
				yield return null;
			}
		}
	}
}
