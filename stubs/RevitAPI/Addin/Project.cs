// Stand-in for the project-wide data the add-in (TalriTor) reads and writes: project
// information, site location, the project's location/position (angle to true north), display
// units, UI placement requests, the multi-class filter, and the fields of the add-in's element
// classes in the stand-in file ("projectInfo": name/address/client, "site": latitude/longitude,
// Material "appearance"/"cutPattern"/"surfacePattern"/"transparency").
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ProjectInfo : Element
    {
        internal string name = "", address = "", clientName = "";
        internal ProjectInfo() { }

        public override string Name
        {
            get => name;
            set { string old = name; Document.Touch(this, () => name = old); name = value; }
        }

        public string Address
        {
            get => address;
            set { string old = address; Document.Touch(this, () => address = old); address = value; }
        }

        public string ClientName
        {
            get => clientName;
            set { string old = clientName; Document.Touch(this, () => clientName = old); clientName = value; }
        }
    }

    /// <summary>Latitude and longitude in radians.</summary>
    public partial class SiteLocation : Element
    {
        internal double latitude, longitude;
        internal SiteLocation() { }

        public double Latitude
        {
            get => latitude;
            set { double old = latitude; Document.Touch(this, () => latitude = old); latitude = value; }
        }

        public double Longitude
        {
            get => longitude;
            set { double old = longitude; Document.Touch(this, () => longitude = old); longitude = value; }
        }
    }

    public partial class ProjectPosition : APIObject
    {
        /// <summary>
        /// Only the angle is kept; the east-west, north-south and elevation values are dropped
        /// here, while Revit's ProjectPosition keeps them as EastWest, NorthSouth and Elevation.
        /// </summary>
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle) { Angle = angle; }
        /// <summary>Angle from project north to true north (radians).</summary>
        public double Angle { get; set; }
    }

    public partial class ProjectLocation : Element
    {
        internal double angle;
        internal ProjectLocation() { }

        public ProjectPosition GetProjectPosition(XYZ point) => new ProjectPosition(point.X, point.Y, point.Z, angle);

    }

    public enum DisplayUnit
    {
        IMPERIAL = 0,
        METRIC = 1,
    }

    public enum UnitSystem
    {
        Imperial = 0,
        Metric = 1,
    }

    public partial class Units
    {
        public Units(UnitSystem unitSystem) { UnitSystem = unitSystem; }
        public UnitSystem UnitSystem { get; }
    }

    public partial class ElementMulticlassFilter : ElementFilter
    {
        private readonly List<Type> types;
        private readonly bool inverted;

        public ElementMulticlassFilter(IList<Type> typeList) : this(typeList, false) { }
        public ElementMulticlassFilter(IList<Type> typeList, bool inverted) { types = typeList.ToList(); this.inverted = inverted; }

        public override bool PassesFilter(Element element) => types.Any(t => t.IsInstanceOfType(element)) != inverted;
    }

    public partial class UpdaterId : IDisposable
    {
        public void Dispose() { }
    }

    public partial class Document
    {
        internal Units units;

        private T Single<T>(Func<T> make, BuiltInCategory category) where T : Element
        {
            T e = AllElements.OfType<T>().FirstOrDefault();
            if (e == null)
            {
                bool b = building;
                building = true;
                e = AddElement(make());
                e.categoryId = new ElementId(category);
                building = b;
            }
            return e;
        }

        public ProjectInfo ProjectInformation => IsFamilyDocument ? null : Single(() => new ProjectInfo(), BuiltInCategory.OST_ProjectInformation);

        public SiteLocation SiteLocation => Single(() => new SiteLocation(), BuiltInCategory.OST_SiteLocation);

        public ProjectLocation ActiveProjectLocation => Single(() => new ProjectLocation(), BuiltInCategory.OST_SiteLocation);

        public DisplayUnit DisplayUnitSystem => units == null || units.UnitSystem == UnitSystem.Metric ? DisplayUnit.METRIC : DisplayUnit.IMPERIAL;

        public void SetUnits(Units units)
        {
            Units old = this.units;
            Touch(null, () => this.units = old);
            this.units = units;
        }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        /// <summary>The last type the user was asked to place (the stand-in records the request).</summary>
        public Autodesk.Revit.DB.ElementId PlacementRequest { get; private set; }

        /// <summary>
        /// The stub only records the type's id and returns; Revit queues a request that starts
        /// interactive placement of that type once the current command ends.
        /// </summary>
        public void PostRequestForElementTypePlacement(Autodesk.Revit.DB.ElementType elementType) => PlacementRequest = elementType.Id;

        /// <summary>
        /// The stub only records the symbol's id and returns at once; Revit prompts the user to
        /// place instances and throws an OperationCanceledException when the user cancels.
        /// </summary>
        public void PromptForFamilyInstancePlacement(Autodesk.Revit.DB.FamilySymbol familySymbol) => PlacementRequest = familySymbol.Id;
    }
}

namespace Autodesk.Revit.Model
{
    using Autodesk.Revit.DB;

    public static partial class StandInFile
    {
        static partial void ReadMore(Document doc, Element e, JObject o)
        {
            ReadSlab(e, o);
            ReadTools(doc, e, o);
            ReadImports(e, o);
            switch (e)
            {
                case ProjectInfo pi:
                    pi.name = (string)o["name"] ?? "";
                    pi.address = (string)o["address"] ?? "";
                    pi.clientName = (string)o["client"] ?? "";
                    break;
                case SiteLocation sl:
                    sl.latitude = (double?)o["latitude"] ?? 0;
                    sl.longitude = (double?)o["longitude"] ?? 0;
                    break;
                case ProjectLocation pl:
                    pl.angle = (double?)o["angle"] ?? 0;
                    break;
                case Material m:
                    m.appearanceAssetId = Id(o["appearance"]);
                    m.cutPatternId = Id(o["cutPattern"]);
                    m.surfacePatternId = Id(o["surfacePattern"]);
                    m.transparency = (int?)o["transparency"] ?? 0;
                    break;
                case ViewFamilyType vft:
                    vft.viewFamily = o["viewFamily"] != null ? (ViewFamily)Enum.Parse(typeof(ViewFamily), (string)o["viewFamily"]) : ViewFamily.FloorPlan;
                    break;
            }
        }

        static partial void WriteMore(Element e, JObject o)
        {
            WriteSlab(e, o);
            WriteTools(e, o);
            WriteImports(e, o);
            switch (e)
            {
                case ProjectInfo pi:
                    o["address"] = pi.address;
                    o["client"] = pi.clientName;
                    break;
                case SiteLocation sl:
                    o["latitude"] = sl.latitude;
                    o["longitude"] = sl.longitude;
                    break;
                case ProjectLocation pl:
                    o["angle"] = pl.angle;
                    break;
                case Material m:
                    if (m.appearanceAssetId.IntegerValue != -1) o["appearance"] = m.appearanceAssetId.IntegerValue;
                    if (m.cutPatternId.IntegerValue != -1) o["cutPattern"] = m.cutPatternId.IntegerValue;
                    if (m.surfacePatternId.IntegerValue != -1) o["surfacePattern"] = m.surfacePatternId.IntegerValue;
                    if (m.transparency != 0) o["transparency"] = m.transparency;
                    break;
                case ViewFamilyType vft:
                    o["viewFamily"] = vft.viewFamily.ToString();
                    break;
            }
        }
    }
}
