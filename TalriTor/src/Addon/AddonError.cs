namespace TalriTor.Addon
{
    /// <summary>
    /// Result codes the add-in hands to the core's completion callbacks.
    /// </summary>
    public enum AddonError
    {
        None = 0,
        Invalid_format = -5,
        Not_supported = -10
    }
}
