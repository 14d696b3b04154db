/*
 * Answers the add-on framework's status queries: a localization reload is passed on to the running
 * App, and add-on information is filled from the static values App sets while starting up.
 */
using MelroBex.Handlers;
using Newtonsoft.Json.Linq;
using System;

namespace TalriTor.Addon
{
    class AddonStatusHandler : StatusHandler
    {
        public override void ReloadLocalizations()
        {
            App.mainApp.ReloadLocalization();
        }

        /// <summary>
        /// Always returns true; the fields it reads are set in App.OnStartup, so they are only
        /// filled once startup has run.
        /// </summary>
        public override bool GetAddonInfo(ref JObject json)
        {
            json["BUILD"] = "6.8.2019";
            json["NAME"] = App.currentPlugin.Name;
            json["SERVER"] = App.currentPlugin.AutodeskProduct;
            json["SERVER_BUILD"] = App.revitBuild;
            json["SERVER_LANGUAGE"] = App.lang.ToUpper();
            json["SERVER_RELEASE"] = App.revitRelease;
            json["SERVER_VERSION"] = App.revitVersion;
            json["VERSION"] = App.currentPlugin.AppVersion;

            return true;
        }
    }
}
