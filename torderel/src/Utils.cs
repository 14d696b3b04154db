using Autodesk.Revit.DB;
using System.Linq;

namespace torderel
{
    /// <summary>
    /// Unit conversion between Revit's internal feet and metres, and lookup of elements by name.
    /// </summary>
    public static class Utils
    {
        private const double METERS_PER_FOOT = 0.3048;

        /// <summary>
        /// Internal units (feet) to metres.
        /// </summary>
        public static double ToMeters(double feet)
        {
            return feet * METERS_PER_FOOT;
        }

        /// <summary>
        /// Metres to internal units (feet).
        /// </summary>
        public static double ToFeet(double meters)
        {
            return meters / METERS_PER_FOOT;
        }

        /// <summary>
        /// Id of the first element of class T with this exact name, or null when there is none.
        /// </summary>
        public static ElementId FindElementIdByName<T>(Document doc, string name) where T : Element
        {
            return new FilteredElementCollector(doc).OfClass(typeof(T)).Where(x => x.Name == name).Select(x => x.Id).FirstOrDefault();
        }
    }
}
