/*
 * Revit updater that passes the ids of doors added or modified in a project document to a
 * DoorHandler. Its UpdaterId pairs the add-in id with a fixed guid, so registration, triggers and
 * unregistration all use the same id.
 */
using System;
using Autodesk.Revit.DB;
using MelroBex;
using TalriTor.Common;

namespace TalriTor.DoorOrientation
{
	internal class DoorUpdater : IUpdater, IDisposable
	{
		private AddInId id;
		private UpdaterId updaterId;
		private DoorHandler doorHandler;

		public DoorUpdater(AddInId id)
		{
			this.id = id;
			updaterId = new UpdaterId(id, new Guid(@"80DE2B19-7581-4297-91B8-12392765A8CA"));
			doorHandler = new DoorHandler();
		}

		public void Execute(UpdaterData data)
		{
			var doc = data.GetDocument();

			if (doc.IsFamilyDocument)
				return;

			// Added elements are handled before modified ones.
			doorHandler.UpdateModified(data.GetAddedElementIds(), doc);
			doorHandler.UpdateModified(data.GetModifiedElementIds(), doc);
		}

		public string GetAdditionalInformation() => @"DoorUpdater";

		public ChangePriority GetChangePriority() => ChangePriority.DoorsOpeningsWindows;

		public UpdaterId GetUpdaterId() => updaterId;

		public string GetUpdaterName() => @"DoorUpdater";

		public void Dispose() => updaterId.Dispose();
	}
}
