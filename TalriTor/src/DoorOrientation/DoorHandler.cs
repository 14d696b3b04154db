/*
 * Writes a left or right orientation text into the shared orientation parameter of door instances.
 * UpdateAll gathers every door family instance and updates them in its own transaction.
 * UpdateModified does the per-element work and is also called by DoorUpdater inside Revit's
 * transaction. The value starts from the instance's Mirrored flag and is flipped by the document's
 * stored creation side and list of reversed families, both read through one InfoGenerator.
 */
using Autodesk.Revit.DB;
using TalriTor.Common;
using System.Collections.Generic;
using System.Linq;

namespace TalriTor.DoorOrientation
{
    public class DoorHandler
    {
        private InfoGenerator infoGenerator;

        public InfoGenerator InfoGenerator => infoGenerator;

        public DoorHandler()
        {
            infoGenerator = new InfoGenerator();
        }

        public void UpdateAll(Document doc)
        {
            ICollection<ElementId> elementIds = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Doors)
                .OfClass(typeof(FamilyInstance))
                .ToElementIds();

            // UpdateModified sets parameters, so it only works inside an open transaction;
            // UpdateAll supplies one, the updater runs inside Revit's.
            using (Transaction t = new Transaction(doc))
            {
                t.Start("Updating all door instance parameters");
                UpdateModified(elementIds, doc);
                t.Commit();
            }
        }

        public void UpdateModified(ICollection<ElementId> ids, Document doc)
        {
            foreach (ElementId id in ids)
            {
                // Ids that are not family instances, and doors without the orientation parameter,
                // are skipped without error.
                Element element = doc.GetElement(id);

                // If it's a family instance...
                FamilyInstance familyInstance = element as FamilyInstance;

                if (familyInstance != null)
                {
                    // lets try to get door orientation param
                    var orientationParam = element.get_Parameter(Settings.Instance.DoorParameterGuid);

                    if (orientationParam != null)
                    {
                        // set orientation value
                        orientationParam.Set(GetOrientation(familyInstance.Mirrored, doc, familyInstance.Symbol.Family.Id));
                    }
                }
            }
        }

        /// <summary>
        /// Each condition flips the result. For an unmirrored door, with doors created SwingTop and
        /// the family listed as reversed, false→true→false gives RightOrientation.
        /// </summary>
        private string GetOrientation(bool mirrored, Document doc, ElementId familyId)
        {
            // The stored settings are read again for each element, so changes apply to the next
            // update.
            var doorHand = infoGenerator.GetDoorCreatedData(doc);
            if (doorHand == DoorCreated.SwingTop)
            {
                mirrored = !mirrored;
            }

            var reversedIds = infoGenerator.GetDoorReversedData(doc);
            // A null list means no document settings exist and no family counts as reversed.
            if (reversedIds != null && reversedIds.Contains(familyId))
            {
                mirrored = !mirrored;
            }

            if (mirrored)
            {
                // The written texts come from the add-in's application settings, not from the
                // document.
                return Properties.Settings.Default["LeftOrientation"].ToString();
            }
            else
            {
                return Properties.Settings.Default["RightOrientation"].ToString();
            }
        }
    }
}
