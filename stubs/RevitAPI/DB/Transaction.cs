// Stand-in for Revit's Transaction: changes are recorded with their undo; RollBack really undoes
// them; Commit runs the updaters whose triggers match and then raises DocumentChanged.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Transaction : IDisposable
    {
        private readonly Document document;
        private readonly List<Action> undo = new List<Action>();
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions failureOptions = new FailureHandlingOptions();
        internal readonly List<ElementId> added = new List<ElementId>();
        internal readonly List<ElementId> deleted = new List<ElementId>();
        internal readonly Dictionary<ElementId, List<ChangeType>> modified = new Dictionary<ElementId, List<ChangeType>>();

        public Transaction(Document document) : this(document, null) { }

        public Transaction(Document document, string name)
        {
            this.document = document ?? throw new Exceptions.ArgumentNullException("document");
            Name = name;
        }

        public string Name { get; private set; }
        /// <summary>
        /// The stub returns true even after Dispose, while Revit reports false once the transaction
        /// object is disposed.
        /// </summary>
        public bool IsValidObject => true;

        public TransactionStatus Start() => Start(Name);

        public TransactionStatus Start(string transactionName)
        {
            if (status == TransactionStatus.Started)
            {
                throw new Exceptions.InvalidOperationException("The transaction has already been started.");
            }
            if (string.IsNullOrEmpty(transactionName))
            {
                throw new Exceptions.InvalidOperationException("The transaction has no name.");
            }
            if (document.openTransaction != null)
            {
                throw new Exceptions.InvalidOperationException("Another transaction is open in the document.");
            }
            Name = transactionName;
            undo.Clear(); added.Clear(); deleted.Clear(); modified.Clear();
            document.openTransaction = this;
            status = TransactionStatus.Started;
            return status;
        }

        internal void Record(Action action) => undo.Add(action);

        internal void MarkAdded(ElementId id) => added.Add(id);

        internal void MarkDeleted(ElementId id)
        {
            if (!added.Remove(id))
            {
                deleted.Add(id);
            }
            modified.Remove(id);
        }

        internal void MarkModified(ElementId id, bool geometry, ElementId parameterId)
        {
            if (added.Contains(id))
            {
                return;
            }
            if (!modified.TryGetValue(id, out List<ChangeType> kinds))
            {
                kinds = modified[id] = new List<ChangeType>();
            }
            kinds.Add(new ChangeType(geometry ? ChangeType.Kind.Geometry : parameterId != null ? ChangeType.Kind.Parameter : ChangeType.Kind.Any, parameterId));
        }

        public TransactionStatus Commit()
        {
            RequireStarted();
            UpdaterRegistry.RunUpdaters(document, this);
            document.openTransaction = null;
            status = TransactionStatus.Committed;
            if (undo.Count > 0)
            {
                document.IsModified = true;
                document.Application?.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(document, added.ToList(), modified.Keys.ToList(), new List<string> { Name }));
            }
            return status;
        }

        public TransactionStatus RollBack()
        {
            RequireStarted();
            bool building = document.building;
            document.building = true;
            try
            {
                for (int i = undo.Count - 1; i >= 0; i--)
                {
                    undo[i]();
                }
            }
            finally
            {
                document.building = building;
            }
            undo.Clear();
            document.openTransaction = null;
            status = TransactionStatus.RolledBack;
            return status;
        }

        private void RequireStarted()
        {
            if (status != TransactionStatus.Started)
            {
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            }
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => failureOptions;
        /// <summary>
        /// The stub stores these options but never reads them, so Commit runs no failure handling.
        /// Revit applies them when processing failures at Commit.
        /// </summary>
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => failureOptions = options;

        /// <summary>An open transaction left undone is rolled back, as Revit does.</summary>
        public void Dispose()
        {
            if (status == TransactionStatus.Started)
            {
                RollBack();
            }
        }
    }

    public partial class FailureHandlingOptions : APIObject
    {
    }
}
