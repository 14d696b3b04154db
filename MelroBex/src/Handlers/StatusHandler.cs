using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers
{
    // For internal use only. May be removed in future release.
    public class StatusHandler
    {
        /// <summary>
        /// The defaults report nothing as supported, and each getter returns true without touching
        /// json.
        /// </summary>
        public virtual bool IsSelectionSupported()
        {
            return false;
        }
        public virtual bool IsPensSupported()
        {
            return false;
        }
        public virtual bool GetSelection(ref JObject json)
        {
            return true;
        }
        public virtual bool GetPens(ref JObject json)
        {
            return true;
        }
        public virtual bool GetAddonInfo(ref JObject json)
        {
            return true;
        }

        public virtual bool GetLocalizationInfo(ref JObject json)
        {
            return true;
        }

        public virtual void ReloadLocalizations()
        {
            // Inherit this class and override this method to reload localization.
        }
    }
}
