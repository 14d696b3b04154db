/*
 * Handles a wind-load request from JObject parameters and replies through the callback.
 */
using Newtonsoft.Json.Linq;


namespace MelroBex.Handlers
{
    public interface IWindLoadHandler
    {
        void HandleWindLoad(JObject parameters, HTTPRequestCallback callback);
    }
}
