namespace MelroBex.Handlers
{
    // For internal use only. May be removed in future release.
    internal static class AttributeTypeMethods
    {
        /// <summary>
        /// Both directions are converted in native code through the enum's integer value.
        /// </summary>
        public static string AsString(this AttributeType type)
        {
            return SolveriaCommon.AttributeTypeToString((int)type);
        }

        public static AttributeType FromString(string type)
        {
            return (AttributeType)SolveriaCommon.AttributeTypeFromString(type);
        }
    }
}
