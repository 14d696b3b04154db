/*
 * Wraps one pending HTTP request, identified by an integer id, and finishes it through
 * SolveriaCommon.CompleteHTTPRequest. Every Completed overload funnels into the byte-array
 * overload, which sets IsCompleted. Disposing or finalizing a callback that was never completed
 * sends 500 instead, so a request a handler left unanswered still gets a response.
 * HTTPJsonRequestCallback narrows this to JSON-only responses and reads IsCompleted through to the
 * wrapped callback.
 */
using System;
using System.Text;
using System.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MelroBex;

namespace MelroBex.Handlers
{
    public class HTTPRequestCallback : IDisposable
    {
        private readonly int iCompletableId;
        public bool         IsCompleted { get; private set; } = false;

        #region IDisposable Support
        private bool        disposedValue = false;

        public HTTPRequestCallback(int aCompletableId)
        {
            this.iCompletableId = aCompletableId;
        }        

        ~HTTPRequestCallback()
        {
            Dispose(false);
        }
        
        public virtual void Completed(HttpStatusCode aHTTPCode, string aPlaintextBody = "", string aResponseReason = "")
        {
            // Plain text is sent UTF-8 encoded with an empty content type.
            Completed(aHTTPCode, Encoding.UTF8.GetBytes(aPlaintextBody), "", aResponseReason);
        }

        public virtual void Completed(HttpStatusCode aHTTPCode, JObject aJsonResponse)
        {
            // Serialized without indentation and labelled application/json, with no reason phrase.
            Completed(aHTTPCode, Encoding.UTF8.GetBytes(aJsonResponse.ToString(Formatting.None)), "application/json", "");
        }

        public virtual void Completed(HttpStatusCode aHTTPCode, byte[] aResponseBody, string aContentType = "", string aResponseReason = "")
        {
            // The flag is set before the native call, so if that call throws, Dispose will not try
            // to send a 500 afterwards. aResponseBody must be non-null because its Length is read.
            IsCompleted = true;
            SolveriaCommon.CompleteHTTPRequest(this.iCompletableId, (int)aHTTPCode, aResponseBody, aResponseBody.Length, aContentType, aResponseReason);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (!IsCompleted)
                {
                    // A BTException raised while sending the fallback 500 is swallowed, so
                    // disposal and finalization do not throw from it.
                    try
                    {
                        Completed(HttpStatusCode.InternalServerError);
                    }
                    catch (BTException)
                    {
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    public class HTTPJsonRequestCallback
    {
        private readonly HTTPRequestCallback iCallback;

        public HTTPJsonRequestCallback(HTTPRequestCallback aCallback)
        {
            this.iCallback = aCallback;
        }

        public virtual void Completed(HttpStatusCode aHTTPCode, JObject aJsonResponse)
        {
            iCallback.Completed(aHTTPCode, aJsonResponse);
        }

        public bool IsCompleted
        {
            get => iCallback.IsCompleted;
        }
    }
}
