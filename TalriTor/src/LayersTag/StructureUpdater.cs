/*
 * Carries out the automatic side of layer tagging. Revit calls Execute for each transaction that
 * adds or reshapes a watched element, using the triggers that AppLayersTag sets up. Added ids are
 * handled first and modified ids after them, and each element is passed to TagHandler.UpdateTag.
 * When one element fails, a dialog is shown and the loop goes on to the next element.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace TalriTor.LayersTag
{
    class StructureUpdater : IUpdater, IDisposable
    {
        private AddInId id;
        private UpdaterId updaterId;
        private TagHandler tagHandler;

        public StructureUpdater(AddInId id)
        {
            this.id = id;
            // The fixed GUID, combined with the add-in id, gives the updater the same identity in
            // every session.
            updaterId = new UpdaterId(id, new Guid("B4E873DD-EBD1-48B5-BB8E-FBF342F10051"));
            tagHandler = new TagHandler();
        }

        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();
            // Changes in family documents are ignored, matching the registration handler in
            // AppLayersTag.
            if (doc.IsFamilyDocument) return;
            ICollection<ElementId> ids = data.GetAddedElementIds();
            foreach (var i in ids)
            {
                try
                {
                    var e = doc.GetElement(i);
                    // Ids that no longer resolve to an element are skipped.
                    if (e != null)
                    {
                        tagHandler.UpdateTag(doc, e);
                    }
                }
                catch (Exception e)
                {
                    TaskDialog.Show(LocalizedStrings.Error, e.Message);
                }
            }

            ids = data.GetModifiedElementIds();
            foreach (var i in ids)
            {
                try
                {
                    var e = doc.GetElement(i);
                    if (e != null)
                    {
                        tagHandler.UpdateTag(doc, e);
                    }
                }
                catch (Exception e)
                {
                    TaskDialog.Show(LocalizedStrings.Error, e.Message);
                }
            }
        }

        public string GetAdditionalInformation()
        {
            return "Structure Updater";
        }

        public ChangePriority GetChangePriority()
        {
            // Revit uses this priority to order this updater relative to other updaters.
            return ChangePriority.FloorsRoofsStructuralWalls;
        }

        public UpdaterId GetUpdaterId()
        {
            return updaterId;
        }

        public string GetUpdaterName()
        {
            return "Structure Updater";
        }

        public void Dispose()
        {
            // Only the UpdaterId is released here; the TagHandler field is not disposed.
            updaterId.Dispose();
        }
    }
}
