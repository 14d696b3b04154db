/*
 * Connects the layer-tag feature to Revit: a ribbon button that runs CmdLayersTag, and a model
 * updater that keeps tags current on walls, floors, roofs and ceilings. RegisterApp only creates
 * the StructureUpdater and subscribes to the document events. The updater is registered with
 * UpdaterRegistry, and its triggers are added, only when the first project document is opened or
 * created. UnregisterApp undoes these steps in reverse order, and AddCmdButton must run before
 * UpdateLocalization can change anything.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using TalriTor.Common;
using TalriTor.Properties;
using System;
using System.IO;
using Settings = TalriTor.Common.Settings;

namespace TalriTor.LayersTag
{
    public class AppLayersTag : IApp, IDisposable
    {
        /// <summary>
        /// Serves as both the internal button name and its initial text; UpdateLocalization
        /// replaces the text right away.
        /// </summary>
        private readonly string btnName = "btnLayers";
        private readonly string btnHelpFile = "";

        /// <summary>
        /// Created in RegisterApp and then used by the event handler and by UnregisterApp.
        /// UnregisterApp calls it without a null check, so RegisterApp must have run first.
        /// </summary>
        private StructureUpdater structUpdater;
        private PushButton mainButton;

        public void RegisterApp(UIControlledApplication a)
        {
            // The updater builds its UpdaterId from this add-in id.
            structUpdater = new StructureUpdater(a.ActiveAddInId);

            // Both events share one handler, so projects that are opened and projects that are
            // newly created both get the registration check.
            a.ControlledApplication.DocumentOpened += RegisterStructureUpdater;
            a.ControlledApplication.DocumentCreated += RegisterStructureUpdater;
        }

        public void UnregisterApp(UIControlledApplication a)
        {
            // Registration happens only after a project document event, so if no project was
            // opened there is nothing to unregister.
            if (UpdaterRegistry.IsUpdaterRegistered(structUpdater.GetUpdaterId()))
            {
                UpdaterRegistry.UnregisterUpdater(structUpdater.GetUpdaterId());
            }

            a.ControlledApplication.DocumentOpened -= RegisterStructureUpdater;
            a.ControlledApplication.DocumentCreated -= RegisterStructureUpdater;

            this.Dispose();
        }

        /// <summary>
        /// Family documents are ignored. The first project document registers the updater as
        /// optional and adds two triggers for each of the four structure categories. Later
        /// documents find it already registered and only mark it optional again.
        /// </summary>
        private void RegisterStructureUpdater(object sender, RevitAPIPostDocEventArgs e)
        {
            var doc = e.Document;
            if (doc.IsFamilyDocument) return;

            if (!UpdaterRegistry.IsUpdaterRegistered(structUpdater.GetUpdaterId()))
            {
                UpdaterRegistry.RegisterUpdater(structUpdater, true);

                //wall tag triggers
                ElementCategoryFilter filterWall = new ElementCategoryFilter(BuiltInCategory.OST_Walls);
                // Each category gets an addition trigger and a geometry-change trigger, matching
                // the added and modified id lists that StructureUpdater.Execute walks through.
                UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), filterWall, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), filterWall, Element.GetChangeTypeGeometry());

                //floor tag triggers
                ElementCategoryFilter filterFloor = new ElementCategoryFilter(BuiltInCategory.OST_Floors);
                UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), filterFloor, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), filterFloor, Element.GetChangeTypeGeometry());

                //roof tag triggers
                ElementCategoryFilter filterRoof = new ElementCategoryFilter(BuiltInCategory.OST_Roofs);
                UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), filterRoof, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), filterRoof, Element.GetChangeTypeGeometry());

                //ceiling tag triggers
                ElementCategoryFilter filterCeiling = new ElementCategoryFilter(BuiltInCategory.OST_Ceilings);
                UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), filterCeiling, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), filterCeiling, Element.GetChangeTypeGeometry());
            }
            else
            {
                // The triggers added at first registration stay in place, so this path only resets
                // the optional flag.
                UpdaterRegistry.SetIsUpdaterOptional(structUpdater.GetUpdaterId(), true);
            }
        }

        public void AddCmdButton(RibbonPanel panel)
        {
            // The command and its availability check are named by full type name, so Revit loads
            // them from CurrentAssembly when needed.
            mainButton = panel.AddItem(new PushButtonData(
                btnName,
                btnName,
                Settings.Instance.CurrentAssembly,
                typeof(CmdLayersTag).FullName)) as PushButton;

            mainButton.LargeImage = Utils.ConvertFromImage(Resources.layersTag);
            mainButton.AvailabilityClassName = typeof(CmdAvailableProject).FullName;

            // Contextual help is attached only when btnHelpFile names a file that exists;
            // otherwise the button has no help.
            if (File.Exists(btnHelpFile))
            {
                var ch = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
                mainButton.SetContextualHelp(ch);
            }
            UpdateLocalization();
        }

        /// <summary>
        /// Releases the updater id held by StructureUpdater. UnregisterApp calls this as its last
        /// step.
        /// </summary>
        public void Dispose()
        {
            if (structUpdater != null)
                structUpdater.Dispose();
        }

        /// <summary>
        /// Does nothing until AddCmdButton has created the button.
        /// </summary>
        public void UpdateLocalization()
        {
            if (mainButton != null)
            {
                mainButton.ItemText = LocalizedStrings.BtnLayerTag;
                mainButton.ToolTip = LocalizedStrings.BtnLayerTagTooltip;
            }
        }
    }
}
