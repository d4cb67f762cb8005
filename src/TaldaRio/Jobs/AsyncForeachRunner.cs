/*
 * Walks a collection one element at a time, waiting for each action to call its continuation: true
 * moves on to the next element, false stops early, and onFinished runs once when the walk ends
 * either way.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio.Jobs
{
	public static class AsyncForeachRunner<T>
	{
		public static void ForEach<T0>(IEnumerable<T0> collection, Action<T0, Action<bool>> action, Action onFinished)
		{
			IEnumerator<T0> iterator = collection.GetEnumerator();
			StartRecursiveAction(iterator, action, onFinished);
		}
		
		private static void StartRecursiveAction<T0>(IEnumerator<T0> iterator, Action<T0, Action<bool>> action, Action onFinished)
		{
			if (!iterator.MoveNext())
			{
				onFinished();
				return;
			}
			
			// A continuation called synchronously recurses, so the stack grows with each element.
			action(iterator.Current, processNext =>
				{
					if (processNext)
						StartRecursiveAction(iterator, action, onFinished);
					else
						onFinished();
				});
		}
	}
}
