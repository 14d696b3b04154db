/*
 * Describes a layered product with its layers, type, attached Revit files and user data.
 * GetFileById returns the first file with the given id, or null if there is none.
 */
using System.Linq;
using torderel.Model.Revit.UserData;
using System.Collections.Generic;
using TalriTor.Catalogues.Objects;

namespace TalriTor.Common.Objects
{
    public class Sandwich: BaseProduct
    {
        public List<Layer> Layers { get; set; }
        public SandwichType SandwichType { get; set; }
        public List<RvtFile> Files { get; set; }
        public SolveRiaUserData SolveRiaUserData { get; set; }
        public RvtFile GetFileById(int id)
        {
            return Files.Where(x => x.Id == id).FirstOrDefault();
        }
        protected override void DoDispose()
        {
            // Layers and Files must both be non-null, and every layer needs a Material, or
            // disposal throws partway. Materials are disposed and files deleted before both lists
            // are emptied.
            foreach (var layer in Layers)
            {
                layer.Material.Dispose();
            }
            Layers.Clear();
            foreach (var rvtFile in Files)
            {
                rvtFile.DeleteFile();
            }
            Files.Clear();

            base.DoDispose();
        }
    }
}
