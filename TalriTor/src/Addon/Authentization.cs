namespace TalriTor.Addon
{
    /// <summary>
    /// Result codes of the proxy credentials callback.
    /// </summary>
    public enum Authentization
    {
        OK = 0,
        Cancel = -1
    }
}
