/*
 * Routes HTTP requests to optional wind-load and element handlers supplied by subclass overrides.
 * Init registers a route only for each handler the overrides actually return. HandleRequest
 * matches on the local path: wind-load bodies are parsed as JSON, and element paths are matched
 * against the handler's supported types and split into single-element or list queries. Anything
 * unmatched gets 404 with a reason phrase.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace MelroBex.Handlers
{
    public class RequestsHandler : IHTTPRequestHandler
    {
        readonly HTTPServer iServer;

        IWindLoadHandler windLoadHandler;
        IElementHandler elementHandler;

        protected RequestsHandler(HTTPServer server)
        {
            iServer = server;
            // Init calls the virtual getters from this constructor. A subclass override therefore
            // runs before the subclass's own constructor body and cannot rely on fields set there.
            Init();
        }

        void Init()
        {
            windLoadHandler = GetWindLoadHandler();
            if (windLoadHandler != null) {
                iServer.RegisterRequestHandler(this, "tools/wind-load");
            }
            elementHandler = GetElementHandler();
            if (elementHandler != null)
            {
                foreach (var type in elementHandler.GetSupportedElements())
                {
                    iServer.RegisterRequestHandler(this, "element/" + type.ToString() + "/(id)");
                }
            }
        }

        public void HandleRequest(HTTPRequest request, HTTPRequestCallback callback)
        {
            string path = request.GetUri().LocalPath;
            if (path == "/tools/wind-load")
            {
                string str = request.GetBodyAsString();
                JObject json;
                try {
                    json = JObject.Parse(str);
                }
                catch {
                    // A body that is not valid JSON, including an empty one, is replaced by an
                    // empty object rather than rejected.
                    json = new JObject();
                }
                // If no wind-load handler exists, control falls through, and since the path does
                // not start with "/element/" the request ends in the 404 below.
                if (windLoadHandler != null)
                {
                    windLoadHandler.HandleWindLoad(json, callback);
                    return;
                }
            }
            if (elementHandler != null && path.StartsWith("/element/"))
            {
                var types = elementHandler.GetSupportedElements();
                // Skips the 9 characters of "/element/", so "/element/X" yields "X", which must
                // exactly equal a supported type's string form.
                string elementName = path.Substring(9);
                foreach (ElementType type in types)
                {
                    if (elementName == (string)type)
                    {
                        var queryParameters = Utils.ParseQueryString(request.GetUri().Query);
                        // An id query parameter selects a single element. It is removed first so
                        // the handler receives only the remaining filters.
                        if (queryParameters.ContainsKey("id")) {
                            var id = queryParameters["id"];
                            queryParameters.Remove("id");
                            elementHandler.HandleElement(type, id, queryParameters, new HTTPJsonRequestCallback(callback));
                        }
                        else {
                            elementHandler.HandleElements(type, queryParameters, new HTTPJsonRequestCallback(callback));
                        }
                        return;
                    }
                }
            }
            callback.Completed(System.Net.HttpStatusCode.NotFound, "", "Request is not supported.");
        }

        protected virtual IWindLoadHandler GetWindLoadHandler()
        {
            return null;
        }
        protected virtual IElementHandler GetElementHandler()
        {
            return null;
        }
    }
}
