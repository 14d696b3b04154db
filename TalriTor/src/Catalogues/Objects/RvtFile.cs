using System.Xml.Serialization;

namespace TalriTor.Catalogues.Objects
{
    /// <summary>
    /// A .rvt file of a sandwich package that holds appearances or fill patterns of its layers;
    /// layer items name it by Id. File is relative to FilesDir.
    /// </summary>
    public class RvtFile
    {
        [XmlAttribute]
        public int Id { get; set; }
        public string File { get; set; }
        public RvtFileType Type { get; set; }

        public string GetFile()
        {
            return Common.Settings.Instance.FilesDir + File;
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
