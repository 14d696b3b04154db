using System.IO;
using System.Linq;
using TalriTor.Common.Objects;

namespace TalriTor.Catalogues.Objects
{
    /// <summary>
    /// CAD detail of the catalogue: File is the .dwg (relative to FilesDir), Name becomes the
    /// detail family's name.
    /// </summary>
    public class Detail : BaseProduct
    {
        /// <summary>
        /// The name with the characters a file name can't hold replaced by '_'; it is used both as
        /// the .rfa file name and as the family name.
        /// </summary>
        public string GetName()
        {
            char[] invalid = System.IO.Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(Name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
