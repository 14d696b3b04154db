// Stand-in for Revit's dynamic model update: UpdaterRegistry, IUpdater, UpdaterId, AddInId, ChangeType,
// UpdaterData, and the element filters triggers use. Updaters run inside Transaction.Commit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class AddInId : IEquatable<AddInId>
    {
        public AddInId(Guid val) { Guid = val; }
        public Guid Guid { get; }
        public bool Equals(AddInId other) => other != null && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as AddInId);
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public partial class UpdaterId : IEquatable<UpdaterId>
    {
        public UpdaterId(AddInId addInId, Guid updaterGuid) { AddInId = addInId; Guid = updaterGuid; }
        public AddInId AddInId { get; }
        public Guid Guid { get; }
        public bool Equals(UpdaterId other) => other != null && other.Guid == Guid && Equals(other.AddInId, AddInId);
        public override bool Equals(object obj) => Equals(obj as UpdaterId);
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public enum ChangePriority
    {
        GridsLevelsReferencePlanes = 0,
        Structure = 1,
        FloorsRoofsStructuralWalls = 2,
        DoorsOpeningsWindows = 3,
        Annotations = 7,
        Views = 11,
        Rendering = 12,
    }

    public partial interface IUpdater
    {
        void Execute(UpdaterData data);
        UpdaterId GetUpdaterId();
        ChangePriority GetChangePriority();
        string GetUpdaterName();
        string GetAdditionalInformation();
    }

    public partial class ChangeType : APIObject
    {
        internal enum Kind { Any, Addition, Deletion, Geometry, Parameter }

        internal ChangeType(Kind kind, ElementId parameterId) { ChangeKind = kind; ParameterId = parameterId; }

        internal Kind ChangeKind { get; }
        internal ElementId ParameterId { get; }

        private ChangeType[] parts;

        /// <summary>Does a recorded change (addition, deletion, or a modification of kind 'change') match this trigger type?</summary>
        internal bool Matches(Kind what, ChangeType change)
        {
            if (parts != null)
            {
                return parts.Any(p => p.Matches(what, change));
            }
            switch (ChangeKind)
            {
                case Kind.Any: return what != Kind.Deletion;
                case Kind.Addition: return what == Kind.Addition;
                case Kind.Deletion: return what == Kind.Deletion;
                case Kind.Geometry: return what == Kind.Any && change?.ChangeKind == Kind.Geometry;
                default: return what == Kind.Any && change?.ChangeKind == Kind.Parameter && change.ParameterId == ParameterId;
            }
        }
    }

    public partial class UpdaterData : APIObject
    {
        private readonly Document document;
        private readonly Dictionary<ElementId, List<ChangeType.Kind>> triggered;

        internal UpdaterData(Document document, List<ElementId> added, List<ElementId> modified, Dictionary<ElementId, List<ChangeType.Kind>> triggered)
        {
            this.document = document;
            Added = added; Modified = modified;
            this.triggered = triggered;
        }

        private List<ElementId> Added { get; }
        private List<ElementId> Modified { get; }

        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => Added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => Modified.ToList();
    }

    /// <summary>Registered updaters with their triggers; Commit asks it to run the ones that apply.</summary>
    public static partial class UpdaterRegistry
    {
        private class Registration
        {
            public IUpdater Updater;
            public Document Document;
            public readonly List<Tuple<Document, ElementFilter, ChangeType>> Triggers = new List<Tuple<Document, ElementFilter, ChangeType>>();
        }

        private static readonly List<Registration> registrations = new List<Registration>();

        private static Registration Find(UpdaterId id) => registrations.FirstOrDefault(r => r.Updater.GetUpdaterId().Equals(id));

        public static void RegisterUpdater(IUpdater updater) => RegisterUpdater(updater, null, false);
        /// <summary>
        /// The stub ignores isOptional and has no optional updaters. Revit records the flag and
        /// uses it when the updater's add-in is missing.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, bool isOptional) => RegisterUpdater(updater, null, isOptional);
        public static void RegisterUpdater(IUpdater updater, Document document) => RegisterUpdater(updater, document, false);

        public static void RegisterUpdater(IUpdater updater, Document document, bool isOptional)
        {
            if (Find(updater.GetUpdaterId()) != null)
            {
                throw new Exceptions.ArgumentException("The updater is already registered.");
            }
            registrations.Add(new Registration { Updater = updater, Document = document });
        }

        public static bool IsUpdaterRegistered(UpdaterId id) => Find(id) != null;
        public static bool IsUpdaterRegistered(UpdaterId id, Document document) => Find(id) is Registration r && (r.Document == null || r.Document == document);

        public static void UnregisterUpdater(UpdaterId id) => registrations.Remove(Find(id) ?? throw new Exceptions.ArgumentException("The updater is not registered."));
        /// <summary>
        /// The stub ignores the document and removes the updater's whole registration. Revit
        /// removes it only for the given document.
        /// </summary>
        public static void UnregisterUpdater(UpdaterId id, Document document) => UnregisterUpdater(id);

        /// <summary>
        /// The stub has an empty body, so the call changes nothing. Revit updates the updater's
        /// optional flag.
        /// </summary>
        public static void SetIsUpdaterOptional(UpdaterId id, bool isOptional) { }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) => AddTrigger(id, null, filter, change);

        public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change)
        {
            Registration r = Find(id) ?? throw new Exceptions.ArgumentException("The updater is not registered.");
            r.Triggers.Add(Tuple.Create(document, filter, change));
        }

        /// <summary>Runs, in change-priority order, each updater with a trigger matching the transaction's changes.</summary>
        internal static void RunUpdaters(Document document, Transaction transaction)
        {
            foreach (Registration r in registrations.Where(x => x.Document == null || x.Document == document).OrderBy(x => x.Updater.GetChangePriority()).ToList())
            {
                List<ElementId> added = new List<ElementId>(), modified = new List<ElementId>(), deleted = new List<ElementId>();
                Dictionary<ElementId, List<ChangeType.Kind>> triggered = new Dictionary<ElementId, List<ChangeType.Kind>>();
                foreach (Tuple<Document, ElementFilter, ChangeType> t in r.Triggers.Where(x => x.Item1 == null || x.Item1 == document))
                {
                    Action<ElementId, ChangeType.Kind, ChangeType, List<ElementId>> check = (id, kind, change, list) =>
                    {
                        Element e = document.GetElement(id);
                        bool passes = kind == ChangeType.Kind.Deletion || (e != null && t.Item2.PassesFilter(e));
                        if (passes && t.Item3.Matches(kind, change))
                        {
                            if (!list.Contains(id)) list.Add(id);
                            if (!triggered.ContainsKey(id)) triggered[id] = new List<ChangeType.Kind>();
                            triggered[id].Add(change?.ChangeKind ?? kind);
                        }
                    };
                    foreach (ElementId id in transaction.added.ToList()) check(id, ChangeType.Kind.Addition, null, added);
                    foreach (ElementId id in transaction.deleted.ToList()) check(id, ChangeType.Kind.Deletion, null, deleted);
                    foreach (KeyValuePair<ElementId, List<ChangeType>> m in transaction.modified.ToList())
                    {
                        foreach (ChangeType change in m.Value.ToList()) check(m.Key, ChangeType.Kind.Any, change, modified);
                    }
                }
                if (added.Count + modified.Count + deleted.Count > 0)
                {
                    r.Updater.Execute(new UpdaterData(document, added, modified, triggered));
                }
            }
        }
    }
}
