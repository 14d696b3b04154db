/*
 * Funnels work from any thread into Revit's API context. Callers enqueue tasks under a lock and
 * raise one shared ExternalEvent; Revit later calls Execute, which drains the queue. Initialize
 * must run once before any Raise call, since Self throws until then. Shutdown aborts waiting tasks
 * and refuses new ones.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Collections.Generic;

namespace TalriTor.Common
{
    class RevitEvent : IExternalEventHandler
    {
        readonly ExternalEvent ExternalEvent;

        // Static members
        static RevitEvent self;

        public static RevitEvent Self
        {
            get
            {
                if (self == null)
                    throw new Exception("Revit event not initialized");
                return self;
            }
        }

        bool isShutdown;
        public bool IsShutdown {
            get { return isShutdown; }
            private set { isShutdown = value; }
        }

        readonly Queue<RevitTask> revitTasks = new Queue<RevitTask>();

        private RevitEvent()
        {
            this.ExternalEvent = ExternalEvent.Create(this);
        }

        public static void Initialize()
        {
            if (RevitEvent.self != null)
            {
                throw new Exception("RevitEvent already initialized");
            }
            RevitEvent.self = new RevitEvent();
        }

        /// <summary>
        /// Returns true whenever a SynchronizationContext is installed on the calling thread.
        /// </summary>
        public static bool IsMainThread() {
            // null if we're not inside a SynchronizationContext 
            return SynchronizationContext.Current != null;
        }

        public static void PerformRevitTask(RevitTask t) {
            Self.DoPerformTask(t);
        }

        /// <summary>
        /// Enqueueing is locked against Execute and Shutdown. Raising happens outside the lock, and
        /// any exception from Raise is ignored, which leaves the task queued for a later Execute.
        /// </summary>
        private void DoPerformTask(RevitTask t) {
            lock (this) {
                if (IsShutdown) {
                    // Who's trying to enqueue something if the app is shutting down?
                    throw new ThreadStateException("Revit event queue is already shutdowned");
                }
                revitTasks.Enqueue(t);
            }
            try {
                ExternalEvent.Raise();
            }
            catch {
            }
        }

        public static void Raise(Action<UIApplication> handler)
        {
            PerformRevitTask(new VoidTask(handler));
        }

        /// <summary>
        /// Blocks the caller until the queued task reports completion.
        /// </summary>
        public static void RaiseSync(Action<UIApplication> handler)
        {
            RevitTask t = new VoidTask(handler);
            PerformRevitTask(t);
            t.WaitCompleted();
        }

        /// <summary>
        /// Same as RaiseSync, but returns the handler's JObject through result once the task
        /// completes.
        /// </summary>
        public static void Raise(Func<UIApplication, JObject> handler, out JObject result)
        {
            var t = new JsonTask(handler);
            PerformRevitTask(t);
            t.WaitCompleted();
            result = t.result;
        }

        /// <summary>
        /// After this, DoPerformTask throws ThreadStateException for any new task.
        /// </summary>
        public void Shutdown() {
            lock (this) {
                foreach (var t in revitTasks) {
                    t.Abort();
                }
                revitTasks.Clear();
                IsShutdown = true;
            }
        }

        public void Execute(UIApplication app)
        {
            // Dequeues under the lock but performs each task outside it, so other threads can
            // enqueue while a task runs; tasks added meanwhile are handled in the same call.
            while (true) {
                RevitTask t;
                lock (this) {
                    if (revitTasks.Count == 0)
                        return;
                    t = revitTasks.Dequeue();
                }
                t.Perform(app);
            }
        }

        public string GetName()
        {
            return "BT Revit event";
        }
    }
}
