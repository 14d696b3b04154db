/*
 * Dynamic updater that reruns TagHandler.UpdateTag on elements Revit reports as added or modified;
 * AppLayersTag limits these to walls, floors, roofs and ceilings. Its identity combines the add-in
 * id with a fixed GUID, and the same UpdaterId object is used for registration, trigger setup and
 * unregistration.
 */
using System;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace TalriTor.LayersTag
{
    class StructureUpdater : IUpdater, IDisposable
    {
        private AddInId id = null;
        private UpdaterId updaterId = null;
        private TagHandler tagHandler = null;

        public StructureUpdater(AddInId id)
        {
            this.id = id;
            this.updaterId = new UpdaterId(id, new Guid("B4E873DD-EBD1-48B5-BB8E-FBF342F10051"));
            this.tagHandler = new TagHandler();
        }
        /// <summary>
        /// Runs inside the transaction that made the change. Added elements are handled before
        /// modified ones, and each element is wrapped on its own, so an error shows a dialog for
        /// that element while the rest are still updated. Ids that no longer resolve to an element
        /// are skipped, and family documents are ignored.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();
            if (doc.IsFamilyDocument == false)
            {
                foreach (ElementId elId in data.GetAddedElementIds())
                {
                    try
                    {
                        Element el = doc.GetElement(elId);
                        if (el != null)
                            tagHandler.UpdateTag(doc, el);
                    }
                    catch (Exception ex)
                    {
                        TaskDialog.Show(LocalizedStrings.Error, ex.Message);
                    }
                }

                foreach (ElementId elId in data.GetModifiedElementIds())
                {
                    try
                    {
                        Element el = doc.GetElement(elId);
                        if (el != null)
                            tagHandler.UpdateTag(doc, el);
                    }
                    catch (Exception ex)
                    {
                        TaskDialog.Show(LocalizedStrings.Error, ex.Message);
                    }
                }
            }
        }

        public string GetAdditionalInformation()
        {
            return "Structure Updater";
        }

        /// <summary>
        /// Puts this updater in Revit's priority group for floors, roofs and structural walls,
        /// which sets when it runs relative to other updaters triggered by the same change.
        /// </summary>
        public ChangePriority GetChangePriority()
        {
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


        /// <summary>
        /// After this, the stored UpdaterId is released, so any registry call that needs
        /// GetUpdaterId must happen before Dispose.
        /// </summary>
        public void Dispose()
        {
            updaterId.Dispose();
        }
    }
}
