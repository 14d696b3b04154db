/*
 * Makes sure the target Revit document contains the anchor schedule, copying it from a template
 * file when it is missing. The schedule is found by name, and the constructor picks that name from
 * App.Lang, so a schedule saved under another language's name is not recognised. CopySchedule
 * opens the template path from AnchorSettings and copies the schedule through CopyElement inside a
 * transaction. It then briefly activates the copy and returns to the view that was active before.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using torderel.ViewModel;
using System;
using System.Linq;
using System.Windows;

namespace torderel.Model.Revit
{
    public class ElementImporter
    {
        protected string scheduleName = "Kotvení ETICS";

        public ElementImporter()
        {
            // The cs, es and de cases pick a localized name; any other value, including null,
            // falls through to the English name.
            switch (App.Lang)
            {
                case "cs":
                    scheduleName = "Kotvení ETICS";
                    break;
                case "es":
                    scheduleName = "Anclajes SATE";
                    break;
                case "de":
                    scheduleName = "WDVS Verankerung";
                    break;
                default:
                    scheduleName = "ETICS Anchors";
                    break;
            }
        }

        public void CopySchedule(Autodesk.Revit.ApplicationServices.Application app, Document targetDoc, UIDocument uidoc)
        {
            // Returns early when a schedule with the current name already exists, so repeated
            // calls add no duplicates and never open the template.
            if (GetSchedule(targetDoc) is not null)
            {
                return;
            }
            Document doc = null;
            var originView = targetDoc.ActiveView;

            try
            {
                doc = app.OpenDocumentFile(AnchorSettings.Instance.ScheduleTemplate);
                var schedule = GetSchedule(doc);

                if (schedule is not null)
                {
                    var copiedSchedule = targetDoc.GetElement(CopyElement(doc, targetDoc, schedule.Id)) as ViewSchedule;


                    // Activates the copied schedule and then the original view again; afterwards
                    // any open UI view of the copy is closed, so the user ends on the view they
                    // started from.
                    uidoc.ActiveView = copiedSchedule;
                    uidoc.RefreshActiveView();
                    uidoc.RequestViewChange(copiedSchedule);
                    uidoc.ActiveView = originView;
                    uidoc.RefreshActiveView();
                    uidoc.RequestViewChange(originView);

                    var uiView = uidoc.GetOpenUIViews()
                                .Where(x => x.ViewId == copiedSchedule.Id)
                                .FirstOrDefault();
                    if (uiView != null)
                    {
                        uiView.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including failing to open the template, is reported in a message
                // box and not rethrown.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The template is closed without saving, even after a failure; doc stays null if
                // opening it failed.
                doc?.Close(false);
            }
        }

        private Element GetSchedule(Document doc)
        {
            // Compares the exact name against every ViewSchedule and returns the first match, or
            // null when none matches.
            return new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Where(x => x.Name == scheduleName).FirstOrDefault();
        }

        private ElementId CopyElement(Document sourceDoc, Document targetDoc, ElementId elementId)
        {
            ElementId newId = ElementId.InvalidElementId;
            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Element transfer");
                var transferOptions = new CopyPasteOptions();
                // When type names collide, the target document's types are kept, as
                // TransferHandler specifies.
                transferOptions.SetDuplicateTypeNamesHandler(new TransferHandler());
                // Copies with no transform and takes the first id of the copied set; the
                // transaction is committed only if the copy does not throw.
                newId = ElementTransformUtils.CopyElements(sourceDoc, new ElementId[] { elementId }, targetDoc, null, transferOptions).FirstOrDefault();
                t.Commit();
            }
            return newId;
        }
    }
}
