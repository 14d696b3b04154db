using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Drawing;

namespace TalriTor.Common
{
    /// <summary>
    /// Unit conversions and dialog helpers shared across the add-in.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Converts given feet to millimeters
        /// </summary>
        /// <param name="feet"></param>
        /// <returns></returns>
        public static double ConvertToMillimeters(double feet)
        {
            // Input is a length in Revit internal units, which are feet: 0.5 gives 152.4 mm.
            return UnitUtils.ConvertFromInternalUnits(feet, Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS);
        }

        /// <summary>
        /// Convert feet to meters
        /// </summary>
        /// <param name="feet"></param>
        /// <returns></returns>
        public static double ConvertToMeters(double feet)
        {
            // Same internal length input: 0.5 gives 0.1524 m.
            return UnitUtils.ConvertFromInternalUnits(feet, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS);
        }

        public static double ConvertMillimetersToFeet(double millimeters)
        {
            return UnitUtils.Convert(millimeters, Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS, Autodesk.Revit.DB.DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES);
        }

        public static double ConvertMetersToFeet(double meters)
        {
            return UnitUtils.Convert(meters, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS, Autodesk.Revit.DB.DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES);
        }
        /// <summary>
        /// convert KILOGRAPPE_PER_SQUARE_METER --> KILOGRAPPE_PER_SQUARE_FEET - since 2016
        /// </summary>
        /// <param name="kilogramSquareMeters"></param>
        /// <returns></returns>
        public static double ConvertToKilogramSquareFeet(double kilogramSquareMeters)
        {
            // Converts kg/m² into internal units, kg/ft²: 1 kg/m² gives about 0.0929 kg/ft², since
            // a square foot is smaller than a square meter.
            return UnitUtils.ConvertToInternalUnits(kilogramSquareMeters, DisplayUnitType.DUT_KILOGRAMS_PER_SQUARE_METER);
        }
        /// <summary>
        /// convert SQUARE_FEET to meters
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ConvertToM2(double value)
        {
            // Input is internal area in square feet: 1 gives about 0.0929 m².
            return UnitUtils.ConvertFromInternalUnits(value, DisplayUnitType.DUT_SQUARE_METERS);
        }
        /// <summary>
        /// convert CUBIC_FEETS to m3
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ConvertToM3(double value)
        {
            // Input is internal volume in cubic feet: 1 gives about 0.0283 m³.
            return UnitUtils.ConvertFromInternalUnits(value, DisplayUnitType.DUT_CUBIC_METERS);
        }

        /// <summary>
        /// Convert image from System.Drawing.Image to System.Windows.Media.Imaging.BitmapSource
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static BitmapSource ConvertFromImage(System.Drawing.Bitmap image)
        {
            var iconHandle = image.GetHbitmap();
            // An empty source rectangle takes the whole bitmap.
            return Imaging.CreateBitmapSourceFromHBitmap(iconHandle, IntPtr.Zero,
                System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

        }

        /// <summary>
        /// Shows Revit standard dialog
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="mainHeader">Header in the dialog</param>
        /// <param name="content">Main content on the dialog</param>
        public static void ShowRevitDialog(string title, string mainHeader, string content)
        {
            // With TitleAutoPrefix off, the title is shown exactly as given, without the add-in
            // name in front.
            TaskDialog td = new TaskDialog(title)
            {
                MainInstruction = mainHeader,
                MainContent = content,
                TitleAutoPrefix = false,
            };
            td.Show();
        }

        /// <summary>
        /// Shows Windows Forms message box with error message
        /// </summary>
        /// <param name="message">Message inside the dialog</param>
        public static void ShowErrorDialog(string message)
        {
            // The three message-box helpers differ only in their localized title and icon.
            System.Windows.Forms.MessageBox.Show(message,
                LocalizedStrings.Error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows Windows Forms message box with warning message
        /// </summary>
        /// <param name="message">Message inside the dialog</param>
        public static void ShowWarningDialog(string message)
        {
            System.Windows.Forms.MessageBox.Show(message,
                LocalizedStrings.Caution, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Shows Windows Forms message box with info message
        /// </summary>
        /// <param name="message">Message inside the dialog</param>
        public static void ShowInfoDialog(string message)
        {
            System.Windows.Forms.MessageBox.Show(message,
                LocalizedStrings.Info, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }
    }
}
