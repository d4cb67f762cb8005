using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// The in-game reporter: keeps the last log lines of the application for bug reports.
    /// </summary>
    public class Logger : PersistentSingleton<Logger, ReuseGameObject>
    {
        public static bool IsEnabled { get; set; }

        private static int logLines = 100;
        private readonly Queue<string> lines = new Queue<string>();

        protected override void OnAwake()
        {
            base.OnAwake();
            PSLog.InitCategories();
        }

        public static void SetLogLines(int count)
        {
            logLines = count;
        }

        /// <summary>
        /// (Re)attaches the reporter to the Unity log; plugins that take over the log handler need it again.
        /// </summary>
        public void RegisterCallback()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
            Application.logMessageReceived += OnLogMessageReceived;
        }

        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            if (!IsEnabled)
                return;

            lines.Enqueue(string.Format("[{0}] {1}", type, condition));
            while (lines.Count > logLines)
                lines.Dequeue();
        }

        protected override void OnShutdown()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
            base.OnShutdown();
        }
    }
}
