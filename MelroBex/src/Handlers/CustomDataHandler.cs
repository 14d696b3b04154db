/*
 * Routes reads and writes of add-on and project custom data. Each internal Handle method treats a
 * null data buffer as a read and calls the matching Get override, and any non-null buffer as a
 * write and calls the matching Set override. The base overrides all return false and leave the
 * callback untouched, so a subclass overrides only the pairs it supports.
 */
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers
{
    public class CustomDataHandler
    {
        internal bool HandleAddonData(HTTPRequestCallback r, string aType, string aModule, byte[] aDataToSet, int aDataLength)
        {
            // An empty but non-null array still counts as a write.
            if (aDataToSet == null)
            {
                return GetAddonData(r, aType, aModule);
            }
            else
            {
                return SetAddonData(r, aType, aModule, aDataToSet);
            }
        }

        public virtual bool GetAddonData(HTTPRequestCallback r, string aType, string aModule)
        {
            // Redirect to addon's original function
            return false;
        }

        public virtual bool SetAddonData(HTTPRequestCallback r, string aType, string aModule, byte[] aDataToSet)
        {
            // Redirect to addon's original function
            return false;
        }

        internal bool HandleProjectData(HTTPRequestCallback r, string aType, string aModule, byte[] aDataToSet, int aDataLength)
        {
            // Uses the same null-means-read rule as HandleAddonData, but routes to the project
            // overrides.
            if (aDataToSet == null)
            {
                return GetProjectData(r, aType, aModule);
            }
            else
            {
                return SetProjectData(r, aType, aModule, aDataToSet);
            }
        }

        public virtual bool SetProjectData(HTTPRequestCallback r, string aType, string aModule, byte[] aDataToSet)
        {
            // Redirect to addon original function
            return false;
        }

        public virtual bool GetProjectData(HTTPRequestCallback r, string aType, string aModule)
        {
            // Redirect to addon's original function
            return false;
        }
    }
}
