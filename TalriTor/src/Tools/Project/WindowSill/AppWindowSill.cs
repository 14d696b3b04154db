/*
 * A ribbon toggle that, while on, fills the "Below" text of plan dimensions with heights of the
 * doors and windows they measure. AppWindowSill creates one shared DimUpdater in RegisterApp. It
 * registers that updater with Revit when the first non-family document is opened or created,
 * triggered by any dimension change or addition. CmdWindowSill calls the static Toggle, which
 * flips the saved setting, swaps the button icon and can rewrite every dimension in the active
 * plan inside its own transaction. Toggle relies on both static fields, so RegisterApp and
 * AddCmdButton must have run before the button is pressed.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using TalriTor.Common;
using TalriTor.Properties;
using Autodesk.Revit.DB.Architecture;

namespace TalriTor.Tools.Project.WindowSill
{
  public class AppWindowSill : IApp, IDisposable
  {
    /// <summary>
    /// Static so the command's static Toggle can reach the same handler that the updater uses.
    /// </summary>
    protected static DimUpdater dimUpdater;
    /// <summary>
    /// Serves as both the internal button name and its first caption, until UpdateLocalization
    /// replaces the caption.
    /// </summary>
    private readonly string btnName = "btnWindowSill";
    private readonly string btnTitle = "Kóta\rotvorů";
    private readonly string btnTooltip = "Vypnout/zapnout kótování výšky otvorů a výšky parapetů oken";
    private readonly string btnHelpFile = "";

    /// <summary>
    /// The null check lets Dispose run even if RegisterApp never created the updater.
    /// </summary>
    public void Dispose()
    {
      if (dimUpdater != null) dimUpdater.Dispose();
    }

    /// <summary>
    /// Only the updater object is built here; registration with UpdaterRegistry waits for a project
    /// document, in RegisterDimUpdater.
    /// </summary>
    public void RegisterApp(UIControlledApplication a)
    {
      dimUpdater = new DimUpdater(a.ActiveAddInId);
      a.ControlledApplication.DocumentOpened += RegisterDimUpdater;
      a.ControlledApplication.DocumentCreated += RegisterDimUpdater;
    }

    /// <summary>
    /// Static so Toggle can reach it; set in AddCmdButton, which must run before Toggle.
    /// </summary>
    private static PushButton toggleBtn;
    /// <summary>
    /// Flips and saves the persisted flag. For example, false becomes true, the "on" icon is shown,
    /// and in a plan the user may refresh all dimensions. Turning it off only swaps the icon and
    /// leaves existing Below texts as they are.
    /// </summary>
    public static void Toggle(Document doc)
    {
      var turnedOn = !Properties.Settings.Default.WindowSill;
      Properties.Settings.Default.WindowSill = turnedOn;
      Properties.Settings.Default.Save();

      if (turnedOn)
      {
        toggleBtn.LargeImage = Common.Utils.ConvertFromImage(Resources.win_sill_on);

        // Same conditions the updater checks: project document with a floor plan active.
        if (!doc.IsFamilyDocument && doc.ActiveView.ViewType == ViewType.FloorPlan)
        {
          var result = MessageBox.Show("Přejete si aktualizovat všechny kóty v aktuálním pohledu?", LocalizedStrings.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
          if (result == DialogResult.Yes)
          {
            // Only dimensions owned by or visible in the active view are collected.
            var dims =
              new FilteredElementCollector(doc, doc.ActiveView.Id).OfCategory(BuiltInCategory.OST_Dimensions).
                ToElementIds();
            // The command runs in Manual transaction mode, so changing dimensions here needs its
            // own transaction.
            using (var transaction = new Transaction(doc))
            {
              transaction.Start("SolveRia - Update plan dimensions");
              dimUpdater.WindowSillHandler.HandleDimension(dims, doc);
              transaction.Commit();
            }
          }
        }
      }
      else
        toggleBtn.LargeImage = Common.Utils.ConvertFromImage(Resources.win_sill_off);

    }

    /// <summary>
    /// The updater is unregistered first because that needs its id, which Dispose then releases.
    /// </summary>
    public void UnregisterApp(Autodesk.Revit.UI.UIControlledApplication a)
    {
      if (UpdaterRegistry.IsUpdaterRegistered(dimUpdater.GetUpdaterId()))
        UpdaterRegistry.UnregisterUpdater(dimUpdater.GetUpdaterId());
      a.ControlledApplication.DocumentOpened -= RegisterDimUpdater;
      a.ControlledApplication.DocumentCreated -= RegisterDimUpdater;
      Dispose();
    }

    /// <summary>
    /// The icon follows the saved flag, so the on/off state shown survives restarts.
    /// </summary>
    public void AddCmdButton(RibbonPanel panel)
    {
      toggleBtn =
        panel.AddItem(new PushButtonData(btnName, btnName,
          Common.Settings.Instance.CurrentAssembly, typeof(CmdWindowSill).FullName)) as PushButton;

      if (Properties.Settings.Default.WindowSill)
        toggleBtn.LargeImage = Common.Utils.ConvertFromImage(Resources.win_sill_on);
      else
        toggleBtn.LargeImage = Common.Utils.ConvertFromImage(Resources.win_sill_off);
      toggleBtn.AvailabilityClassName = typeof(CmdAvailableProject).FullName;

      if (System.IO.File.Exists(btnHelpFile))
      {
        ContextualHelp ctxHelp = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
        toggleBtn.SetContextualHelp(ctxHelp);
      }

      // Sets the Czech caption, tooltip and language-based visibility.
      UpdateLocalization();
    }

    /// <summary>
    /// The updater registry is application-wide, so only the first project document registers the
    /// updater and adds the two dimension triggers. RegisterUpdater's second argument marks it
    /// optional. Later documents just mark it optional again. Family documents are ignored.
    /// </summary>
    private void RegisterDimUpdater(object sender, RevitAPIPostDocEventArgs e)
    {
      Document doc = e.Document;
      if (!doc.IsFamilyDocument)
      {
        if (!UpdaterRegistry.IsUpdaterRegistered(dimUpdater.GetUpdaterId()))
        {
          UpdaterRegistry.RegisterUpdater(dimUpdater, true);
          var dimFilter = new ElementCategoryFilter(BuiltInCategory.OST_Dimensions);
          UpdaterRegistry.AddTrigger(dimUpdater.GetUpdaterId(), dimFilter, Element.GetChangeTypeAny());
          UpdaterRegistry.AddTrigger(dimUpdater.GetUpdaterId(), dimFilter, Element.GetChangeTypeElementAddition());
        }
        else
        {
          UpdaterRegistry.SetIsUpdaterOptional(dimUpdater.GetUpdaterId(), true);
        }
      }
    }

    /// <summary>
    /// The button stays visible only when App.lang is "cs"; its texts are fixed Czech strings
    /// whatever the language.
    /// </summary>
    public void UpdateLocalization()
    {
      if (toggleBtn != null)
      {
        toggleBtn.Visible = App.lang == "cs";
        toggleBtn.ItemText = btnTitle;
        toggleBtn.ToolTip = btnTooltip;
      }
    }
  }

  /// <summary>
  /// Manual mode lets Toggle open and commit its own transaction.
  /// </summary>
  [Transaction(TransactionMode.Manual)]
  public class CmdWindowSill : IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      UIApplication uiApp = commandData.Application;
      UIDocument uidoc = uiApp.ActiveUIDocument;
      Document doc = uidoc.Document;
      AppWindowSill.Toggle(doc);
      return Result.Succeeded;
    }
  }

  /// <summary>
  /// Revit dynamic updater that runs the shared WindowSillHandler on changed dimensions; it owns
  /// that handler.
  /// </summary>
  public class DimUpdater : IUpdater
  {
    private AddInId id;
    private UpdaterId updaterId;
    private WindowSillHandler winSillHandler;

    public WindowSillHandler WindowSillHandler
    {
      get { return winSillHandler; }
    }

    public DimUpdater(AddInId id)
    {
      this.id = id;
      // The fixed GUID keeps the updater id the same across sessions.
      updaterId = new UpdaterId(id, new Guid("D52DC887-13D4-4F7C-B992-E7A44A22372F"));
      winSillHandler = new WindowSillHandler();
    }

    /// <summary>
    /// Runs inside Revit's own transaction, so the handler edits dimensions without opening one.
    /// Added ids are handled first, then modified ids, and only when the setting is on and a floor
    /// plan is active.
    /// </summary>
    public void Execute(UpdaterData data)
    {
      var doc = data.GetDocument();

      if (!doc.IsFamilyDocument && doc.ActiveView.ViewType == ViewType.FloorPlan && Properties.Settings.Default.WindowSill)
      {
        winSillHandler.HandleDimension(data.GetAddedElementIds(), doc);
        winSillHandler.HandleDimension(data.GetModifiedElementIds(), doc);
      }
    }

    public string GetAdditionalInformation()
    {
      return "DimUpdater";
    }

    public ChangePriority GetChangePriority()
    {
      // Annotations priority places this updater among annotation updates.
      return ChangePriority.Annotations;
    }

    public UpdaterId GetUpdaterId()
    {
      return updaterId;
    }

    public string GetUpdaterName()
    {
      return "DimUpdater";
    }

    public void Dispose()
    {
      updaterId.Dispose();
    }
  }
}
