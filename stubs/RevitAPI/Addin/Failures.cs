// Stand-in for Revit's failure handling as the add-in (TalriTor) uses it: a transaction's
// failures preprocessor and the accessor it gets. The stand-in raises no failures, so a preprocessor
// set on a transaction is never called.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FailureProcessingResult
    {
        Continue = 0,
    }

    public enum FailureSeverity
    {
        None = 0,
        Warning = 1,
        Error = 2,
    }

    public partial interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public partial class FailureDefinitionId : System.IEquatable<FailureDefinitionId>
    {
        public FailureDefinitionId(System.Guid guid) { Guid = guid; }
        public System.Guid Guid { get; }
        public bool Equals(FailureDefinitionId other) => other is object && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as FailureDefinitionId);
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public static partial class BuiltInFailures
    {
        public static partial class InaccurateFailures
        {
            public static FailureDefinitionId InaccurateLine { get; } = new FailureDefinitionId(new System.Guid("1c7c2b1b-4a5e-4d1f-9c1e-6a0b3c2d1e01"));
        }
    }

    public partial class FailureMessageAccessor : APIObject
    {
        private readonly FailureDefinitionId id;
        private readonly FailureSeverity severity;

        public FailureMessageAccessor(FailureDefinitionId id, FailureSeverity severity) { this.id = id; this.severity = severity; }

        public FailureDefinitionId GetFailureDefinitionId() => id;
        public FailureSeverity GetSeverity() => severity;
    }

    public partial class FailuresAccessor : APIObject
    {
        private readonly List<FailureMessageAccessor> messages = new List<FailureMessageAccessor>();

        public FailuresAccessor(Document document) { Document = document; }

        public Document Document { get; }

        public IList<FailureMessageAccessor> GetFailureMessages() => messages.ToList();

        public void DeleteWarning(FailureMessageAccessor message)
        {
            if (message.GetSeverity() != FailureSeverity.Warning)
            {
                throw new Exceptions.ArgumentException("The failure is not a warning.");
            }
            messages.Remove(message);
        }
    }

    public partial class FailureHandlingOptions
    {
        /// <summary>
        /// The preprocessor is dropped rather than kept, unlike Revit, which holds it on the
        /// options and runs it when the transaction meets failures.
        /// </summary>
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) => this;
    }
}
