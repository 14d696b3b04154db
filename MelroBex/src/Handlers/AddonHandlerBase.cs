/*
 * Base class for add-on request handlers tied to one URL path. The constructor registers the
 * handler with the add-on and stores the path with a leading slash added if missing. HandleRequest
 * passes only an exact path match on to the subclass's Handle and answers anything else with 404.
 */
using System;
using System.Net;

namespace MelroBex.Handlers
{
    // For internal use only. May be removed in future release.
    public abstract class AddonHandlerBase : IHTTPRequestHandler
    {
        protected Addon iAddon;
        readonly string  iAddress;

        public abstract void Handle(HTTPRequest aRequest, HTTPRequestCallback callback);

        public AddonHandlerBase(Addon aServer, string address)
        {
            iAddon = aServer;
            // Make sure url starts with '/'
            iAddress = address.StartsWith("/") ? address : "/" + address;
            aServer.RegisterRequestHandler(this, address);
        }

        public void HandleRequest(HTTPRequest request, HTTPRequestCallback callback)
        {
            string uri = request.GetUri().LocalPath;

            // The comparison is exact string equality. With address "tools/wind-load" the stored
            // path is "/tools/wind-load", so a request for "/tools/wind-load/" gets 404.
            if (uri == iAddress)
            {
                Handle(request, callback);
            }
            else
            {
                callback.Completed(HttpStatusCode.NotFound);
            }
        }
    }
}
