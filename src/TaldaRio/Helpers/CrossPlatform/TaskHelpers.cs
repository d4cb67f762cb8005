/*
 * Queues an action on the thread pool and catches any exception it throws, logging it under the
 * Core category, since an exception left unhandled on a pool thread would end the process.
 */
using System;
using System.Threading;

namespace TaldaRio.Helpers.CrossPlatform
{
    public static class TaskHelpers
    {
        /// <summary>
        /// Runs the action on a pool thread.
        /// </summary>
        public static void RunAsync(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    PSLog.E(CommonLogCategories.Core)(PSLog.Format("Async task failed: {0}", e));
                }
            });
        }
    }
}
