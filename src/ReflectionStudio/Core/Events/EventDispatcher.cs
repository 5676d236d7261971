using System;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;

namespace ReflectionStudio.Core.Events
{
    /// <summary>
    /// Carries status messages to the window and runs the background jobs that a query hands out.
    /// </summary>
    public class EventDispatcher
    {
        public static readonly EventDispatcher Instance = new EventDispatcher();

        /// <summary>
        /// A status message and its type, for the window to show. Raised on the job's thread.
        /// </summary>
        public event Action<string, StatusEventType> OnStatusChange;

        private readonly object sync = new object();
        private Task jobs = Task.FromResult(0);
        private int totalJobs = 0;
        private int finishedJobs = 0;

        /// <summary>
        /// A message holding &lt;-FinishedJobs-&gt; counts one more finished job; the placeholders
        /// get the counts of the batch, which start again once every job is finished.
        /// </summary>
        public void RaiseStatus(string message, StatusEventType type = default(StatusEventType))
        {
            lock (sync)
            {
                if (message.Contains("<-FinishedJobs->"))
                {
                    finishedJobs = finishedJobs + 1;
                    message = message.Replace("<-FinishedJobs->", finishedJobs.ToString())
                        .Replace("<-TotalJobs->", totalJobs.ToString());
                    if (finishedJobs >= totalJobs)
                    {
                        finishedJobs = 0;
                        totalJobs = 0;
                    }
                }
            }
            Action<string, StatusEventType> handler = OnStatusChange;
            if (handler != null)
            {
                handler(message, type);
            }
        }

        /// <summary>
        /// Creates the class &lt;assembly name&gt;.job with args, numbers it in the batch and runs its
        /// BuildABPOS(row) off the caller's thread, after the jobs handed out before it.
        /// </summary>
        public void RaiseUIMessage(string job, DataRow row, params object[] args)
        {
            Type type = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(assembly.GetName().Name + "." + job);
                if (type != null)
                {
                    break;
                }
            }
            object worker = Activator.CreateInstance(type, args);
            MethodInfo build = type.GetMethod("BuildABPOS");
            lock (sync)
            {
                totalJobs = totalJobs + 1;
                type.GetField("ThreadID").SetValue(worker, totalJobs);
                type.GetField("ThreadCount").SetValue(worker, totalJobs);
                jobs = jobs.ContinueWith(done => build.Invoke(worker, new object[] { row }));
            }
        }
    }
}
