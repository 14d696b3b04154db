using System;
using System.IO;
using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
    /// <summary>
    /// Base of the catalogue objects read from a package's XML. File is a name relative to
    /// FilesDir; XmlFile is the package XML the object was read from (set by XmlParser).
    /// </summary>
    public class XmlObject : IDisposable
    {
        public string Name { get; set; }
        public string File { get; set; }
        public string Guid { get; set; }

        [XmlIgnore]
        public string XmlFile { get; set; }

        public virtual string GetFile()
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

        public void DeleteXmlFile()
        {
            if (!string.IsNullOrEmpty(XmlFile) && System.IO.File.Exists(XmlFile))
            {
                System.IO.File.Delete(XmlFile);
            }
        }

        protected virtual void DoDispose()
        {
        }

        public void Dispose()
        {
            DoDispose();
        }
    }
}
