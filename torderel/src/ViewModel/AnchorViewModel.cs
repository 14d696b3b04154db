/*
 * View model for anchor calculation: it gathers wind, terrain, design method and sandwich choices,
 * then runs one of two commands. Both commands build a BuildingGeometry from Document, Application
 * and Walls, which must be set beforehand. They serialise it to XML and pass it to
 * AnchorCalculation. Generate computes anchors and places objects in the model, while ShowReport
 * only produces a report. Lookup lists come lazily from AnchorCalculation, and setters cascade: a
 * city sets the wind area, which toggles CanGenerate, and a sandwich rebuilds the schema list.
 */
using torderel.Model.Revit;
using torderel.View;
using torderel.ViewModel.Command;
using System.Windows.Input;
using Autodesk.Revit.UI;
using torderel.Model.Revit.UserData;
using torderel.ViewModel.HelperClass;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;

namespace torderel.ViewModel
{
    public class AnchorViewModel : BaseViewModel
    {
        /// <summary>
        /// Passed as the computation type to SetConditions and used as the fallback standard in
        /// GetCalculationStandard.
        /// </summary>
        private const string COMPUTATION_TYPE = "EN";

        public ICommand Generate { get; private set; }

        public ICommand ShowReport { get; private set; }

        public AnchorCalculationViewModel AnchorCalculation { get; private set; }

        /// <summary>
        /// Document, Application, UIDocument and Walls are read only by the commands.
        /// </summary>
        public Document Document { get; set; }

        public Autodesk.Revit.ApplicationServices.Application Application { get; set; }

        public UIDocument UIDocument { get; set; }

        public IEnumerable<Element> Walls { get; set; }

        public AnchorViewModel()
        {
            AnchorCalculation = new AnchorCalculationViewModel();

            // Order matters: faces, sandwich definitions and conditions are loaded before the XML
            // is taken. The computed results go back into the same geometry before any objects are
            // placed.
            Generate = new VoidCommand(
                () =>
                {
                    CloseWindow();
                    ProgressWindow progress = new ProgressWindow();
                    try
                    {
                        BuildingGeometry buildingGeometry = new BuildingGeometry(Document, Application, true);
                        buildingGeometry.LoadFaces(Walls);

                        buildingGeometry.LoadSandwichDefinitions(Sandwiches);
                        // TerrainHeight is divided by 1000 here. For example, an entered 250 is
                        // sent as 0.25.
                        buildingGeometry.SetConditions(
                            COMPUTATION_TYPE,
                            SelectedWindIndex,
                            SelectedTerrainIndex,
                            TerrainHeight / 1000,
                            0, 0, 0, 0);

                        string xmlString = buildingGeometry.GetXmlString();
                        string xmlStringResults = AnchorCalculation.ComputeAnchors(xmlString, GetCalculationStandard());
                        buildingGeometry.SetDataFromXmlString(xmlStringResults);

                        // Sandwich definitions are loaded a second time, after the computed
                        // results are applied and before objects are created.
                        buildingGeometry.LoadSandwichDefinitions(Sandwiches);
                        buildingGeometry.CreateAndPlaceEticsObjects(progress);

                        new ElementImporter().CopySchedule(Application, Document, UIDocument);
                    }
                    catch (Exception e)
                    {
                        // On any failure, the progress window is closed before the message is
                        // shown.
                        if (progress != null)
                        {
                            progress.Close();
                            progress = null;
                        }

                        ShowErrorMsg(e.Message);
                    }
                });

            // Prepares the geometry exactly as Generate does, but sends the input XML straight to
            // GenerateReport. It neither computes anchors, closes the window nor shows progress.
            ShowReport = new VoidCommand(
                () =>
                {
                    try
                    {
                        BuildingGeometry buildingGeometry = new BuildingGeometry(Document, Application, true);
                        buildingGeometry.LoadFaces(Walls);

                        buildingGeometry.LoadSandwichDefinitions(Sandwiches);
                        buildingGeometry.SetConditions(
                            COMPUTATION_TYPE,
                            SelectedWindIndex,
                            SelectedTerrainIndex,
                            TerrainHeight / 1000,
                            0, 0, 0, 0);

                        string xmlString = buildingGeometry.GetXmlString();
                        AnchorCalculation.GenerateReport(xmlString, GetCalculationStandard());
                    }
                    catch (Exception e)
                    {
                        ShowErrorMsg(e.Message);
                    }
                });

            // Setting CityEnabled re-applies the current city, which sets the wind area.
            // CanGenerate is assigned afterwards, so it starts true whatever that wind area was.
            CityEnabled = true;
            CanGenerate = true;
        }

        /// <summary>
        /// Maps App.Region and SelectedDesignMethod to a standard name. For example, AT with method
        /// 1 gives "ONORM EN". Any other region, or an index other than 0 or 1 under CZ or AT,
        /// falls through to "EN".
        /// </summary>
        protected string GetCalculationStandard()
        {
            switch (App.Region)
            {
                case "CZ":

                    switch (SelectedDesignMethod)
                    {
                        case 0:
                            return "CSN";

                        case 1:
                            return "CSN EN";
                    }

                    break;

                case "ES":
                    return "EN";

                case "AT":

                    switch (SelectedDesignMethod)
                    {
                        case 0:
                            return "ONORM";

                        case 1:
                            return "ONORM EN";
                    }

                    break;
            }

            return COMPUTATION_TYPE;
        }

        private bool windByCity;
        public bool WindByCity
        {
            get { return windByCity; }
            set
            {
                windByCity = value;
                RaisePropertyChangedEvent("WindByCity");
            }
        }

        private ObservableCollection<string> cities;
        /// <summary>
        /// The list is fetched from AnchorCalculation on first read only.
        /// </summary>
        public ObservableCollection<string> Cities
        {
            get
            {
                if (cities == null)
                {
                    cities = AnchorCalculation.GetCities();
                }
                return cities;
            }
            set
            {
                cities = value;
                RaisePropertyChangedEvent("Cities");
            }
        }

        private int selectedCityIndex;
        public int SelectedCityIndex
        {
            get { return selectedCityIndex; }
            // GetWindArea's result is reduced by one to give a list index, so area 3 selects index
            // 2. This also runs the wind-area check below.
            set
            {
                selectedCityIndex = value;
                SelectedWindIndex = AnchorCalculation.GetWindArea(selectedCityIndex) - 1;
                RaisePropertyChangedEvent("SelectedCityIndex");
            }
        }

        private ObservableCollection<string> windAreas;
        public ObservableCollection<string> WindAreas
        {
            get
            {
                if (windAreas == null)
                {
                    windAreas = AnchorCalculation.GetWinds();
                }
                return windAreas;
            }
            set
            {
                windAreas = value;
                RaisePropertyChangedEvent("WindAreas");
            }
        }

        private int selectedWindIndex;
        public int SelectedWindIndex
        {
            get { return selectedWindIndex; }
            set
            {
                selectedWindIndex = value;
                // Index 4, the fifth wind area, disables generation and shows a warning box every
                // time that value is assigned, including through a city selection.
                CanGenerate = selectedWindIndex != 4;
                if (!CanGenerate)
                {
                    MessageBox
                        .Show("Zjednodušený výpočet kotvení nelze provést pro V. větrovou oblast.",
                        "Upozornění", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                RaisePropertyChangedEvent("SelectedWindIndex");
            }
        }

        private ObservableCollection<string> terrainCategories;
        public ObservableCollection<string> TerrainCategories
        {
            get
            {
                // The field is filled before SelectedTerrainIndex is set to 0. That way, the
                // setter's read of TerrainCategories finds the list instead of loading it again.
                // The first read therefore also fills the description, image and number.
                if (terrainCategories == null)
                {
                    terrainCategories = AnchorCalculation.GetTerrains();
                    SelectedTerrainIndex = 0;
                }
                return terrainCategories;
            }
        }

        private int selectedTerrainIndex;
        public int SelectedTerrainIndex
        {
            get { return selectedTerrainIndex; }
            set
            {
                selectedTerrainIndex = value;
                TerrainDescription = AnchorCalculation.GetTerrainDescription(selectedTerrainIndex);
                int terrainCategoryNumber = GetTerrainCategoryNumber(selectedTerrainIndex);
                // Builds a relative pack-style resource path in this assembly. For example,
                // category 2 loads Resources/terrain_2.png, and TerrainNumber becomes "2.".
                TerrainImage = new BitmapImage(
                    new Uri(
                        string.Format("/{1};component/Resources/terrain_{0}.png", terrainCategoryNumber, typeof(AnchorViewModel).Assembly.GetName().Name),
                        UriKind.Relative));
                TerrainNumber = terrainCategoryNumber + ".";
                RaisePropertyChangedEvent("SelectedTerrainIndex");
            }
        }

        /// <summary>
        /// Takes the first run of digits in the category name at the selected index, so "Category
        /// 3" gives 3. A name with no digits returns terrainIndex instead.
        /// </summary>
        protected int GetTerrainCategoryNumber(int terrainIndex)
        {
            Match m = Regex.Match(TerrainCategories[selectedTerrainIndex], @"(\d+)");
            if (m.Success)
            {
                return int.Parse(m.Groups[1].Value);
            }
            return terrainIndex;
        }

        private string terrainDescription;
        public string TerrainDescription
        {
            get { return terrainDescription; }
            set
            {
                terrainDescription = value;
                RaisePropertyChangedEvent("TerrainDescription");
            }
        }

        private BitmapImage terrainImage;
        public BitmapImage TerrainImage
        {
            get { return terrainImage; }
            set
            {
                terrainImage = value;
                RaisePropertyChangedEvent("TerrainImage");
            }
        }

        private string terrainNumber;
        public string TerrainNumber
        {
            get { return terrainNumber; }
            set
            {
                terrainNumber = value;
                RaisePropertyChangedEvent("TerrainNumber");
            }
        }

        /// <summary>
        /// Stored as entered; the commands divide it by 1000.
        /// </summary>
        private double terrainHeight;
        public double TerrainHeight
        {
            get { return terrainHeight; }
            set
            {
                terrainHeight = value;
                RaisePropertyChangedEvent("TerrainHeight");
            }
        }

        private ObservableCollection<SandwichAnchorViewModel> sandwiches;
        public ObservableCollection<SandwichAnchorViewModel> Sandwiches
        {
            get { return sandwiches; }
            // A new collection selects its first sandwich only when nothing is selected yet and
            // the collection is not empty.
            set
            {
                sandwiches = value;
                RaisePropertyChangedEvent("Sandwiches");

                if (SelectedSandwich == null && sandwiches.Count > 0)
                {
                    SelectedSandwich = sandwiches.FirstOrDefault();
                }
            }
        }

        private SandwichAnchorViewModel selectedSandwich;
        public SandwichAnchorViewModel SelectedSandwich
        {
            get { return selectedSandwich; }
            // Every selection rebuilds Schemas from that sandwich's anchors.
            set
            {
                selectedSandwich = value;
                RaisePropertyChangedEvent("SelectedSandwich");
                UpdateSchemas(selectedSandwich);
            }
        }

        private bool cityEnabled;
        public bool CityEnabled
        {
            get { return cityEnabled; }
            // AreaEnabled always holds the opposite value. Re-enabling cities re-applies the
            // current city index, so the wind area follows the city again.
            set
            {
                cityEnabled = value;
                AreaEnabled = !cityEnabled;

                if (cityEnabled)
                {
                    SelectedCityIndex = selectedCityIndex;
                }

                RaisePropertyChangedEvent("CityEnabled");
            }
        }

        private bool areaEnabled;
        public bool AreaEnabled
        {
            get { return areaEnabled; }
            set
            {
                areaEnabled = value;
                RaisePropertyChangedEvent("AreaEnabled");
            }
        }

        private bool canGenerate;
        public bool CanGenerate
        {
            get { return canGenerate; }
            set
            {
                canGenerate = value;
                RaisePropertyChangedEvent("CanGenerate");
            }
        }

        private ObservableCollection<AnchorSchema> schemas;
        public ObservableCollection<AnchorSchema> Schemas
        {
            get { return schemas; }
            set
            {
                schemas = value;
                RaisePropertyChangedEvent("Schemas");
            }
        }

        /// <summary>
        /// Builds one schema per distinct Schema value, in order of first appearance. For example,
        /// anchors with schemas 1, 0, 1 give W, T.
        /// </summary>
        protected void UpdateSchemas(SandwichAnchorViewModel selectedSandwich)
        {
            IEnumerable<int> schemaIndexes = selectedSandwich.Anchors.Select(a => a.Schema).Distinct();

            ObservableCollection<AnchorSchema> newSchemas = new ObservableCollection<AnchorSchema>();
            foreach (int index in schemaIndexes)
            {
                newSchemas.Add(GetSchema(index));
            }

            Schemas = newSchemas;
        }

        /// <summary>
        /// Indexes 0 to 2 have fixed letters and names. Any other index gives a blank AnchorSchema,
        /// whose Index is 0.
        /// </summary>
        protected AnchorSchema GetSchema(int index)
        {
            switch (index)
            {
                case 0:
                    return new AnchorSchema() { Index = index, Character = 'T', Name = "T-schema" };

                case 1:
                    return new AnchorSchema() { Index = index, Character = 'W', Name = "W-schema" };

                case 2:
                    return new AnchorSchema() { Index = index, Character = 'P', Name = "In Plattenachse" };

                default:
                    return new AnchorSchema();
            }
        }

        private int selectedSchemaIndex;
        public int SelectedSchemaIndex
        {
            get { return selectedSchemaIndex; }
            set
            {
                selectedSchemaIndex = value;
                RaisePropertyChangedEvent("SelectedSchemaIndex");
            }
        }

        private AnchorSchema selectedSchema;
        public AnchorSchema SelectedSchema
        {
            get { return selectedSchema; }
            // Each selection refilters the selected sandwich's anchors to this schema.
            set
            {
                selectedSchema = value;
                RaisePropertyChangedEvent("SelectedSchema");
                UpdateAnchorFromSchema(selectedSchema);
            }
        }

        protected void UpdateAnchorFromSchema(AnchorSchema selectedSchema)
        {
            // Creates a new collection of the anchors whose Schema equals the schema's Index,
            // replacing the previous one.
            SelectedSandwich.SelectedAnchors = new ObservableCollection<Anchor>(
                SelectedSandwich.Anchors.Where(x => x.Schema == selectedSchema.Index));
        }

        private List<string> designMethods;
        /// <summary>
        /// Built once, per region, from the Strings table. The position of each entry is the index
        /// that GetCalculationStandard reads. CZ and AT have two entries, and ES and all other
        /// regions have one.
        /// </summary>
        public List<string> DesignMethods
        {
            get
            {
                if (designMethods == null)
                {
                    switch (App.Region)
                    {
                        case "CZ":
                            designMethods = new List<string>() {
                                Strings["STR_DESIGN_CSN"],
                                Strings["STR_DESIGN_CSN_EN"],
                            };
                            break;

                        case "ES":
                            designMethods = new List<string>() {
                                Strings["STR_DESIGN_ES"],
                            };
                            break;

                        case "AT":
                            designMethods = new List<string>() {
                                Strings["STR_DESIGN_AT"],
                                Strings["STR_DESIGN_AT_EN"],
                            };
                            break;

                        default:
                            designMethods = new List<string>() {
                                Strings["STR_DESIGN_METHOD"],
                            };
                            break;
                    }
                }

                return designMethods;
            }
        }

        private int selectedDesignMethod;
        /// <summary>
        /// Index into DesignMethods, read by GetCalculationStandard.
        /// </summary>
        public int SelectedDesignMethod
        {
            get { return selectedDesignMethod; }
            set
            {
                selectedDesignMethod = value;
                RaisePropertyChangedEvent("SelectedDesignMethod");
            }
        }
    }
}
