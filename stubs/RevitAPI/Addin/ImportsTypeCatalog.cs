// Stands in for Revit's type catalogues: a family file "X.rfa" with "X.txt" beside it loads one
// symbol per catalogue row (named by its first cell) in place of the family's own type. The first line
// names the columns as "Name##KIND##UNIT" (lengths in MILLIMETERS, CENTIMETERS, METERS, FEET or INCHES
// become feet); rows set the family parameters of those names. Read in the ANSI code page.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public partial class Family
    {
        internal void LoadTypeCatalog(string familyFile)
        {
            string txt = Path.ChangeExtension(familyFile, ".txt");
            if (!File.Exists(txt))
            {
                return;
            }
            string[] lines = File.ReadAllLines(txt, Encoding.Default);
            if (lines.Length < 2)
            {
                return;
            }
            string[] columns = lines[0].Split(',');
            FamilySymbol own = Document.AllElements.OfType<FamilySymbol>().FirstOrDefault(s => s.familyId == Id && s.Name == Name);
            foreach (string line in lines.Skip(1))
            {
                string[] cells = Regex.Matches(line, "(?:^|,)(\"[^\"]*\"|[^,]*)").Cast<Match>().Select(m => m.Groups[1].Value.Trim('"')).ToArray();
                if (cells.Length == 0 || cells[0].Length == 0)
                {
                    continue;
                }
                FamilySymbol symbol = Document.AllElements.OfType<FamilySymbol>().FirstOrDefault(s => s.familyId == Id && s.Name == cells[0]);
                if (symbol == null)
                {
                    symbol = Document.AddElement(new FamilySymbol { familyId = Id });
                    symbol.Name = cells[0];
                    symbol.categoryId = categoryId;
                    if (own != null)
                    {
                        symbol.parameters.AddRange(own.parameters.Where(p => p.Definition is InternalDefinition d && d.BuiltInParameter == BuiltInParameter.INVALID)
                            .Select(p => new Parameter(symbol, p.Definition, p.StorageType, p.value)));
                    }
                }
                for (int i = 1; i < columns.Length && i < cells.Length; i++)
                {
                    string[] column = columns[i].Split(new[] { "##" }, StringSplitOptions.None);
                    Parameter parameter = symbol.parameters.FirstOrDefault(p => p.Definition.Name == column[0]);
                    if (parameter == null || cells[i].Length == 0)
                    {
                        continue;
                    }
                    if (parameter.StorageType == StorageType.String)
                    {
                        parameter.value = cells[i];
                        continue;
                    }
                    double value = double.Parse(cells[i], CultureInfo.InvariantCulture);
                    string unit = column.Length > 2 ? column[2].ToUpperInvariant() : "";
                    // Only these four units are converted; any other unit, such as DEGREES for an
                    // angle, is stored as written here, whereas Revit converts it to its internal
                    // unit (radians for angles).
                    value /= unit == "MILLIMETERS" ? 304.8 : unit == "CENTIMETERS" ? 30.48 : unit == "METERS" ? 0.3048 : unit == "INCHES" ? 12.0 : 1.0;
                    parameter.value = parameter.StorageType == StorageType.Integer ? (object)(int)Math.Round(value) : value;
                }
            }
            if (own != null && !Document.AllElements.OfType<FamilyInstance>().Any(x => x.typeId == own.Id))
            {
                Document.Delete(own.Id);
            }
        }
    }
}
