// Stand-in for Revit's ExternalEvent: Raise queues the handler to the host's dispatcher (a hook the
// host sets to run it on its UI thread); with no host it runs on a dedicated thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Autodesk.Revit.UI
{
    public enum ExternalEventRequest
    {
        Accepted = 0,
        Pending = 1,
    }

    public partial interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public partial class ExternalEvent : IDisposable
    {
        /// <summary>Host hook: queues an action to run on the host's UI thread.</summary>
        public static Action<Action> Dispatcher;

        /// <summary>The UIApplication handlers receive (the host's; else the first one made).</summary>
        public static UIApplication Application;

        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static Thread worker;
        private readonly IExternalEventHandler handler;
        private int pending;

        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            if (Interlocked.Exchange(ref pending, 1) == 1)
            {
                return ExternalEventRequest.Pending;
            }
            Action run = () =>
            {
                Interlocked.Exchange(ref pending, 0);
                handler.Execute(Application);
            };
            if (Dispatcher != null)
            {
                Dispatcher(run);
            }
            else
            {
                lock (queue)
                {
                    if (worker == null)
                    {
                        worker = new Thread(() => { foreach (Action a in queue.GetConsumingEnumerable()) { try { a(); } catch (Exception e) { Console.Error.WriteLine(e); } } }) { IsBackground = true, Name = "ExternalEvent" };
                        worker.Start();
                    }
                }
                queue.Add(run);
            }
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() { }
    }
}
