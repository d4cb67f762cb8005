/*
 * Tracks a nesting count of acquisitions. OnClose fires when the count goes from 0 to 1, and
 * OnOpen fires when Release or Reset brings it back to 0. Track logs each change.
 */
using UnityEngine;

namespace TaldaRio.Jobs
{
	public class SimpleMutex
	{
		public readonly string Name;
		private int mutex;

		public delegate void MutextDelegate();
		
		public SimpleMutex(string name)
		{
			mutex = 0;
			Name = name;
		}

		public bool IsOpen
		{
			get
			{
				return this.mutex == 0;
			}
		}
		
		public void Acquire()
		{
			this.Track("Acquire", this.mutex, ++this.mutex);
			
			if(this.mutex == 1 && OnClose != null)
			{
				OnClose();
			}
		}
		
		public void Release()
		{
			// An extra release at zero leaves the count at zero and fires nothing. Two Acquires
			// then two Releases go 0 to 1 (OnClose), 1 to 2, 2 to 1, and 1 to 0 (OnOpen).
			if(this.mutex > 0)
			{
				this.Track("Release", this.mutex, --this.mutex);
				
				if(this.mutex == 0 && OnOpen != null)
				{
					OnOpen();
				}
			}
			else
			{
				this.Track("Release", this.mutex, this.mutex);
			}
		}

		public void Reset()
		{
            this.Track("Reset", this.mutex, 0);

            // A Reset at zero is still logged but fires no event.
            if (this.mutex <= 0)
                return;

            this.mutex = 0;
            if (this.OnOpen != null)
            {
                this.OnOpen();
            }
		}
		
		private void Track(string Event, int oldMutex, int newMutex)
		{
			PSLog.L(CommonLogCategories.CoreTrackMutex, true)(
				PSLog.Format("[{0}] Mutex [{1}]: {2} -> {3} {4}", () => new object[]
				{
					Name,
					Event,
					oldMutex,
					newMutex,
					oldMutex == newMutex ? string.Empty : oldMutex <= newMutex ? "Close" : "Open"
				}));
		}
		
		public event MutextDelegate OnOpen;
		public event MutextDelegate OnClose;
	}
}
