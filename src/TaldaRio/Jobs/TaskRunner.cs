/*
 * Lets any thread hand actions to the main thread: immediate actions go into a queue and delayed
 * ones into a list with a due time, and each Update runs them there. Update drains the immediate
 * queue first within a time budget, then runs the delayed items whose due time has passed, outside
 * the lock so they can queue more work. Due times use mainThreadTime rather than Time.time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Helpers.CrossPlatform;
using System.Linq;
using UnityEngine;


namespace TaldaRio.Jobs
{
	[ExecuteInEditMode]
	public class TaskRunner : Singleton<TaskRunner, SingletonFeaturesUpdate>
	{
		public const float QUEUE_PROCESS_TIME = 0.1f;
		private Queue<Action> _actions = new Queue<Action>();
		
		public class DelayedQueueItem
		{
			public float time;
			public Action action;
			public string name;
		}
		
		private List<DelayedQueueItem> _delayed = new List<DelayedQueueItem>();

		private DelayedQueueItem[] toBeDelayed = new DelayedQueueItem[1000];

		// Time.time as the main thread last read it: the engine's time may only be read on the main thread.
		private float mainThreadTime;

		public static void  QueueOnMainThread (Action action, float time, string name)
		{
			lock (Instance._delayed) {
				// A named item is dropped while another pending item has the same name, so
				// repeated requests collapse into one.
				if (Instance._delayed.Any (d => d.name == name))
					return;
				Instance._delayed.Add (new DelayedQueueItem
				{
					time = Instance.mainThreadTime + time, action = action, name = name
				});
			}
		}

		public static void  QueueOnMainThread (Action action, string name)
		{
			QueueOnMainThread (action, 0, name);
		}
		
		
		
		/// <summary>
		/// A zero delay goes straight to the immediate queue; any other delay becomes an unnamed
		/// delayed item.
		/// </summary>
		public static void  QueueOnMainThread (Action action, float time)
		{
			if (time != 0) {
				lock (Instance._delayed)
				{
					Instance._delayed.Add (new DelayedQueueItem
					{
						time = Instance.mainThreadTime + time, action = action
					});
				}
			} else {
				lock (Instance._actions)
					Instance._actions.Enqueue (action);
			}
		}
		
		public static void QueueOnMainThread (Action action)
		{
			lock (Instance._actions)
				Instance._actions.Enqueue (action);
		}

		public static void RunAsync(Action a) 
		{
			if(Instance != null) 
			{
				TaskHelpers.RunAsync(a);
			}
		}
		
		protected override void Initialize()
		{
			mainThreadTime = Time.time;
		}

		public override void HandleUpdate()
		{
			this.Update();
		}
		
		public void HandleEditorUpdate()
		{
			this.Update();
		}

		public override int GetUpdateOrder ()
		{
			return 0;
		}

		public override bool CanUpdate ()
		{
			return true;
		}
		
		public void Update()
		{
			try
			{
				mainThreadTime = Time.time;
				float time = 0.0f;
				
				lock (this._actions) {
					while(this._actions.Count > 0)
					{
						// The budget grows by Time.deltaTime per action, which is fixed within a
						// frame: at a deltaTime of 0.016, seven actions run, time reaches 0.112,
						// and the rest wait for the next frame; this return also skips delayed
						// items for that frame.
						if(time > TaskRunner.QUEUE_PROCESS_TIME)
						{
							PSLog.D(CommonLogCategories.Core, true)(
								PSLog.Format("TaskRunner exceeded processing time limit: {0} > {1} ",
									time, TaskRunner.QUEUE_PROCESS_TIME));
							return;
						}
						
						var action = this._actions.Dequeue();
						action();
						time += Time.deltaTime;
					}
				}
				
				int tobecount = 0;
				lock (this._delayed) {
					for (int i = 0; i<this._delayed.Count; i++) {
						DelayedQueueItem item = this._delayed [i];
						
						if (item.time < Time.time) {	
							toBeDelayed[tobecount++] = item;
							
							// Stops collecting at 999 due items per frame; the rest stay in the
							// list for later frames.
							if (tobecount == (toBeDelayed.Length - 1)){
								break;
							}
						} 	
					}
				}
				
				for (int i = 0; i < tobecount; i++) {
					var item = toBeDelayed[i];
					lock (this._delayed) 
					{
						this._delayed.Remove (item);
					}
					
					try {
						item.action ();
					} catch (Exception e) {
						PSLog.E(CommonLogCategories.Core, true)(
							PSLog.Format("Delayed Exception:" + e));
					}
				}
			}
			catch(Exception e)
			{
				PSLog.E(CommonLogCategories.Core, true)(
					PSLog.Format("TaskRunner Error " + e));
			}
		}
	}
}
