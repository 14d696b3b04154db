/*
 * Hooks the layers-tag feature into Revit: a ribbon button that runs CmdLayersTag, and a dynamic
 * updater that keeps layer tags current as walls, floors, roofs and ceilings change. RegisterApp
 * must run first, because it creates the StructureUpdater that the other updater members use. The
 * updater is put into Revit's registry only when the first project document is opened or created.
 * UnregisterApp removes the registration and the event handlers, then disposes the updater.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using System.IO;
using System.Windows.Forms;
using TalriTor.Common;

namespace TalriTor.LayersTag
{
    public class AppLayersTag : IApp, IDisposable
    {
        private readonly string btnName = "btnLayers";
        private readonly string btnHelpFile = "";
        /// <summary>
        /// Created in RegisterApp and shared by the document event handler, UnregisterApp and
        /// Dispose; it stays null until RegisterApp runs.
        /// </summary>
        private StructureUpdater structUpdater = null;
        /// <summary>
        /// Stays null until AddCmdButton runs, which is why UpdateLocalization checks it.
        /// </summary>
        private PushButton mainButton = null;

        public void RegisterApp(UIControlledApplication app)
        {
            structUpdater = new StructureUpdater(app.ActiveAddInId);
            app.ControlledApplication.DocumentOpened += RegisterStructureUpdater;
            app.ControlledApplication.DocumentCreated += RegisterStructureUpdater;
        }

        public void UnregisterApp(UIControlledApplication app)
        {
            // The updater registry is application-wide, so the updater is unregistered only if a
            // document event actually registered it.
            if (UpdaterRegistry.IsUpdaterRegistered(structUpdater.GetUpdaterId()))
                UpdaterRegistry.UnregisterUpdater(structUpdater.GetUpdaterId());
            app.ControlledApplication.DocumentOpened -= RegisterStructureUpdater;
            app.ControlledApplication.DocumentCreated -= RegisterStructureUpdater;
            // Dispose releases the UpdaterId, so it has to come after the registry calls above
            // that use it.
            this.Dispose();
        }

        /// <summary>
        /// Handler for both DocumentOpened and DocumentCreated. The first project document
        /// registers the updater as optional and adds its triggers; later documents find it
        /// registered and only set it optional again. Family documents are ignored.
        /// </summary>
        private void RegisterStructureUpdater(object sender, RevitAPIPostDocEventArgs e)
        {
            Document doc = e.Document;
            if (doc.IsFamilyDocument == false)
            {
                if (UpdaterRegistry.IsUpdaterRegistered(structUpdater.GetUpdaterId()) == false)
                {
                    UpdaterRegistry.RegisterUpdater(structUpdater, true);
                    // Each of the four categories gets two triggers: one for newly added elements
                    // and one for geometry changes, so the updater sees both new and reshaped
                    // elements.
                    ElementCategoryFilter ecWallFilter = new ElementCategoryFilter(BuiltInCategory.OST_Walls);
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ecWallFilter, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ecWallFilter, Element.GetChangeTypeGeometry());

                    ElementCategoryFilter ecFloorFilter = new ElementCategoryFilter(BuiltInCategory.OST_Floors);
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ecFloorFilter, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ecFloorFilter, Element.GetChangeTypeGeometry());

                    ElementCategoryFilter ecRoofFilter = new ElementCategoryFilter(BuiltInCategory.OST_Roofs);
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ecRoofFilter, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ecRoofFilter, Element.GetChangeTypeGeometry());

                    ElementCategoryFilter ecCeilFilter = new ElementCategoryFilter(BuiltInCategory.OST_Ceilings);
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ecCeilFilter, Element.GetChangeTypeElementAddition());
                    UpdaterRegistry.AddTrigger(structUpdater.GetUpdaterId(), ecCeilFilter, Element.GetChangeTypeGeometry());
                }
                else
                {
                    UpdaterRegistry.SetIsUpdaterOptional(structUpdater.GetUpdaterId(), true);
                }
            }
        }



        public void AddCmdButton(RibbonPanel panel)
        {
            // The button runs CmdLayersTag from the current assembly, and CmdAvailableProject
            // decides when Revit enables it.
            mainButton = panel.AddItem(new PushButtonData(btnName, btnName, TalriTor.Common.Settings.Instance.CurrentAssembly, typeof(CmdLayersTag).FullName)) as PushButton;
            mainButton.LargeImage = Utils.ConvertFromImage(Properties.Resources.layersTag);
            mainButton.AvailabilityClassName = typeof(CmdAvailableProject).FullName;
            //Contextual help
            if (System.IO.File.Exists(btnHelpFile))
            {
                ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
                mainButton.SetContextualHelp(contextHelp);
            }
            // Applies the localized text and tooltip now that mainButton exists.
            UpdateLocalization();
        }

        public void Dispose()
        {
            if (structUpdater != null)
                structUpdater.Dispose();
        }

        /// <summary>
        /// Can run at any time; before AddCmdButton there is no button yet, so it does nothing.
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
