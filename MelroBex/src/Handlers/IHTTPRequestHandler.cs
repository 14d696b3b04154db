/*
 * Handles one HTTPRequest and delivers its outcome through the given callback.
 */
using MelroBex;

namespace MelroBex.Handlers
{
    public interface IHTTPRequestHandler
    {
        void HandleRequest(HTTPRequest request, HTTPRequestCallback callback);
    }
}
