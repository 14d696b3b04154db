// Stand-in for Revit's Autodesk.Revit.ApplicationServices.Application and ControlledApplication:
// the session a host creates, with its open documents, file open/new, and the document events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application : IDisposable
    {
        internal readonly List<Document> documents = new List<Document>();

        /// <summary>Made by the host (or by tests): one per session.</summary>
        public Application()
        {
            Create = new Creation.Application();
        }

        public Creation.Application Create { get; }
        /// <summary>
        /// These are fixed values in this stub, while Revit reports the version, name and build of
        /// the product that is running.
        /// </summary>
        public string VersionNumber => "2020";
        public string VersionName => "Revit API stand-in 2020";
        public string VersionBuild => "20200101_0000(x64)";
        public string Username { get; set; } = Environment.UserName;
        public double ShortCurveTolerance => Line.ShortCurveTolerance;
        public DocumentSet Documents => new DocumentSet(documents);

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        /// <summary>Opens a stand-in file (.rvt/.rfa/.rte/.rft) as a document of the session.</summary>
        public Document OpenDocumentFile(string modelPathName)
        {
            Document doc = Model.StandInFile.Load(this, modelPathName);
            doc.PathName = modelPathName;
            doc.Title = Path.GetFileNameWithoutExtension(modelPathName);
            documents.Add(doc);
            RaiseDocumentOpened(doc);
            return doc;
        }

        /// <summary>A new family document from a family template stand-in file (.rft).</summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            Document doc = Model.StandInFile.Load(this, templateFileName);
            doc.IsFamilyDocument = true;
            doc.Title = "Family1";
            documents.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCreatedEventArgs(doc));
            return doc;
        }

        /// <summary>Host hook: announce a document the host opened (OpenDocumentFile raises it itself).</summary>
        public void RaiseDocumentOpened(Document document) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));

        internal void RaiseDocumentClosing(Document document) => DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

        public void Dispose() { }
    }

    /// <summary>The application as an external application sees it during start-up: the same session and events.</summary>
    public partial class ControlledApplication
    {
        internal ControlledApplication(Application application) { Application = application; }

        internal Application Application { get; }
        public string VersionNumber => Application.VersionNumber;
        public string VersionName => Application.VersionName;
        public string VersionBuild => Application.VersionBuild;

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => Application.DocumentOpened += value; remove => Application.DocumentOpened -= value; }
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated { add => Application.DocumentCreated += value; remove => Application.DocumentCreated -= value; }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => Application.DocumentChanged += value; remove => Application.DocumentChanged -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => Application.DocumentClosing += value; remove => Application.DocumentClosing -= value; }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class DocumentSet : APIObject, IEnumerable
    {
        private readonly List<Document> items;

        internal DocumentSet(IEnumerable<Document> documents) { items = documents.ToList(); }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Contains(Document document) => items.Contains(document);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class RevitAPIEventArgs : EventArgs
    {
    }

    public partial class RevitAPIPostDocEventArgs : RevitAPIEventArgs
    {
        internal RevitAPIPostDocEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public partial class RevitAPIPreDocEventArgs : RevitAPIEventArgs
    {
        internal RevitAPIPreDocEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public partial class DocumentOpenedEventArgs : RevitAPIPostDocEventArgs
    {
        internal DocumentOpenedEventArgs(Document document) : base(document) { }
    }

    public partial class DocumentCreatedEventArgs : RevitAPIPostDocEventArgs
    {
        internal DocumentCreatedEventArgs(Document document) : base(document) { }
    }

    public partial class DocumentClosingEventArgs : RevitAPIPreDocEventArgs
    {
        internal DocumentClosingEventArgs(Document document) : base(document) { }
    }

    public partial class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document document;
        private readonly ICollection<ElementId> added, modified;
        private readonly IList<string> names;

        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, IList<string> names)
        {
            this.document = document; this.added = added; this.modified = modified; this.names = names;
        }

        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
        public IList<string> GetTransactionNames() => names;
    }
}
