/*
 * Counts knocks toward a required total and reports open once the count reaches it. It fires
 * onOpen on that transition and onClose whenever Close resets the count.
 */
using UnityEngine;
using System;

namespace TaldaRio.Jobs
{
	public class MultiGate
	{
		private Action onOpen;
		private Action onClose;
		
		public MultiGate (int requiresKnocks = 1, Action onOpen = null, Action onClose = null)
		{
			// Values below one become one, so a gate built with 0 opens on the first knock.
			this.RequiresKnocks = Math.Max(1, requiresKnocks);
			this.onOpen = onOpen;
			this.onClose = onClose;
			this.Knocks = 0;
		}
		
		public int RequiresKnocks { get; private set; }
		public int Knocks { get; private set; }
		
		public bool IsOpen
		{
			get
			{
				return Knocks == RequiresKnocks;
			}
		}

		public void CheckIfOpen(Action<bool> result, float waitTime)
		{
			if (waitTime > 0f && result != null)
			{
				TaskRunner.QueueOnMainThread(() => result(IsOpen), waitTime);	
			}
		}
		
		public bool Knock()
		{
			if(!this.IsOpen)
			{
				// The guard ignores knocks once the gate is open. With RequiresKnocks 3, three
				// Knock calls return false, false, true and fire onOpen once.
				this.Knocks = Mathf.Clamp(this.Knocks + 1, 0, this.RequiresKnocks);

				if(onOpen != null && this.IsOpen)
					onOpen();
			}
			
			return this.IsOpen;
		}
		
		public void Close()
		{
			this.Knocks = 0;
			
			if(onClose != null)
				onClose();
		}
		
		public void Open()
		{
			if(!this.IsOpen)
			{
				this.Knocks = this.RequiresKnocks;
				
				if(onOpen != null)
					onOpen();
			}
		}
	}
}
