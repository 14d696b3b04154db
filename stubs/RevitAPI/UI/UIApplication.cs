// Stand-in for Revit's Autodesk.Revit.UI application objects: UIApplication, UIControlledApplication,
// UIDocument, UIView, ExternalCommandData, IExternalCommand/IExternalApplication, Result.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public partial interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public partial interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public partial interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public partial class ExternalCommandData
    {
        /// <summary>Made by the host for each command it runs.</summary>
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
        public View View => Application.ActiveUIDocument?.Document.ActiveView;
    }

    public partial class UIApplication : IDisposable
    {
        private UIDocument active;

        public UIApplication(Application application)
        {
            Application = application;
            if (ExternalEvent.Application == null)
            {
                ExternalEvent.Application = this;
            }
        }

        public Application Application { get; }

        /// <summary>The document the user works in: the one the host made active, else the last project opened.</summary>
        public UIDocument ActiveUIDocument
        {
            get
            {
                if (active != null && Application.documents.Contains(active.Document))
                {
                    return active;
                }
                Document doc = Application.documents.LastOrDefault(d => !d.IsFamilyDocument) ?? Application.documents.LastOrDefault();
                return doc == null ? null : active = new UIDocument(doc);
            }
        }

        /// <summary>Host hook: makes a document the active one.</summary>
        public UIDocument OpenAndActivateDocument(string path)
        {
            Document doc = Application.OpenDocumentFile(path);
            return active = new UIDocument(doc);
        }

        public void Activate(Document document) => active = new UIDocument(document);

        public void Dispose() { }
    }

    public partial class UIControlledApplication
    {
        /// <summary>Made by the host before it calls OnStartup of the external applications.</summary>
        public UIControlledApplication(Application application, AddInId addInId)
        {
            ControlledApplication = new ControlledApplication(application);
            ActiveAddInId = addInId;
        }

        public ControlledApplication ControlledApplication { get; }
        public AddInId ActiveAddInId { get; set; }

        public event EventHandler<Events.ViewActivatedEventArgs> ViewActivated
        {
            add => UIDocument.ViewActivated += value;
            remove => UIDocument.ViewActivated -= value;
        }
    }

    public partial class UIDocument : IDisposable
    {
        internal static event EventHandler<Events.ViewActivatedEventArgs> ViewActivated;
        private static readonly Dictionary<Document, List<ElementId>> openViews = new Dictionary<Document, List<ElementId>>();

        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(this);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public Application Application => Document.Application;

        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                View previous = Document.ActiveView;
                Document.activeViewId = value.Id;
                List<ElementId> open = OpenViews();
                if (!open.Contains(value.Id))
                {
                    open.Add(value.Id);
                }
                ViewActivated?.Invoke(this, new Events.ViewActivatedEventArgs(Document, value, previous));
            }
        }

        private List<ElementId> OpenViews()
        {
            if (!openViews.TryGetValue(Document, out List<ElementId> list))
            {
                list = openViews[Document] = new List<ElementId>();
                if (Document.ActiveView != null)
                {
                    list.Add(Document.ActiveView.Id);
                }
            }
            return list;
        }

        /// <summary>
        /// The body is empty, so nothing is redrawn. In Revit this call redraws the active view at
        /// once.
        /// </summary>
        public void RefreshActiveView() { }

        /// <summary>
        /// The view changes at once here, and ViewActivated is raised inside this call. Revit's
        /// RequestViewChange only queues the change, which takes effect after the current API call
        /// returns.
        /// </summary>
        public void RequestViewChange(View view) => ActiveView = view;

        public IList<UIView> GetOpenUIViews() => OpenViews().Select(id => new UIView(this, id)).ToList();

        internal void CloseView(ElementId id) => OpenViews().Remove(id);

        public void Dispose() { }
    }

    public partial class UIView : IDisposable
    {
        private readonly UIDocument owner;

        internal UIView(UIDocument owner, ElementId viewId) { this.owner = owner; ViewId = viewId; }

        public ElementId ViewId { get; }

        public void Close()
        {
            if (owner.GetOpenUIViews().Count <= 1)
            {
                throw new Exceptions.InvalidOperationException("The last open view cannot be closed.");
            }
            owner.CloseView(ViewId);
        }

        public void Dispose() { }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public partial class ViewActivatedEventArgs : Autodesk.Revit.DB.Events.RevitAPIEventArgs
    {
        /// <summary>
        /// The current and previous views are dropped, so these arguments carry only the document.
        /// Revit's ViewActivatedEventArgs also exposes them as CurrentActiveView and
        /// PreviousActiveView.
        /// </summary>
        internal ViewActivatedEventArgs(Document document, View current, View previous)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class ElementSet : APIObject, System.Collections.IEnumerable
    {
        private readonly List<Element> items = new List<Element>();

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Insert(Element element) { if (items.Contains(element)) return false; items.Add(element); return true; }
        public bool Contains(Element element) => items.Contains(element);
        public System.Collections.IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
