using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TalriTor.Common;
using Xunit;

namespace Tests.TalriTor
{
    /// <summary>
    /// Web requests reach the model through RevitEvent: the caller's thread blocks until Revit's
    /// thread has run the queued task.
    /// </summary>
    public class RevitEventTests
    {
        internal static void EnsureInitialized()
        {
            lock (typeof(RevitEventTests))
            {
                try { var self = RevitEvent.Self; }
                catch { RevitEvent.Initialize(); }
            }
        }

        [Fact]
        public void Blocking_raises_return_the_result_or_the_exception_of_the_task()
        {
            EnsureInitialized();
            JObject result = null;
            Task request = Task.Run(() => RevitEvent.Raise(app => new JObject { ["id"] = 7 }, out result));
            Task failing = Task.Run(() => RevitEvent.RaiseSync(app => throw new InvalidOperationException("no document")));

            // Revit (the stand-in's external event) runs the queued tasks on its own thread.
            Assert.True(Task.WaitAll(new[] { request, failing }.Select(t => t.ContinueWith(_ => { })).ToArray(), 20000));

            request.Wait();
            Assert.Equal(7, (int)result["id"]);
            var e = Assert.Throws<AggregateException>(() => failing.Wait());
            Assert.Equal("no document", e.InnerException.Message);
        }
    }
}
