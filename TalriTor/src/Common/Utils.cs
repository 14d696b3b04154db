/*
 * Static helpers for Revit add-in code. They convert lengths, areas, volumes and surface densities
 * between Revit internal units and metric units through UnitUtils, turn a GDI bitmap into a WPF
 * image source, and show messages in either a Revit TaskDialog or a Windows Forms message box. The
 * methods share no state and can be called in any order.
 */
using System;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows;

namespace TalriTor.Common
{
    public class Utils
    {
        /// <summary>
        /// The input is a length in Revit internal units (feet). Example: 1.0 gives 304.8.
        /// </summary>
        public static double ConvertToMillimeters(double feet)
        {
            return UnitUtils.ConvertFromInternalUnits(feet, DisplayUnitType.DUT_MILLIMETERS);
        }

        /// <summary>
        /// The input is in internal feet, so 1.0 gives 0.3048 and 10.0 gives 3.048.
        /// </summary>
        public static double ConvertToMeters(double feet)
        {
            return UnitUtils.ConvertFromInternalUnits(feet, DisplayUnitType.DUT_METERS);
        }

        /// <summary>
        /// Converts millimetres to feet. Example: 1000 gives about 3.2808.
        /// </summary>
        public static double ConvertMillimetersToFeet(double millimeters)
        {
            return UnitUtils.Convert(millimeters, DisplayUnitType.DUT_MILLIMETERS, DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES);
        }

        public static double ConvertMetersToFeet(double meters)
        {
            // This works like the millimetre version above, so 2 metres gives about 6.5617.
            return UnitUtils.Convert(meters, DisplayUnitType.DUT_METERS, DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES);
        }

        /// <summary>
        /// Converts kilograms per square metre into Revit internal units.
        /// </summary>
        public static double ConvertToKilogramSquareFeet(double kilogramSquareMeters)
        {
            return UnitUtils.ConvertToInternalUnits(kilogramSquareMeters, DisplayUnitType.DUT_KILOGRAMS_PER_SQUARE_METER);
        }

        public static double ConvertToM2(double value)
        {
            // Internal area units are square feet, so 1.0 gives about 0.0929 and 100.0 gives about
            // 9.29.
            return UnitUtils.ConvertFromInternalUnits(value, DisplayUnitType.DUT_SQUARE_METERS);
        }

        public static double ConvertToM3(double value)
        {
            // Internal volume units are cubic feet, so 1.0 gives about 0.0283.
            return UnitUtils.ConvertFromInternalUnits(value, DisplayUnitType.DUT_CUBIC_METERS);
        }

        public static BitmapSource ConvertFromImage(System.Drawing.Bitmap image)
        {
            // Int32Rect.Empty converts the whole bitmap, and the empty size options keep its pixel
            // size.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                image.GetHbitmap(), IntPtr.Zero, System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }

        public static void ShowRevitDialog(string title, string mainHeader, string content)
        {
            TaskDialog dialog = new TaskDialog(title);
            dialog.MainInstruction = mainHeader;
            dialog.MainContent = content;
            // Keeps the title exactly as passed, without the prefix Revit would add.
            dialog.TitleAutoPrefix = false;
            dialog.Show();
        }

        public static void ShowErrorDialog(string message)
        {
            // The caption comes from LocalizedStrings, so it follows the current language. The
            // Hand icon is the stop symbol used for errors.
            System.Windows.Forms.MessageBox.Show(message, LocalizedStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        public static void ShowWarningDialog(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, LocalizedStrings.Caution, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowInfoDialog(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, LocalizedStrings.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
