/*
 * Revit dynamic updater that recalculates door orientation for the added and modified elements of
 * each change, through a DoorHandler. Family documents are ignored. Its fixed GUID, combined with
 * the add-in id, forms the UpdaterId used to register, trigger and unregister it.
 */
using Autodesk.Revit.DB;
using System;

namespace TalriTor.DoorOrientation
{
    class DoorUpdater : IUpdater, IDisposable
    {
        private AddInId id;
        private UpdaterId updaterId;
        private DoorHandler doorHandler;

        public DoorUpdater(AddInId id)
        {
            this.id = id;
            // A different GUID would make Revit treat this as a different updater.
            this.updaterId = new UpdaterId(id, new Guid("80DE2B19-7581-4297-91B8-12392765A8CA"));
            this.doorHandler = new DoorHandler();
        }

        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();

            // The triggers are set only for door elements; added and modified ids are both passed
            // to the same update routine.
            if (!doc.IsFamilyDocument)
            {
                // when the instance is created
                doorHandler.UpdateModified(data.GetAddedElementIds(), doc);

                // when the transform of instance is modified
                doorHandler.UpdateModified(data.GetModifiedElementIds(), doc);
            }
        }

        public string GetAdditionalInformation()
        {
            return "DoorUpdater";
        }

        public ChangePriority GetChangePriority()
        {
            // Runs in Revit's priority group for doors, openings and windows.
            return ChangePriority.DoorsOpeningsWindows;
        }

        public UpdaterId GetUpdaterId()
        {
            return updaterId;
        }

        public string GetUpdaterName()
        {
            return "DoorUpdater";
        }

        public void Dispose()
        {
            updaterId.Dispose();
        }
    }
}
