namespace zenretra.Localizations
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the texts in Strings.resx.
    /// </summary>
    internal class Strings
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("zenretra.Localizations.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Caution => ResourceManager.GetString("Caution", Culture);

        internal static string Error => ResourceManager.GetString("Error", Culture);

        internal static string UpdateCancel => ResourceManager.GetString("UpdateCancel", Culture);
    }
}
