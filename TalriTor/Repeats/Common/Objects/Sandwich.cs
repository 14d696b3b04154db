/*
 * A layered product built on BaseProduct, with its layers, Revit files and user data. Disposing it
 * disposes the material of every layer and deletes every file, then empties both lists before base
 * disposal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using torderel.Model.Revit.UserData;
using TalriTor.Catalogues.Objects;

namespace TalriTor.Common.Objects
{
    public class Sandwich : BaseProduct
    {
        private List<Layer> layers;
        private SandwichType sandwichType;
        private List<RvtFile> files;
        private SolveRiaUserData _solveRiaUserData;

        public List<Layer> Layers
        {
            get { return layers; }
            set { layers = value; }
        }
        public SandwichType SandwichType
        {
            get { return sandwichType; }
            set { sandwichType = value; }
        }

        public List<RvtFile> Files
        {
            get { return files; }
            set { files = value; }
        }

        public SolveRiaUserData SolveRiaUserData
        {
            get { return _solveRiaUserData; }
            set { _solveRiaUserData = value; }
        }

        /// <summary>
        /// Returns the first file with a matching Id, or null if none matches.
        /// </summary>
        public RvtFile GetFileById(int id)
        {
            return Files
                .Where(x => x.Id == id)
                .FirstOrDefault();
        }

        /// <summary>
        /// Both Layers and Files are walked directly, so both lists must be set when dispose runs.
        /// </summary>
        protected override void DoDispose()
        {
            foreach (Layer layer in Layers)
            {
                layer.Material.Dispose();
            }
            // The lists are cleared after their items are released, so a second dispose finds
            // nothing left to release.
            Layers.Clear();

            foreach (RvtFile file in Files)
            {
                file.DeleteFile();
            }
            Files.Clear();

            base.DoDispose();
        }
    }
}
