using torderel.Model.ExternalComputer;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace torderel.ViewModel
{
    /// <summary>
    /// Runs the anchor engine for the window and gives it its choices: cities with their wind area,
    /// wind areas and terrain categories, all read from the module's data file.
    /// </summary>
    public class AnchorCalculationViewModel : BaseViewModel
    {
        private const int REPORT_LENGTH = 1 << 20;
        private XElement data;

        public AnchorCalculationViewModel()
        {
            try
            {
                data = XElement.Load(AnchorSettings.Instance.DataFile);
            }
            catch (Exception)
            {
                data = new XElement("AnchorData");
            }
        }

        /// <summary>
        /// Result xml of the engine; an engine error throws with its message.
        /// </summary>
        public string ComputeAnchors(string inputXml, string standardCode)
        {
            StringBuilder output = new StringBuilder(inputXml.Length * 5);
            Compute(inputXml, standardCode, output, new byte[1000], false);
            return output.ToString();
        }

        /// <summary>
        /// Writes the engine's report to a text file, opens it and returns its path.
        /// </summary>
        public string GenerateReport(string inputXml, string standardCode)
        {
            byte[] report = new byte[REPORT_LENGTH];
            Compute(inputXml, standardCode, new StringBuilder(inputXml.Length * 5), report, true);
            string fileName = Path.Combine(Path.GetTempPath(), string.Format("anchor-report-{0:yyyyMMdd-HHmmss}.txt", DateTime.Now));
            File.WriteAllText(fileName, Encoding.UTF8.GetString(report, 0, Array.IndexOf(report, (byte)0)), Encoding.UTF8);
            OpenFile(fileName);
            return fileName;
        }

        private void Compute(string inputXml, string standardCode, StringBuilder output, byte[] report, bool withReport)
        {
            AnchorComputer.AC_Init(null, null);
            AnchorComputer.AC_SetLanguage(App.Lang);
            AnchorComputer.AC_SetRegion(App.Region);
            AnchorComputer.AC_SetStandardByCode(standardCode);
            AnchorComputer.AC_SetComputationReportEnabled(withReport, -1);
            int result = AnchorComputer.AC_Compute(Encoding.UTF8.GetBytes(inputXml), output, (uint)output.Capacity, report, (uint)report.Length);
            AnchorComputer.AC_Cleanup();
            if (result != (int)AnchorComputer.AC_ErrorCodes.ERR_SUCCESS)
            {
                string key = ((AnchorComputer.AC_ErrorCodes)result).ToString();
                throw new Exception(Strings.TryGetValue(key, out string message) ? message : key);
            }
        }

        /// <summary>
        /// Cities of App.Region (CZ when the region has none).
        /// </summary>
        public ObservableCollection<string> GetCities()
        {
            return new ObservableCollection<string>(Cities().Select(x => (string)x.Attribute("name")));
        }

        /// <summary>
        /// Wind area of the city, 1 = I ... 5 = V.
        /// </summary>
        public int GetWindArea(int cityIndex)
        {
            return (int)Cities().ElementAt(cityIndex).Attribute("area");
        }

        public ObservableCollection<string> GetWinds()
        {
            return new ObservableCollection<string>(Localized("WindAreas").Elements("Area").Select(x => x.Value));
        }

        /// <summary>
        /// Terrain categories 0 to IV; the list index is the category.
        /// </summary>
        public ObservableCollection<string> GetTerrains()
        {
            return new ObservableCollection<string>(Localized("Terrains").Elements("Terrain").Select(x => (string)x.Attribute("name")));
        }

        public string GetTerrainDescription(int terrainIndex)
        {
            return (string)Localized("Terrains").Elements("Terrain").ElementAt(terrainIndex).Attribute("description");
        }

        private XElement[] Cities()
        {
            XElement cities = data.Elements("Cities").FirstOrDefault(x => (string)x.Attribute("region") == App.Region)
                ?? data.Elements("Cities").First(x => (string)x.Attribute("region") == "CZ");
            return cities.Elements("City").ToArray();
        }

        /// <summary>
        /// The list in App.Lang, else the English one.
        /// </summary>
        private XElement Localized(string name)
        {
            return data.Elements(name).FirstOrDefault(x => (string)x.Attribute("lang") == App.Lang)
                ?? data.Elements(name).First(x => (string)x.Attribute("lang") == "en");
        }
    }
}
