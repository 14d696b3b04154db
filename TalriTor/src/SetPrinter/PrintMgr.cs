/*
 * Wraps the document's print manager so a caller can list installed printers, print settings and
 * view/sheet sets, and then print one named set. The constructor sets the print range to Select
 * and records the printer that was current at that moment. Print picks the printer, applies the
 * print setting and submits each view of the matching set in turn. The three listing properties
 * query again on every read and return null, not an empty list, when nothing is found.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;

namespace TalriTor.SetPrinter {
    public partial class PrintMgr {
        Document doc;
        /// <summary>
        /// Shared by the constructor, SelectPrinter and Print, so the range set in the constructor
        /// holds for every later submission.
        /// </summary>
        PrintManager printManager;
        string defaultPrinter;

        public PrintMgr(Document doc) {
            this.doc = doc;

            // Cấu hình in
            printManager = doc.PrintManager;
            printManager.PrintRange = Autodesk.Revit.DB.PrintRange.Select;
            // Read after the range change but before any SelectNewPrintDriver call, so it holds
            // the printer that was active when this object was created.
            defaultPrinter = printManager.PrinterName;
        }

        string DefaultPrinter {
            get {
                return defaultPrinter;
            }
        }

        public List<string> InstalledPrinterNames {
            get {
                var printers = PrinterSettings.InstalledPrinters;
                var printerNames = new string[printers.Count];
                printers.CopyTo(printerNames, 0);

                var installedPrinterNames = new List<string>();
                foreach (var name in printerNames) {
                    installedPrinterNames.Add(name);
                }
                // Callers must check for null rather than for an empty list.
                return installedPrinterNames.Count == 0 ?
                    null : installedPrinterNames;
            }
        }

        public List<string> PrintSettingNames {
            get {
                var printSettings = doc.GetPrintSettingIds();
                var ids = new ElementId[printSettings.Count];
                printSettings.CopyTo(ids, 0);

                var printSettingNames = new List<string>();
                foreach (ElementId id in ids) {
                    // Each id is turned back into its element to read the display name, so the
                    // list keeps the order of GetPrintSettingIds.
                    printSettingNames.Add(doc.GetElement(id).Name);
                }

                return printSettingNames.Count == 0 ?
                    null : printSettingNames;
            }
        }

        public List<string> ViewSheetSetNames {
            get {
                var viewSheetSets = new FilteredElementCollector(doc)
                    .OfClass(typeof(ViewSheetSet)).Cast<ViewSheetSet>();
                var vssNames = new List<string>();
                foreach (ViewSheetSet vss in viewSheetSets) {
                    vssNames.Add(vss.Name);
                }

                return vssNames.Count == 0 ?
                    null : vssNames;
            }
        }

        void SelectPrinter(string name) {
            printManager.SelectNewPrintDriver(name);
        }

        public void Print(string printerName, string viewSheetSetName, string
            printSettingName) {
            // Both calls run before the loop, so every view submitted below uses this printer and
            // print setting.
            SelectPrinter(printerName);
            SetPrintSetting(printSettingName);

            // print Autodesk.Revit.DB.ViewSheetSet
            var viewSheetSets = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSheetSet)).Cast<ViewSheetSet>();
            foreach (ViewSheetSet viewSheetSet in viewSheetSets) {
                // The match is exact and case-sensitive. If no set matches or the name is null,
                // nothing is printed, and if several sets share the name, each of them is printed.
                if (viewSheetSet.Name.Equals(viewSheetSetName)) {
                    foreach (View view in viewSheetSet.Views) {
                        // Each view is submitted on its own through the shared manager.
                        printManager.SubmitPrint(view);
                    }
                }
            }
        }
    }
}
