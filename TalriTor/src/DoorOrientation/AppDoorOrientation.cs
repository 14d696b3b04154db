/*
 * Keeps door orientation parameters up to date in Revit. RegisterApp creates one DoorUpdater and
 * attaches the same handler to document opened and created events. For each non-family document,
 * that handler registers the updater the first time, with triggers on door additions and geometry
 * changes. It then seeds empty door settings when none are stored and binds a shared text instance
 * parameter to doors. AddCmdButton adds the ribbon button for CmdDoorOrientation, and
 * UnregisterApp undoes the registration and subscriptions and disposes the updater. RegisterApp
 * must run first, since UnregisterApp uses doorUpdater.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using TalriTor.Common;
using System;
using System.IO;

namespace TalriTor.DoorOrientation
{
    public class AppDoorOrientation : IApp, IDisposable
    {
        private DoorUpdater doorUpdater;
        private PushButton mainButton;
        private readonly string btnName = "btnDoorTag";
        private readonly string btnHelpFile = "";

        public void RegisterApp(UIControlledApplication a)
        {
            // Created before the events are subscribed, so the handler always finds an updater to
            // register.
            doorUpdater = new DoorUpdater(a.ActiveAddInId);
            a.ControlledApplication.DocumentOpened += RegisterDoorUpdater;
            a.ControlledApplication.DocumentCreated += RegisterDoorUpdater;
        }

        public void UnregisterApp(UIControlledApplication a)
        {
            // No non-family document may have been opened in the session, in which case the
            // updater was never registered.
            if (UpdaterRegistry.IsUpdaterRegistered(doorUpdater.GetUpdaterId()))
            {
                UpdaterRegistry.UnregisterUpdater(doorUpdater.GetUpdaterId());
            }

            a.ControlledApplication.DocumentOpened -= RegisterDoorUpdater;
            a.ControlledApplication.DocumentCreated -= RegisterDoorUpdater;
            Dispose();
        }

        private void RegisterDoorUpdater(object sender, RevitAPIPostDocEventArgs e)
        {
            Document doc = e.Document;

            // Family documents get neither the updater nor the parameter.
            if (!doc.IsFamilyDocument)
            {
                // The registry is shared by all documents, so only the first non-family document
                // registers the updater; the true argument makes it optional.
                if (!UpdaterRegistry.IsUpdaterRegistered(doorUpdater.GetUpdaterId()))
                {
                    UpdaterRegistry.RegisterUpdater(doorUpdater, true);

                    var doorFilter = new ElementCategoryFilter(BuiltInCategory.OST_Doors);

                    // Additions cover newly placed doors; the geometry trigger covers later
                    // changes to existing doors, which DoorUpdater.Execute receives as modified
                    // ids.
                    UpdaterRegistry.AddTrigger(
                        doorUpdater.GetUpdaterId(), doorFilter, Element.GetChangeTypeElementAddition());

                    UpdaterRegistry.AddTrigger(
                        doorUpdater.GetUpdaterId(), doorFilter, Element.GetChangeTypeGeometry());
                }
                else
                {
                    // Later documents only set the optional flag again on the already registered
                    // updater.
                    UpdaterRegistry.SetIsUpdaterOptional(doorUpdater.GetUpdaterId(), true);
                }

                var generator = new InfoGenerator();
                // Only a document without stored door settings gets the empty ones.
                if (generator.GetDoorReversedData(doc) == null) generator.AddDoorInfo(doc, null);

                // Runs for every opened or created non-family document, not only the first.
                AddInstanceParam(doc);
            }
        }

        private void AddInstanceParam(Document doc)
        {
            // Binding a project parameter changes the document, so it needs its own transaction
            // here inside the event handler.
            using (Transaction t = new Transaction(doc))
            {
                t.Start("SolveRia - Adding Parameters");

                using (ParameterImporter parameterImporter = new ParameterImporter(new UIApplication(doc.Application), LocalizedStrings.ParamGroupTools))
                {
                    Category category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors);
                    var orientationParam = new Common.Objects.Parameter()
                    {
                        Name = LocalizedStrings.ParamDoorOrientation,
                        IsShared = true,
                        IsInstance = true,
                        Guid = Settings.Instance.DoorParameterGuid.ToString(),
                        ParameterType = (int)ParameterType.Text
                    };

                    // Binds the parameter by the GUID from Settings, the same GUID DoorHandler
                    // uses to find it on each door, as an instance parameter in the Green Building
                    // group.
                    parameterImporter.AddDefinitionToProject(
                        doc,
                        category,
                        orientationParam.Name,
                        orientationParam.Guid,
                        string.Empty,
                        orientationParam.ParameterType,
                        orientationParam.IsInstance,
                        BuiltInParameterGroup.PG_GREEN_BUILDING,
                        false);
                }
                t.Commit();
            }
        }

        public void AddCmdButton(RibbonPanel panel)
        {
            // btnName is used for both the internal name and the text; UpdateLocalization replaces
            // the text straight after.
            mainButton = panel.AddItem(
                new PushButtonData(btnName, btnName, Settings.Instance.CurrentAssembly, typeof(CmdDoorOrientation).FullName))
                as PushButton;
            mainButton.LargeImage = Utils.ConvertFromImage(Properties.Resources.doorTag);
            mainButton.AvailabilityClassName = typeof(CmdAvailableProject).FullName;

            if (File.Exists(btnHelpFile))
            {
                ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
                mainButton.SetContextualHelp(contextHelp);
            }

            UpdateLocalization();
        }

        public void UpdateLocalization()
        {
            // The null check covers calls made before AddCmdButton has created the button.
            if (mainButton != null)
            {
                mainButton.ItemText = LocalizedStrings.BtnDoor;
                mainButton.ToolTip = LocalizedStrings.BtnDoorTooltip;
            }
        }

        public void Dispose()
        {
            // Guards against Dispose being called when RegisterApp never ran.
            if (doorUpdater != null)
            {
                doorUpdater.Dispose();
            }
        }
    }
}
