// Stand-in for Revit's unit conversion (UnitUtils, DisplayUnitType): values inside are in feet-based
// units (length ft, area ft², volume ft³, mass kg); the factors are the exact ones (1 ft = 0.3048 m).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum DisplayUnitType
    {
        DUT_UNDEFINED = -2,
        DUT_CUSTOM = -1,
        DUT_METERS = 0,
        DUT_CENTIMETERS = 1,
        DUT_MILLIMETERS = 2,
        DUT_DECIMAL_FEET = 3,
        DUT_FEET_FRACTIONAL_INCHES = 4,
        DUT_FRACTIONAL_INCHES = 5,
        DUT_DECIMAL_INCHES = 6,
        DUT_SQUARE_FEET = 12,
        DUT_SQUARE_METERS = 14,
        DUT_CUBIC_FEET = 18,
        DUT_CUBIC_METERS = 20,
        DUT_DECIMAL_DEGREES = 21,
        DUT_GENERAL = 27,
        DUT_KILOGRAMS_PER_CUBIC_METER = 51,
        DUT_WATTS_PER_METER_KELVIN = 132,
        DUT_JOULES_PER_KILOGRAM_CELSIUS = 135,
        DUT_KILOGRAMS_PER_SQUARE_METER = 230,
    }

    public static partial class UnitUtils
    {
        private const double Foot = 0.3048;

        /// <summary>Per unit: its factor to SI and the power of length in it (internal = SI · (1/0.3048)^power).</summary>
        private static readonly Dictionary<DisplayUnitType, Tuple<double, int>> units = new Dictionary<DisplayUnitType, Tuple<double, int>>
        {
            { DisplayUnitType.DUT_METERS, Tuple.Create(1.0, 1) },
            { DisplayUnitType.DUT_CENTIMETERS, Tuple.Create(0.01, 1) },
            { DisplayUnitType.DUT_MILLIMETERS, Tuple.Create(0.001, 1) },
            { DisplayUnitType.DUT_DECIMAL_FEET, Tuple.Create(Foot, 1) },
            { DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES, Tuple.Create(Foot, 1) },
            { DisplayUnitType.DUT_FRACTIONAL_INCHES, Tuple.Create(Foot / 12, 1) },
            { DisplayUnitType.DUT_DECIMAL_INCHES, Tuple.Create(Foot / 12, 1) },
            { DisplayUnitType.DUT_SQUARE_FEET, Tuple.Create(Foot * Foot, 2) },
            { DisplayUnitType.DUT_SQUARE_METERS, Tuple.Create(1.0, 2) },
            { DisplayUnitType.DUT_CUBIC_FEET, Tuple.Create(Foot * Foot * Foot, 3) },
            { DisplayUnitType.DUT_CUBIC_METERS, Tuple.Create(1.0, 3) },
            { DisplayUnitType.DUT_DECIMAL_DEGREES, Tuple.Create(Math.PI / 180, 0) },
            { DisplayUnitType.DUT_GENERAL, Tuple.Create(1.0, 0) },
            { DisplayUnitType.DUT_CUSTOM, Tuple.Create(1.0, 0) },
            { DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER, Tuple.Create(1.0, -3) },
            { DisplayUnitType.DUT_KILOGRAMS_PER_SQUARE_METER, Tuple.Create(1.0, -2) },
            { DisplayUnitType.DUT_WATTS_PER_METER_KELVIN, Tuple.Create(1.0, 1) },
            { DisplayUnitType.DUT_JOULES_PER_KILOGRAM_CELSIUS, Tuple.Create(1.0, 2) },
        };

        /// <summary>
        /// Any unit not in the table throws ArgumentException in this stub. Revit converts every
        /// valid display unit, not only these.
        /// </summary>
        private static Tuple<double, int> Of(DisplayUnitType unit) => units.TryGetValue(unit, out Tuple<double, int> u) ? u : throw new Exceptions.ArgumentException("Unsupported unit " + unit + ".");

        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit)
        {
            Tuple<double, int> u = Of(displayUnit);
            return value * u.Item1 * Math.Pow(1 / Foot, u.Item2);
        }

        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit)
        {
            Tuple<double, int> u = Of(displayUnit);
            return value / (u.Item1 * Math.Pow(1 / Foot, u.Item2));
        }

        public static double Convert(double value, DisplayUnitType currentDisplayUnit, DisplayUnitType desiredDisplayUnit)
            => ConvertFromInternalUnits(ConvertToInternalUnits(value, currentDisplayUnit), desiredDisplayUnit);
    }
}
