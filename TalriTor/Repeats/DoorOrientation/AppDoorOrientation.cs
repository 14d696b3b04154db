/*
 * Hooks a door updater into Revit and sets up its ribbon button. Registration subscribes to
 * document-opened and document-created events. For each project document, the handler registers
 * the updater with door addition and geometry triggers on first use, or sets it optional if it is
 * already registered. It then runs InfoGenerator.AddDoorInfo and binds a shared text instance
 * parameter to doors. Unregistration removes the updater, unsubscribes the events and disposes the
 * updater.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using MelroBex;
using TalriTor.Common;
using TalriTor.Common.Objects;
using TalriTor.Properties;
using Parameter = TalriTor.Common.Objects.Parameter;
using Settings = TalriTor.Common.Settings;

namespace TalriTor.DoorOrientation
{
	public class AppDoorOrientation : IApp, IDisposable
	{
		private PushButton mainButton;
		private readonly string btnName = "btnDoorTag";
		private readonly string btnHelpFile = "";
		private DoorUpdater doorUpdater;

		public void RegisterApp(UIControlledApplication a)
		{
			// The updater is created before the events are subscribed, because RegisterDoorUpdater
			// reads it.
			doorUpdater = new DoorUpdater(a.ActiveAddInId);
			a.ControlledApplication.DocumentOpened += RegisterDoorUpdater;
			a.ControlledApplication.DocumentCreated += RegisterDoorUpdater;
		}

		public void UnregisterApp(UIControlledApplication a)
		{
			// The updater is registered only after a project document opens, so this check covers
			// a session where none opened.
			if (UpdaterRegistry.IsUpdaterRegistered(doorUpdater.GetUpdaterId()))
				UpdaterRegistry.UnregisterUpdater(doorUpdater.GetUpdaterId());

			a.ControlledApplication.DocumentOpened -= RegisterDoorUpdater;
			a.ControlledApplication.DocumentCreated -= RegisterDoorUpdater;

			Dispose();
		}

		private void RegisterDoorUpdater(object sender, RevitAPIPostDocEventArgs e)
		{
			Document doc = e.Document;

			// Family documents get neither the updater nor the parameter.
			if (doc.IsFamilyDocument)
				return;

			// Updater registration is application-wide, so only the first project document adds
			// the triggers; later documents take the else branch.
			if (!UpdaterRegistry.IsUpdaterRegistered(doorUpdater.GetUpdaterId()))
			{
				UpdaterRegistry.RegisterUpdater(doorUpdater, true);

				var doorFilter =
					new ElementCategoryFilter(BuiltInCategory.OST_Doors);
				UpdaterRegistry.AddTrigger(doorUpdater.GetUpdaterId(), doorFilter, Element.GetChangeTypeElementAddition());
				UpdaterRegistry.AddTrigger(doorUpdater.GetUpdaterId(), doorFilter, Element.GetChangeTypeGeometry());
			}
			else
			{
				UpdaterRegistry.SetIsUpdaterOptional(doorUpdater.GetUpdaterId(), true);
			}

			var infoGenerator = new InfoGenerator();
			infoGenerator.AddDoorInfo(doc, null);
			AddInstanceParam(doc);
		}

		private void AddInstanceParam(Document doc)
		{
			// Binding the parameter changes the document, so it runs in its own transaction,
			// committed after the importer is disposed.
			using (var trans = new Transaction(doc))
			{
				trans.Start(@"SolveRia - Adding Parameters");

				using (var paramImporter = new ParameterImporter(new UIApplication(doc.Application), LocalizedStrings.ParamGroupTools))
				{
					var catDoor = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors);
					var param = new Parameter()
					{
						Name = LocalizedStrings.ParamDoorOrientation,
						IsShared = true,
						IsInstance = true,
						Guid = Settings.Instance.DoorParameterGuid.ToString(),
						ParameterType = (int)ParameterType.Text
					};
					// The shared parameter's guid comes from settings, and it is bound to the door
					// category as an instance parameter in the geometry group.
					paramImporter.AddDefinitionToProject(doc, catDoor, param.Name, param.Guid, string.Empty,
						param.ParameterType, param.IsInstance, BuiltInParameterGroup.PG_GEOMETRY, false);
				}

				trans.Commit();
			}
		}

		public void AddCmdButton(RibbonPanel panel)
		{
			mainButton = panel.AddItem(new PushButtonData(btnName, btnName, Settings.Instance.CurrentAssembly,
				typeof(CmdDoorOrientation).FullName)) as PushButton;
			mainButton.LargeImage = Utils.ConvertFromImage(Resources.doorTag);
			mainButton.AvailabilityClassName = typeof(CmdAvailableProject).FullName;
			if (File.Exists(btnHelpFile))
			{
				ContextualHelp help = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
				mainButton.SetContextualHelp(help);
			}
			// The button text is set here, once the button exists, because UpdateLocalization does
			// nothing while mainButton is null.
			UpdateLocalization();
		}

		public void Dispose()
		{
			if (doorUpdater != null)
				doorUpdater.Dispose();
		}

		public void UpdateLocalization()
		{
			if (mainButton != null)
			{
				mainButton.ItemText = LocalizedStrings.BtnDoor;
				mainButton.ToolTip = LocalizedStrings.BtnDoorTooltip;
			}
		}
	}
}
