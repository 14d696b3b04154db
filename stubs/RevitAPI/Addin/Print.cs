// Stand-in for Revit's printing as PrintMgr of the add-in (TalriTor) calls it: the document's
// print manager, print setups and view sheet sets. Submitting a view prints nothing.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum PrintRange
    {
        Current = 0,
        Visible = 1,
        Select = 2,
    }

    public partial class PrintSetting : Element
    {
        internal PrintSetting() { }
    }

    public partial class PrintSetup : APIObject
    {
        public PrintSetting CurrentPrintSetting { get; set; }
    }

    public partial class ViewSet : APIObject, IEnumerable
    {
        internal readonly List<View> items = new List<View>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Insert(View view) { if (items.Contains(view)) return false; items.Add(view); return true; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class ViewSheetSet : Element
    {
        internal ViewSheetSet() { }
        public ViewSet Views { get; set; } = new ViewSet();
    }

    public partial class PrintManager : APIObject
    {
        internal PrintManager() { }

        public PrintRange PrintRange { get; set; }
        public string PrinterName { get; private set; } = "Stand-in printer";
        public PrintSetup PrintSetup { get; } = new PrintSetup();

        public void SelectNewPrintDriver(string printerName) => PrinterName = printerName;

        /// <summary>
        /// Nothing is printed and true comes back for every view, where Revit sends the view to the
        /// selected printer.
        /// </summary>
        public bool SubmitPrint(View view) => true;
    }

    public partial class Document
    {
        private PrintManager printManager;

        public PrintManager PrintManager => printManager ?? (printManager = new PrintManager());

        public ICollection<ElementId> GetPrintSettingIds() => AllElements.OfType<PrintSetting>().Select(p => p.Id).ToList();
    }
}
