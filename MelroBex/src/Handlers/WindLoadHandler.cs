/*
 * Binds "/tools/wind-load" through AddonHandlerBase and answers every matching request with 400
 * Bad Request, doing no wind-load work itself.
 */
using System.Net;

namespace MelroBex.Handlers
{
    public class WindLoadHandler : AddonHandlerBase
    {
        public WindLoadHandler(Addon aServer) : base(aServer, "tools/wind-load")
        {
        }

        public override void Handle(HTTPRequest request, HTTPRequestCallback callback)
        {
            callback.Completed(HttpStatusCode.BadRequest);
        }
    }
}
