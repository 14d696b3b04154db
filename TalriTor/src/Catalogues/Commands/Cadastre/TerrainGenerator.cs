/*
 * Builds a Revit topography surface from a text file of comma-separated x,y,z values. Each line is
 * converted from meters to feet, then rotated about the vertical axis by the negative of the
 * project position angle. All points are read inside a single transaction, because ToList forces
 * the lazy reader there. If reading or parsing throws, Commit is never reached and the transaction
 * is disposed without being committed. Dispose does nothing; IDisposable only lets callers wrap
 * the generator in a using block.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using TalriTor.Properties;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TalriTor.Catalogues.Commands.Cadastre
{
    public class TerrainGenerator : IDisposable
    {
        private Document doc;

        public TerrainGenerator(Document doc)
        {
            this.doc = doc;
        }

        public void Generate(string fileName)
        {
            // Reads the project position at the internal origin; its Angle sets the rotation
            // applied to every point.
            ProjectPosition projectPosition = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
            double projectNorth = projectPosition.Angle;
            Transform transformation = Transform.CreateRotation(XYZ.BasisZ, -projectNorth);

            using (Transaction createSurface = new Transaction(doc))
            {
                createSurface.Start("BT Generating of Topography Surface");
                // ToList reads the whole file before Create runs, so a bad line fails before any
                // surface is made.
                var points = GetPointsFromFile(fileName, transformation).ToList();
                Autodesk.Revit.DB.Architecture.TopographySurface.Create(doc, points);
                createSurface.Commit();
            }
        }

        private System.Collections.Generic.IEnumerable<XYZ> GetPointsFromFile(string file, Transform transformation)
        {
            foreach (string line in File.ReadLines(file))
            {
                // Only truly empty lines are skipped; a line of spaces reaches the parsing and
                // fails there.
                if (string.IsNullOrEmpty(line)) continue;
                // Each line needs at least three fields, e.g. "10,20,5"; extra fields are ignored,
                // and fewer than three throw when indexed.
                string[] coordinates = line.Split(',');
                // Values are scaled by the meters-to-feet helper first, then rotated about the Z
                // axis through the origin, so heights keep their value.
                yield return transformation.OfPoint(new XYZ(
                    TalriTor.Common.Utils.ConvertMetersToFeet(Convert.ToDouble(coordinates[0], CultureInfo.InvariantCulture)),
                    TalriTor.Common.Utils.ConvertMetersToFeet(Convert.ToDouble(coordinates[1], CultureInfo.InvariantCulture)),
                    TalriTor.Common.Utils.ConvertMetersToFeet(Convert.ToDouble(coordinates[2], CultureInfo.InvariantCulture))
                    ));
            }
        }

        /// <summary>
        /// No resources are held, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
