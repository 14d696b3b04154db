// Stand-in for the host element types the add-in (TalriTor) reads and makes: floors, roofs
// and ceilings with their types, type duplication, the inserts of a host, a compound structure's
// shells, wrapping and validity check, and mirrored family instances.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ElementType
    {
        /// <summary>A copy of the type under a new name (parameters, structure and data included).</summary>
        public ElementType Duplicate(string name)
        {
            if (Document.AllElements.Any(e => e.GetType() == GetType() && e.Name == name))
            {
                throw new Exceptions.ArgumentException("The name is already in use.");
            }
            Element copy = Model.StandInFile.Clone(this);
            Document.AddElement(copy);
            copy.Name = name;
            return (ElementType)copy;
        }
    }

    public partial class HostObject
    {
        /// <summary>The openings and family instances hosted by this element.</summary>
        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts)
        {
            // Only family instances, and rectangular openings when asked, are returned.
            // includeShadows, includeEmbeddedWalls and includeSharedEmbeddedInserts are ignored,
            // whereas Revit adds embedded walls and shared inserts when those flags are true.
            return Document.AllElements
                .Where(e => (e is FamilyInstance fi && fi.hostId == Id) || (addRectOpenings && e is Opening o && o.hostId == Id))
                .Select(e => e.Id).ToList();
        }
    }

    public partial class FloorType : HostObjAttributes
    {
        protected FloorType() { categoryId = new ElementId(BuiltInCategory.OST_Floors); }
    }

    public partial class RoofType : HostObjAttributes
    {
        protected RoofType() { categoryId = new ElementId(BuiltInCategory.OST_Roofs); }
    }

    public partial class CeilingType : HostObjAttributes
    {
        protected CeilingType() { categoryId = new ElementId(BuiltInCategory.OST_Ceilings); }
    }

    public partial class CeilingAndFloor : HostObject
    {
        protected CeilingAndFloor() { }
    }

    public partial class Floor : CeilingAndFloor
    {
        protected Floor() { categoryId = new ElementId(BuiltInCategory.OST_Floors); }
        public FloorType FloorType => Document.GetElement(typeId) as FloorType;
    }

    public partial class Ceiling : CeilingAndFloor
    {
        protected Ceiling() { categoryId = new ElementId(BuiltInCategory.OST_Ceilings); }
    }

    public partial class RoofBase : HostObject
    {
        protected RoofBase() { categoryId = new ElementId(BuiltInCategory.OST_Roofs); }
        public RoofType RoofType => Document.GetElement(typeId) as RoofType;
    }

    public partial class FootPrintRoof : RoofBase
    {
        protected FootPrintRoof() { }
    }

    public partial class FamilyInstance
    {
        public bool Mirrored { get; internal set; }
    }

    public enum CompoundStructureError
    {
        None = 0,
        LayerWidthNotPositive = 1,
        CoreLayerOutsideCore = 2,
        MembraneTooThick = 4,
        InvalidMaterialId = 5,
    }

    public partial class CompoundStructure
    {
        internal HashSet<int> wrapping = new HashSet<int>();

        public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int numLayers)
        {
            if (numLayers < 0 || numLayers > layers.Count)
            {
                throw new Exceptions.ArgumentException("The number of shell layers is out of range.");
            }
            if (shellLayerType == ShellLayerType.Exterior) firstCore = numLayers;
            else lastCore = layers.Count - 1 - numLayers;
        }

        public bool ParticipatesInWrapping(int layerIdx) => wrapping.Contains(layerIdx);

        public void SetParticipatesInWrapping(int layerIdx, bool participatesInWrapping)
        {
            // The layer index is not checked here. Revit throws for an index that is not a layer
            // of the structure.
            if (participatesInWrapping) wrapping.Add(layerIdx); else wrapping.Remove(layerIdx);
        }

        /// <summary>
        /// Every layer needs a positive width (membranes none), an existing material or none, and
        /// the core (structure layers) must lie between the shells.
        /// </summary>
        public bool IsValid(Document doc, out IDictionary<int, CompoundStructureError> errMap, out IDictionary<int, int> twoLayerErrorsMap)
        {
            errMap = new Dictionary<int, CompoundStructureError>();
            // twoLayerErrorsMap is always returned empty in this stub. Revit fills it with errors
            // found between pairs of layers.
            twoLayerErrorsMap = new Dictionary<int, int>();
            for (int i = 0; i < layers.Count; i++)
            {
                CompoundStructureLayer l = layers[i];
                bool membrane = l.Function == MaterialFunctionAssignment.Membrane;
                if (!membrane && l.Width <= 0) errMap[i] = CompoundStructureError.LayerWidthNotPositive;
                else if (membrane && l.Width > 0) errMap[i] = CompoundStructureError.MembraneTooThick;
                else if (l.MaterialId != ElementId.InvalidElementId && !(doc.GetElement(l.MaterialId) is Material)) errMap[i] = CompoundStructureError.InvalidMaterialId;
                else if (l.Function == MaterialFunctionAssignment.Structure && (i < firstCore || i > lastCore)) errMap[i] = CompoundStructureError.CoreLayerOutsideCore;
            }
            return errMap.Count == 0;
        }
    }
}
