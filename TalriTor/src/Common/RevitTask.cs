using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace TalriTor.Common
{
    /// <summary>
    /// One piece of work queued on RevitEvent. Perform runs on Revit's thread; WaitCompleted
    /// blocks another thread until Perform or Abort has run and passes the task's exception on.
    /// </summary>
    abstract class RevitTask
    {
        /// <summary>
        /// A manual reset event stays set, so a later WaitCompleted returns at once and throws the
        /// same exception again.
        /// </summary>
        readonly ManualResetEvent completed = new ManualResetEvent(false);
        Exception exception;

        protected abstract void DoPerform(UIApplication app);

        public void Perform(UIApplication app)
        {
            try
            {
                DoPerform(app);
            }
            catch (Exception e)
            {
                // Kept for the waiting thread rather than thrown on Revit's thread.
                exception = e;
            }
            finally
            {
                // In finally so a waiter is released even when DoPerform throws.
                completed.Set();
            }
        }

        public void Abort()
        {
            // For a task that will never run: its waiter is released with this exception.
            exception = new ThreadStateException("Revit task aborted");
            completed.Set();
        }

        public void WaitCompleted()
        {
            completed.WaitOne();
            if (exception != null)
            {
                throw exception;
            }
        }
    }

    class VoidTask : RevitTask
    {
        readonly Action<UIApplication> handler;

        public VoidTask(Action<UIApplication> handler)
        {
            this.handler = handler;
        }

        protected override void DoPerform(UIApplication app)
        {
            handler(app);
        }
    }

    class JsonTask : RevitTask
    {
        readonly Func<UIApplication, JObject> handler;
        /// <summary>
        /// Set only when Perform succeeds; stays null after Abort or a failed handler.
        /// </summary>
        public JObject result;

        public JsonTask(Func<UIApplication, JObject> handler)
        {
            this.handler = handler;
        }

        protected override void DoPerform(UIApplication app)
        {
            result = handler(app);
        }
    }
}
