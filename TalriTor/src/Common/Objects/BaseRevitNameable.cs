namespace TalriTor.Common.Objects
{
    /// <summary>
    /// An element kept in a catalogue .rvt file (appearance asset, fill pattern) under the name
    /// Placeholder, and renamed to Name when copied. RvtFile is the id of its file in a
    /// sandwich's Files; Id is set to the element id once it is in the target document.
    /// </summary>
    public class BaseRevitNameable
    {
        public string Name { get; set; }
        public string Placeholder { get; set; }
        public string File { get; set; }
        public int RvtFile { get; set; }
        public int Id { get; set; }

        public string GetFile()
        {
            return Settings.Instance.FilesDir + File;
        }

        public void DeleteFile()
        {
            if (!string.IsNullOrEmpty(File) && System.IO.File.Exists(GetFile()))
            {
                System.IO.File.Delete(GetFile());
            }
        }
    }
}
