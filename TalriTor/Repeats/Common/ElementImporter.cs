using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using TalriTor.Visualization;
using MelroBex.UserData;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Linq.Expressions;
using TalriTor.Common.Failures;
using System.Text;
using TalriTor.Common.Objects;
using TalriTor.Properties;
using torderel.Model.Revit;
using System.Net;
using TalriTor.Catalogues.Objects;
using Newtonsoft.Json;
using TalriTor.FamilyCatalog;
using Color = Autodesk.Revit.DB.Color;
using Material = Autodesk.Revit.DB.Material;
using Parameter = Autodesk.Revit.DB.Parameter;
using View = Autodesk.Revit.DB.View;

namespace TalriTor.Common
{
    public class ElementImporter : IDisposable
    {
        UIApplication uiApp;
        InfoGenerator infoGenerator;
        double minThickness;
        ParameterImporter paramImporter;
        ParameterImporter ParameterImporter
        {
            get
            {
                // Created on first use and disposed in Dispose only if it was ever created.
                if (paramImporter == null) paramImporter = new ParameterImporter(uiApp, null);
                return paramImporter;
            }
        }

        public ElementImporter(UIApplication uiApp)
        {
            this.uiApp = uiApp;
            minThickness = 0.8;
            infoGenerator = new InfoGenerator();
        }

        #region universal

        /// <summary>
        /// Acts only when the element belongs to the file identified by fileId. An element already
        /// in the target under the same name is reused by its Id. Otherwise it is copied from the
        /// source, looked up by its Placeholder name if it has one. After the copy it is renamed to
        /// Name when the two differ.
        /// </summary>
        private void ImportItemFromFile<T>(Document sourceDoc, Document targetDoc, int fileId, BaseRevitNameable element) where T : Element
        {
            if (element != null && element.RvtFile == fileId)
            {
                var foundElement = FindElementByName<T>(targetDoc, element.Name);
                if (foundElement != null)
                {
                    element.Id = foundElement.Id.IntegerValue;
                }
                else
                {
                    var sourceElement = FindElementByName<T>(sourceDoc, element.Placeholder ?? element.Name);
                    if (sourceElement != null)
                    {
                        var newId = CopyElement(sourceDoc, targetDoc, sourceElement.Id);
                        element.Id = newId.IntegerValue;
                        if (element.Placeholder != null && element.Placeholder != element.Name)
                        {
                            using (var t = new Transaction(targetDoc))
                            {
                                t.Start("SolveRia - rename fill pattern");
                                targetDoc.GetElement(newId).Name = element.Name;
                                t.Commit();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only shared parameters are handled, each identified by its Guid. A missing definition is
        /// added to the project for the element's category, then the parameter is read again.
        /// Parameters that are still absent or read-only are skipped.
        /// </summary>
        private void SetParameters(Document targetDoc, BaseProduct product, ElementId newElementId)
        {
            using (var t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Adding Parameters");
                var newElement = targetDoc.GetElement(newElementId);

                foreach (var p in product.Parameters)
                {
                    if (p.IsShared)
                    {
                        var newParam = newElement.get_Parameter(new Guid(p.Guid));
                        if (newParam == null)
                        {
                            ParameterImporter.AddDefinitionToProject(targetDoc, newElement.Category,p.Name, p.Guid, 
                                string.Empty, p.ParameterType, p.IsInstance, (BuiltInParameterGroup)p.Group, p.IsIfc);

                            newParam = newElement.get_Parameter(new Guid(p.Guid));
                        }
                        if (newParam != null && !newParam.IsReadOnly)
                            SetParamValue(newParam, p.Value, p.Units);
                    }
                }

                t.Commit();
            }
        }

        /// <summary>
        /// Throws when the compound structure is invalid. The message has one line per failing
        /// layer index, giving that layer's material name and the error.
        /// </summary>
        private void IsSandwichValid(Document tempDoc, CompoundStructure structure)
        {
            IDictionary<int, CompoundStructureError> result;
            IDictionary<int, int> ints;
            if (!structure.IsValid(tempDoc, out result, out ints))
            {
                IList<CompoundStructureLayer> layers = structure.GetLayers();
                StringBuilder message = new StringBuilder();
                foreach (KeyValuePair<int, CompoundStructureError> item in result)
                {
                    message.AppendLine(string.Format("{0}: {1}", tempDoc.GetElement(layers[item.Key].MaterialId).Name, item.Value.ToString()));
                }
                throw new Exception(message.ToString());
            }
        }

        /// <summary>
        /// Writes a catalogue string into a parameter according to its storage type. Doubles accept
        /// a comma as the decimal separator, so "2,5" parses as 2.5. DUT_CUSTOM means the value is
        /// already in internal units and is stored unconverted. Any other unit code converts from
        /// that display unit, for example 250 with millimetres becomes about 0.8202 internal feet.
        /// Integer and ElementId values must be plain integers, or Convert throws.
        /// </summary>
        private void SetParamValue(Parameter rvtParam, string value, int units)
        {
            switch (rvtParam.StorageType)
            {
                case StorageType.Double:
                    DisplayUnitType unitType = (DisplayUnitType)units;
                    if(unitType == DisplayUnitType.DUT_CUSTOM)
                        rvtParam.Set(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture));
                    else
                        rvtParam.Set(UnitUtils.ConvertToInternalUnits(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture), unitType));
                    break;
                case StorageType.String:
                    rvtParam.Set(value);
                    break;
                case StorageType.Integer:
                    rvtParam.Set(Convert.ToInt32(value));
                    break;
                case StorageType.ElementId:
                    rvtParam.Set(new ElementId(Convert.ToInt32(value)));
                    break;
                case StorageType.None:
                    rvtParam.Set(value);
                    break;
                default:
                    rvtParam.Set(value);
                    break;
            }
        }

        /// <summary>
        /// Duplicate type names are resolved by TransferHandler, and no transform is applied. Runs
        /// in its own transaction on the target document.
        /// </summary>
        private ICollection<ElementId> CopyElements(Document sourceDoc, Document targetDoc, ICollection<ElementId> elements)
        {
            ICollection<ElementId> ids;

            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Elements transfer");
                var opts = new CopyPasteOptions();
                opts.SetDuplicateTypeNamesHandler(new TransferHandler());
                ids = ElementTransformUtils.CopyElements(sourceDoc, elements, targetDoc, null, opts);
                t.Commit();
            }

            return ids;
        }

        private ElementId CopyElement(Document sourceDoc, Document targetDoc, ElementId element)
        {
            ElementId id = ElementId.InvalidElementId;

            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Element transfer");
                var opts = new CopyPasteOptions();
                opts.SetDuplicateTypeNamesHandler(new TransferHandler());
                // Only the first id returned by the copy is kept.
                id = ElementTransformUtils.CopyElements(sourceDoc, new ElementId[] { element }, targetDoc, null, opts).FirstOrDefault();
                t.Commit();
            }

            return id;
        }
        /// <summary>
        /// Copies the material from its catalogue file when the project has none of that name.
        /// Otherwise it asks the user before updating manufacturer, URL, description, class and
        /// colour. The downloaded files are deleted in every case.
        /// </summary>
        public void ImportPalette(Common.Objects.Material material)
        {
            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportMaterial}... {material.Name}", 1);

            Document sourceDoc = null;
            Document targetDoc = uiApp.ActiveUIDocument.Document;
            var existingMat = FindElementByName<Material>(targetDoc, material.Name);

            try
            {
                if (existingMat == null)
                {
                    //import
                    var file = material.GetFile();
                    if (!File.Exists(file))
                        throw new Exception($"{LocalizedStrings.ErrProjectNotFound}:\n {file}");
                    sourceDoc = uiApp.Application.OpenDocumentFile(file);

                    var mat = FindElementByName<Material>(sourceDoc, material.Placeholder ?? material.Name);
                    if (mat == null)
                        throw new Exception($"{LocalizedStrings.ErrMaterialNotFound}:\n {material.Name}");

                    progress.Increment(1);

                    // The material and its appearance asset are renamed in the source document, so
                    // the copy arrives in the project under the catalogue name. The source is
                    // closed without saving, so the catalogue file keeps the placeholder name.
                    if (material.Placeholder != null)
                    {
                        using (Transaction t = new Transaction(sourceDoc))
                        {
                            t.Start("SolveRia - material rename");
                            mat.Name = material.Name;
                            var newAppearance = sourceDoc.GetElement(mat.AppearanceAssetId) as AppearanceAssetElement;
                            if (newAppearance != null)
                                newAppearance.Name = material.Name;
                            SetMaterialPaletteProperties(material, mat);
                            t.Commit();
                        }
                    }
                    var newId = CopyElement(sourceDoc, targetDoc, mat.Id);

                    // The progress form is closed before the dialog opens. CloseForm is also
                    // called again in finally, so repeated calls have to be tolerated.
                    if (progress != null)
                        progress.CloseForm();

                    if (newId != ElementId.InvalidElementId)
                        ShowInfoDialog(LocalizedStrings.MsgCreatedMaterial, material.Name);
                }
                else
                {
                    if (progress != null)
                        progress.CloseForm();
                    //ask for update
                    TaskDialogResult result = new TaskDialog(LocalizedStrings.Question)
                    {
                        MainInstruction = string.Format(LocalizedStrings.MsgMaterialExists, material.Name),
                        TitleAutoPrefix = false,
                        CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                    }.Show();

                    if (result == TaskDialogResult.Yes)
                    {
                        using (Transaction t = new Transaction(targetDoc))
                        {
                            t.Start("SolveRia - material parameters");
                            SetMaterialPaletteProperties(material, existingMat);
                            t.Commit();
                        }
                        ShowInfoDialog(LocalizedStrings.MsgUpdatedMaterial, material.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMsg(ex.Message);
            }
            finally
            {
                if (sourceDoc != null)
                    sourceDoc.Close(false);
                if (progress != null)
                    progress.CloseForm();
                // The downloaded catalogue files are removed whether the import succeeded, failed
                // or was declined.
                material.DeleteXmlFile();
                material.DeleteFile();
                App.mainApp.ShowCatalogue();
            }
        }

        private void SetMaterialPaletteProperties(Common.Objects.Material material, Material colorMat)
        {
            if (!string.IsNullOrEmpty(material.Manufacturer))
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(material.Manufacturer);
            if (!string.IsNullOrEmpty(material.Url))
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(material.Url);
            if (!string.IsNullOrEmpty(material.Description))
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(material.Description);
            if (!string.IsNullOrEmpty(material.Class))
            {
                colorMat.MaterialCategory = material.Class;
                colorMat.MaterialClass = material.Class;
            }
            if (material.Color != null)
                colorMat.Color = material.Color.GetRvtColor();
        }
        /// <summary>
        /// With sandwichDoc given, the material goes into that document instead of the active one.
        /// In that mode no progress form or dialogs are shown, an existing material is returned
        /// unchanged, and custom parameters are not set. Without sandwichDoc, the user is asked
        /// before an existing material is updated.
        /// </summary>
        public ElementId ImportMaterial(Common.Objects.Material material, Document sandwichDoc = null)
        {
            Document targetDoc = null;
            if (sandwichDoc == null)
                targetDoc = uiApp.ActiveUIDocument.Document;
            else
                targetDoc = sandwichDoc;
            Document appearanceDoc = null;
            Document cutFillDoc = null;
            Document surfaceFillDoc = null;
            ProgressForm progress = null;
            if (sandwichDoc == null)
                progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportMaterial}... {material.Name}", 3);
            Material importedMaterial = FindElementByName<Material>(targetDoc, material.Name);
            if (progress != null)
                progress.Increment(1);

            try
            {
                if (importedMaterial == null)
                {
                    ElementId newId = ElementId.InvalidElementId;

                    using (Transaction t = new Transaction(targetDoc))
                    {
                        t.Start("SolveRia - create material");
                        newId = Material.Create(targetDoc, material.Name);
                        t.Commit();
                    }

                    if (progress != null)
                        progress.Increment(1);

                    importedMaterial = targetDoc.GetElement(newId) as Material;
                    // Has to run after the creating transaction has committed, because it starts
                    // transactions of its own.
                    SetMaterialProperties(material, importedMaterial, targetDoc, ref appearanceDoc, ref cutFillDoc, ref surfaceFillDoc, sandwichDoc);

                    if (progress != null)
                        progress.Increment(1);

                    //add rvt file guid to material element
                    if (!string.IsNullOrEmpty(material.Guid))
                    {
                        // Only materials with a catalogue Guid get the info record.
                        infoGenerator.AddInfo(importedMaterial, material.Guid, targetDoc, "material");
                    }

                    //restore userdata
                    torderel.Model.Revit.UserDataStorage userDataStorage = new UserDataStorage(targetDoc);

                    if (material.UserData != null)
                    {
                        userDataStorage.WriteData(importedMaterial, material.UserData.ToString());
                    }

                    if (progress != null)
                        progress.CloseForm();

                    if (importedMaterial != null && sandwichDoc == null)
                    {
                        ShowInfoDialog(LocalizedStrings.MsgCreatedMaterial, material.Name);
                    }
                }
                else
                {
                    // In sandwich mode a material that already exists is reused without asking,
                    // and its properties are left as they are.
                    if (sandwichDoc == null)
                    {
                        if (progress != null)
                            progress.CloseForm();
                        //ask for update
                        TaskDialogResult result = new TaskDialog(LocalizedStrings.Question)
                        {
                            MainInstruction = LocalizedStrings.Get("MsgMaterialExists", material.Name),
                            TitleAutoPrefix = false,
                            CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                        }.Show();

                        if (result == TaskDialogResult.Yes)
                        {
                            SetMaterialProperties(material, importedMaterial, targetDoc, ref appearanceDoc, ref cutFillDoc, ref surfaceFillDoc, sandwichDoc);
                            ShowInfoDialog(LocalizedStrings.MsgUpdatedMaterial, material.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (progress != null)
                    progress.CloseForm();
                ShowErrorMsg(ex.Message);
            }
            finally
            {
                if (progress != null)
                    progress.CloseForm();
                if (appearanceDoc != null)
                    appearanceDoc.Close(false);
                if (cutFillDoc != null)
                    cutFillDoc.Close(false);
                // When the cut and surface patterns come from the same file, the code treats both
                // references as the same open document. That document is closed once, through
                // cutFillDoc, so it is not closed a second time here.
                if (surfaceFillDoc != null && (cutFillDoc == null || material.SurfacePattern.File != material.CutPattern.File))
                    surfaceFillDoc.Close(false);
                if (sandwichDoc == null)
                {
                    material.ClearMess();
                }
            }

            return importedMaterial != null ? importedMaterial.Id : ElementId.InvalidElementId;
        }

        /// <summary>
        /// Each pattern, appearance and property set is resolved or created first, each in its own
        /// transaction. Only then are they all assigned to the material inside one final
        /// transaction. An Id above zero means the element is already known in the target document
        /// and is used directly. Otherwise it is found by name or copied from its file. Any file
        /// opened on the way is handed back through the ref documents so the caller can close it.
        /// </summary>
        private void SetMaterialProperties(Common.Objects.Material material, Material importedMaterial, Document targetDoc, ref Document appearanceDoc, ref Document cutFillDoc, ref Document surfaceFillDoc, Document sandwichDoc = null)
        {
            var renderAppearanceId = ElementId.InvalidElementId;
            if (material.Appearance != null)
            {
                if (material.Appearance.Id > 0)
                    renderAppearanceId = new ElementId(material.Appearance.Id);
                else
                    renderAppearanceId = this.GetRenderAppearance(targetDoc, ref appearanceDoc, material.Appearance);
            }

            var cutFillPatternId = ElementId.InvalidElementId;
            if (material.CutPattern != null)
            {
                if (material.CutPattern.Id > 0)
                    cutFillPatternId = new ElementId(material.CutPattern.Id);
                else
                    cutFillPatternId = this.GetFillPattern(targetDoc, ref cutFillDoc, material.CutPattern);
            }

            var surfaceFillPatternId = ElementId.InvalidElementId;
            if (material.SurfacePattern != null)
            {
                if (material.SurfacePattern.Id > 0)
                    surfaceFillPatternId = new ElementId(material.SurfacePattern.Id);
                else
                    surfaceFillPatternId = this.GetFillPattern(targetDoc, ref surfaceFillDoc, material.SurfacePattern);
            }

            
            var thermalPropertiesElement = material.ThermalProperties != null ? this.GetThermalProperties(targetDoc, material.ThermalProperties, material) : null;
            var structuralPropertiesElement = material.StructuralProperties != null ? this.GetStructuralProperties(targetDoc, material.StructuralProperties, material) : null;

            if (material.UserData != null)
            {
                var psets = material.UserData.GetPropertySets();
                if (psets != null && psets.Count() > 0)
                {
                    ImportPsetProperties(targetDoc, importedMaterial, psets, true);
                }
            }

            // Custom parameters are set only outside sandwich mode and only when there are any.
            if (sandwichDoc == null && material.Parameters.Count > 0)
            {
                SetParameters(targetDoc, material, importedMaterial.Id);
            }

            // All collected ids are assigned together. An id still InvalidElementId leaves that
            // material setting unchanged.
            using (var trans = new Transaction(targetDoc))
            {
                trans.Start("SolveRia - setting up material parameters");
                if (renderAppearanceId != ElementId.InvalidElementId)
                    importedMaterial.AppearanceAssetId = renderAppearanceId;
                if (cutFillPatternId != ElementId.InvalidElementId)
                    importedMaterial.CutPatternId = cutFillPatternId;
                if (surfaceFillPatternId != ElementId.InvalidElementId)
                    importedMaterial.SurfacePatternId = surfaceFillPatternId;
                if (thermalPropertiesElement != null)  
                    importedMaterial.SetMaterialAspectByPropertySet(MaterialAspect.Thermal, thermalPropertiesElement.Id);
                if (structuralPropertiesElement != null)
                    importedMaterial.SetMaterialAspectByPropertySet(MaterialAspect.Structural, structuralPropertiesElement.Id);

                SetMaterialParameters(material, importedMaterial);
                if (material.BuildInParams != null)
                    SetBuildInParameters(importedMaterial, material.BuildInParams);
                trans.Commit();
            }
        }

        /// <summary>
        /// Each property is found by its Guid. When it is missing, a project definition is added
        /// under PG_DATA before the parameter is read again. Values are written with one leading
        /// space, and the unit code -2 is passed through to SetParamValue.
        /// </summary>
        public void ImportPsetProperties(Document targetDoc, Element importedElement, SolveriaPropertySets psets, bool isInstance)
        {
            int type = 1;
            BuiltInParameterGroup group = BuiltInParameterGroup.PG_DATA;
            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Adding Pset Properties");
                foreach (SolveriaPropertySet pset in psets)
                {
                    foreach (var prop in pset)
                    {
                        var newParam = importedElement.get_Parameter(new Guid(prop.Guid));
                        Trace.WriteLine(prop.Name);

                        if (newParam == null)
                        {
                            string name = prop.Name;
                            if (!name.StartsWith(" ")) name = $" {prop.Name}";
                            string description = prop.Description;
                            if (prop.Description == null) description = string.Empty;

                            ParameterImporter.AddDefinitionToProject(targetDoc, importedElement.Category, name, prop.Guid,
                                description, type, isInstance, group, false);

                            newParam = importedElement.get_Parameter(new Guid(prop.Guid));
                        }
                        if (newParam != null && !newParam.IsReadOnly)
                        {
                            string value = prop.Value;
                            if (!prop.Value.StartsWith(" ")) value = $" {value}";
                            SetParamValue(newParam, value, -2);
                        }
                    }
                }
                    
                t.Commit();
            }
        }

        #region GoBIM dirty code
        private List<TalriTor.Common.Objects.Parameter> GetGoBimParams()
        {
            string apiUrl = "https://api.gobim.com";
            string token = null;

            using (var webClient = new WebClient()
                   { Encoding = Encoding.UTF8})
            {
                // The service account is read from config.ini, not kept in the code.
                var config = new MelroBex.Config();
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                token = webClient.UploadString(apiUrl + "/accounts/login",
                    "POST",
                    $"{{'username': '{config.GetProperty("GoBimUsername")}', 'password': '{config.GetProperty("GoBimPassword")}'}}")
                    .Trim('"');
            }

            var foundParams = new List<Objects.Parameter>();

            if (!String.IsNullOrEmpty(token))
            {
                string lang = "en";
                string id = "13845152";
                var urlUsages = $"https://api.gobim.com/products/getuses?id={id}&language={lang}";
                var usages = GetResponse(urlUsages, token);
                dynamic jsonUsages = JsonConvert.DeserializeObject(usages);

                string usageString = string.Empty;

                foreach (var i in jsonUsages)
                {
                    usageString += i.Id + ",";
                }

                usageString = usageString.TrimEnd(',');

                var json2 = GetResponse(apiUrl + $"/Products/GetProduct/{id}", token);
                dynamic ob2 = JsonConvert.DeserializeObject(json2);
                var categories = ob2.Categories;

                foreach (var category in categories)
                {
                    var props = category.Properties;

                    foreach (var prop in props)
                    {
                        foreach (var value in prop.Measures)
                        {
                            foundParams.Add(new Objects.Parameter()
                            {
                                Name = value.Description,
                                Value = value.Value,
                                IsShared = true,
                                IsInstance = true,
                                Group = (int)BuiltInParameterGroup.PG_ADSK_MODEL_PROPERTIES,
                                Guid = Guid.NewGuid().ToString(),
                                IsIfc = false,
                                ParameterType = (int)ParameterType.Text,
                                Units = -1
                            });
                        }
                    }
                }
            }

            return foundParams.GroupBy(x => x.Name).Select(g => g.First()).ToList(); 
        }

        #region gobim shit

        private string GetResponse(string url, string token)
        {
            using (var webClient = new WebClient() { Encoding = Encoding.UTF8 })
            {
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                webClient.Headers.Add("Token", token);
                return webClient.DownloadString(url);
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Checks target doc for FillPatterns with specified name, if not found, pattern is looked for in file and  copied to target doc
        /// </summary>
        /// <param name="targetDoc">Project document</param>
        /// <param name="fillDoc">Out parameter that holds opened document containing fill pattern if file was opened, otherwise null</param>
        /// <param name="pattern">Pattern to return Id of</param>
        private ElementId GetFillPattern(Document targetDoc, ref Document fillDoc, BaseRevitNameable pattern)
        {
            // An existing pattern with the same name in the target always wins, and no file is
            // opened in that case. Otherwise the pattern file is opened and left open in fillDoc
            // for the caller to close, even when this method throws afterwards.
            var foundPattern = FindElementByName<FillPatternElement>(targetDoc, pattern.Name);
            if (foundPattern == null)
            {
                string file = pattern.GetFile();
                if (!File.Exists(file))
                    throw new Exception($"{LocalizedStrings.ErrProjectNotFound}:\n {file}");
                fillDoc = uiApp.Application.OpenDocumentFile(file);
                var sourcePattern = FindElementByName<FillPatternElement>(fillDoc, pattern.Placeholder ?? pattern.Name);
                if (sourcePattern == null)
                    throw new Exception($"{LocalizedStrings.ErrFillNotFound}:\n {pattern.Name}");
                var ids = new List<ElementId>() { sourcePattern.Id };
                ICollection<ElementId> newIds = CopyElements(fillDoc, targetDoc, ids);

                ElementId newId = newIds.FirstOrDefault();
                if (newId != ElementId.InvalidElementId && pattern.Placeholder != null && pattern.Placeholder != pattern.Name)
                {
                    using (Transaction t = new Transaction(targetDoc))
                    {
                        t.Start("SolveRia - rename fill pattern");
                        targetDoc.GetElement(newId).Name = pattern.Name;
                        t.Commit();
                    }
                }
                return newId;
            }
            else
                return foundPattern.Id;
        }

        private ElementId GetRenderAppearance(Document targetDoc, ref Document appearanceDoc, Common.Objects.BaseRevitNameable appearance)
        {
            // An appearance with no File and no match in the target yields InvalidElementId. The
            // material's current appearance is then left untouched.
            var foundAppearance = AppearanceAssetElement.GetAppearanceAssetElementByName(targetDoc, appearance.Name);
            if (foundAppearance == null)
            {
                if (appearance.File != null)
                {
                    string file = appearance.GetFile();
                    if (!File.Exists(file))
                        throw new Exception($"{LocalizedStrings.ErrProjectNotFound}:\n {file}");
                    appearanceDoc = uiApp.Application.OpenDocumentFile(file);
                    var sourceAppearance = AppearanceAssetElement.GetAppearanceAssetElementByName(appearanceDoc, appearance.Placeholder ?? appearance.Name);
                    if (sourceAppearance == null)
                        throw new Exception($"{LocalizedStrings.ErrMaterialNotFound}:\n {appearance.Name}");
                    var ids = new List<ElementId>() { sourceAppearance.Id };
                    ICollection<ElementId> newIds = CopyElements(appearanceDoc, targetDoc, ids);
                    ElementId newId = newIds.FirstOrDefault();
                    if (newId != ElementId.InvalidElementId && appearance.Placeholder != null && appearance.Placeholder != appearance.Name)
                    {
                        using (Transaction t = new Transaction(targetDoc))
                        {
                            t.Start("SolveRia - rename fill pattern");
                            targetDoc.GetElement(newId).Name = appearance.Name;
                            t.Commit();
                        }
                    }
                    return newId;
                }
                else
                    return ElementId.InvalidElementId;
            }
            else
                return foundAppearance.Id;
        }

        /// <summary>
        /// A property set with the same name in the target is reused as is. Otherwise a new solid
        /// thermal asset is created. Conductivity, density and specific heat of 0 are treated as
        /// not given, so the asset keeps its defaults for them. Non-zero values are converted from
        /// SI display units, for example 0.04 W/(m·K).
        /// </summary>
        private PropertySetElement GetThermalProperties(Document targetDoc, Common.Objects.ThermalProperties thermalProperties, Common.Objects.Material material)
        {
            var foundThermalProps = FindElementByName<PropertySetElement>(targetDoc, thermalProperties.Name);
            if (foundThermalProps == null)
            {
                var asset = new ThermalAsset(thermalProperties.Name, ThermalMaterialType.Solid);
                asset.Behavior = (Autodesk.Revit.DB.StructuralBehavior)thermalProperties.StructuralBehavior;
                if (thermalProperties.ThermalConductivity != 0) asset.ThermalConductivity = UnitUtils.ConvertToInternalUnits(thermalProperties.ThermalConductivity, DisplayUnitType.DUT_WATTS_PER_METER_KELVIN);
                if (thermalProperties.Density != 0) asset.Density = UnitUtils.ConvertToInternalUnits(thermalProperties.Density, DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER);
                if (thermalProperties.SpecificHeat != 0) asset.SpecificHeat = UnitUtils.ConvertToInternalUnits(thermalProperties.SpecificHeat, DisplayUnitType.DUT_JOULES_PER_KILOGRAM_CELSIUS);
                asset.TransmitsLight = thermalProperties.TransmitsLight;
                using (var trans = new Transaction(targetDoc))
                {
                    trans.Start("SolveRia - setting up material thermal properties");
                    foundThermalProps = PropertySetElement.Create(targetDoc, asset);
                    foundThermalProps.get_Parameter(BuiltInParameter.PROPERTY_SET_COMMENTS).Set(material.Description);
                    foundThermalProps.get_Parameter(BuiltInParameter.PROPERTY_SET_MANUFACTURER).Set(material.Manufacturer);
                    foundThermalProps.get_Parameter(BuiltInParameter.PROPERTY_SET_URl).Set(material.Url);
                    if (thermalProperties.BuildInParams != null)
                        SetBuildInParameters(foundThermalProps, thermalProperties.BuildInParams);
                    trans.Commit();
                }


            }
            else
                return foundThermalProps;
            return foundThermalProps;
        }

        private PropertySetElement GetStructuralProperties(Document targetDoc, Common.Objects.StructuralProperties structuralProperties, Common.Objects.Material material)
        {
            var foundStructuralProps = FindElementByName<PropertySetElement>(targetDoc, structuralProperties.Name);
            if (foundStructuralProps == null)
            {
                // A StructuralAssetClass of 0 falls back to Generic. A density of 0 is skipped, as
                // in the thermal asset.
                var asset = new StructuralAsset(structuralProperties.Name, structuralProperties.StructuralAssetClass != 0 ? (StructuralAssetClass)structuralProperties.StructuralAssetClass : StructuralAssetClass.Generic);
                asset.Behavior = (Autodesk.Revit.DB.StructuralBehavior)structuralProperties.Behavior;
                if (structuralProperties.Density != 0) asset.Density = UnitUtils.ConvertToInternalUnits(structuralProperties.Density, DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER);
                using (var trans = new Transaction(targetDoc))
                {
                    trans.Start("SolveRia - setting up material thermal properties");
                    foundStructuralProps = PropertySetElement.Create(targetDoc, asset);
                    foundStructuralProps.get_Parameter(BuiltInParameter.PROPERTY_SET_COMMENTS).Set(material.Description);
                    foundStructuralProps.get_Parameter(BuiltInParameter.PROPERTY_SET_MANUFACTURER).Set(material.Manufacturer);
                    foundStructuralProps.get_Parameter(BuiltInParameter.PROPERTY_SET_URl).Set(material.Url);
                    if (structuralProperties.BuildInParams != null)
                        SetBuildInParameters(foundStructuralProps, structuralProperties.BuildInParams);
                    trans.Commit();
                }
            }
            else
                return foundStructuralProps;
            return foundStructuralProps;
        }

        private void SetBuildInParameters(Element element, IEnumerable<BuildInParam> buildInParams)
        {
            Parameter param;
            foreach (var bip in buildInParams)
            {
                param = element.get_Parameter((BuiltInParameter)bip.Definition);
                if (param != null)
                {
                    // A Unit of -1 stores the text as it is. Any other value is parsed as an
                    // invariant-culture double and converted from that display unit. Unlike
                    // SetParamValue, a comma decimal such as "2,5" is not rewritten here, so it
                    // does not parse as 2.5.
                    if (bip.Unit != -1)
                        param.Set(UnitUtils.ConvertToInternalUnits(double.Parse(bip.Value, CultureInfo.InvariantCulture), (DisplayUnitType)bip.Unit));
                    else
                        param.Set(bip.Value);
                }
            }
        }

        private void SetMaterialParameters(Common.Objects.Material material, Material importedMat)
        {
            // The name is assigned again here, so an updated material ends up carrying the
            // catalogue name.
            importedMat.Name = material.Name;
            if (!string.IsNullOrEmpty(material.Class))
            {
                importedMat.MaterialCategory = material.Class;
                importedMat.MaterialClass = material.Class;
            }
            importedMat.Transparency = material.Transparency;

            if (material.Color != null)
                importedMat.Color = material.Color.GetRvtColor();
            // A missing cut or surface pattern colour falls back to the colour stored in the
            // add-in settings. The material's own colour is left unchanged when it is null.
            if (material.CutPatternColor == null)
                importedMat.CutPatternColor = GetRvtColor(TalriTor.Properties.Settings.Default.FillCutColor);
            else
                importedMat.CutPatternColor = material.CutPatternColor.GetRvtColor();
            if (material.SurfacePatternColor == null)
                importedMat.SurfacePatternColor = GetRvtColor(TalriTor.Properties.Settings.Default.FillSurfaceColor);
            else
                importedMat.SurfacePatternColor = material.SurfacePatternColor.GetRvtColor();
            //params
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(material.Description);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(material.Comments);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(material.Manufacturer);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(material.Model);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(material.Url);
            if(!string.IsNullOrEmpty(material.Cost))
                importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(double.Parse(material.Cost, CultureInfo.InvariantCulture));
        }

        private Color GetRvtColor(System.Drawing.Color winColor)
        {
            return new Color(winColor.R, winColor.G, winColor.B);
        }

        private void UpdateMaterialParameters(Material existingMat, Material importedMat)
        {
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).AsString());
            existingMat.Color = importedMat.Color;
        }

        private void SetSandwichParameters<T>(Common.Objects.Sandwich sandwich, T newSandwich) where T : HostObjAttributes
        {
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(sandwich.Description);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set(sandwich.Comments);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(sandwich.Manufacturer);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(sandwich.Model);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(sandwich.Url);
            if (!string.IsNullOrEmpty(sandwich.Cost))
                newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(double.Parse(sandwich.Cost, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Loads the family and, when a material is given, copies that material in the same
        /// transaction. The copied material is assigned through the named parameter on every type
        /// that has it. Once the transaction is done, the user chooses types when a type catalogue
        /// is present, or the first type is offered for placement.
        /// </summary>
        public void ImportFamily(Common.Objects.Family family)
        {
            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportFamily}... {family.Name}", 3);
           
            Document targetDoc = uiApp.ActiveUIDocument.Document;

            Document sourceDoc = null;
            Autodesk.Revit.DB.Family importedFamily = null;
            FamilySymbol importedType = null;

            try
            {
                progress.Increment(1);
                using(Transaction t = new Transaction(targetDoc))
                {
                    t.Start("SolveRia - family importer");
                    //import
                    var loadOptions = new FamilyLoadOption();
                    targetDoc.LoadFamily(family.GetFile(), loadOptions, out importedFamily);

                    // LoadFamily leaves importedFamily null when the family is already in the
                    // project. The loaded family is then looked up by name, so a repeated import
                    // still reaches the material and type steps.
                    if (importedFamily == null)
                    {
                        importedFamily = FindElementByName<Autodesk.Revit.DB.Family>(targetDoc, family.GetFamilyName());
                    }
                    progress.Increment(1);
                    if (family.Material != null && importedFamily != null)
                    {
                        string file = family.Material.GetFile();
                        if (!File.Exists(file))
                            throw new Exception($"{LocalizedStrings.ErrProjectNotFound}:\n {file}");

                        sourceDoc = uiApp.Application.OpenDocumentFile(file);
                        var mat = FindElementByName<Material>(sourceDoc, family.Material.Name);

                        if (mat != null)
                        {
                            var opts = new CopyPasteOptions();
                            opts.SetDuplicateTypeNamesHandler(new TransferHandler());
                            ICollection<ElementId> pastedElements = ElementTransformUtils.CopyElements(sourceDoc,
                                new[] {mat.Id}, targetDoc, null, opts);

                            // The parameter is set only when the material was actually pasted.
                            // Types without a parameter of that name are skipped.
                            if (!string.IsNullOrEmpty(family.MaterialParameter) && pastedElements.Count > 0)
                            {
                                foreach (var symbolId in importedFamily.GetFamilySymbolIds())
                                {
                                    var s = targetDoc.GetElement(symbolId) as FamilySymbol;
                                    var param = s.LookupParameter(family.MaterialParameter);
                                    if (param != null)
                                    {
                                        param.Set(pastedElements.FirstOrDefault());
                                    }
                                }
                            }
                        }
                    }

                    t.Commit();
                }
                progress.Increment(1);
            }
            catch (Exception ex)
            {
                // The transaction rolled back, so the family is not in the document.
                importedFamily = null;
                ShowErrorMsg(ex.Message);
            }
            finally
            {
                if (sourceDoc != null)
                    sourceDoc.Close(false);
                progress.CloseForm();
            }

            if (importedFamily != null)
            {
                if (!string.IsNullOrEmpty(family.Guid))
                {
                    infoGenerator.AddInfo(importedFamily, family.Guid, targetDoc, "object");
                }

                // With a type catalogue the user picks types, and the unselected ones are removed
                // where possible. A failure while deleting is reported, but the chosen type is
                // still offered for placement.
                if (family.Txt != null)
                {
                    var symbols = GetSymbols(importedFamily, targetDoc);
                    TypeForm typeForm = new TypeForm(family.GetTxt(), symbols);
                    var result = typeForm.ShowDialog();

                    if(result == DialogResult.OK)
                    {
                        if (typeForm.SelectedSymbols != null && typeForm.SelectedSymbols.Count() > 0)
                        {
                            //try to remove unwanted symbols
                            try
                            {
                                using (Transaction t = new Transaction(targetDoc))
                                {
                                    t.Start("SolveRia - deleting unselected types");
                                    foreach (var symbol in symbols)
                                    {
                                        // Types are matched by name. A type is deleted only when
                                        // it is not among the user's selection and has no placed
                                        // instances, so types already in use are never removed.
                                        if (HasNoInstances(symbol, targetDoc) &&
                                           typeForm.SelectedSymbols.Where(x => x.Name == symbol.Name).FirstOrDefault() == null)
                                            targetDoc.Delete(symbol.Id);
                                    }
                                    t.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                ShowErrorMsg(ex.Message);
                            }
                            // Only the first selected type is offered for placement.
                            PromptForFamily(typeForm.SelectedSymbols.FirstOrDefault(), family.Name);
                        }
                    }
                }
                else
                {
                    // Without a type catalogue the first type id in the set is used. The set has
                    // no defined order.
                    var symbolId = importedFamily.GetFamilySymbolIds().FirstOrDefault();
                    importedType = targetDoc.GetElement(symbolId) as FamilySymbol;
                    PromptForFamily(importedType, family.Name);
                }

                CleanTypeCatalogMess();
            }
        }

        private void PromptForFamily(FamilySymbol symbol, string familyName)
        {
            // The ObjectInsert setting decides between starting placement straight away and only
            // reporting success.
            if (TalriTor.Properties.Settings.Default.ObjectInsert)
            {
                if (symbol != null)
                {
                    try{
                        // Exceptions from the placement request are ignored, so the import itself
                        // still counts as done.
                        uiApp.ActiveUIDocument.PostRequestForElementTypePlacement(symbol);
                    }
                    catch { }
                }
            }
            else
            {
                ShowInfoDialog(LocalizedStrings.MsgCreatedFamily, familyName);
                App.mainApp.ShowCatalogue();
            }
        }

        private IEnumerable<FamilySymbol> GetSymbols(Autodesk.Revit.DB.Family family, Document doc)
        {
            ISet<ElementId> symbols = family.GetFamilySymbolIds();
            foreach (var s in symbols)
            {
                var sym = doc.GetElement(s) as FamilySymbol;
                yield return sym;
            }
        }

        /// <summary>
        /// Instances are matched by family name and type name, not by element id.
        /// </summary>
        private bool HasNoInstances(FamilySymbol symbol, Document doc)
        {
            var instances = new FilteredElementCollector(doc)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(FamilyInstance))
                    .Cast<FamilyInstance>()
                    .Where(x => x.Symbol.Family.Name == symbol.Family.Name && x.Symbol.Name == symbol.Name);

            return instances == null || instances.Count() == 0;
        }

        /// <summary>
        /// Deletes every file in the families folder except those ending in .rfa or .txt. EndsWith
        /// is case-sensitive here, so ".RFA" files are deleted too. Files that cannot be deleted
        /// are skipped silently.
        /// </summary>
        private void CleanTypeCatalogMess()
        {
            var files = Directory.EnumerateFiles(Settings.Instance.FamiliesDir).Where(x => !x.EndsWith(".rfa") && !x.EndsWith(".txt"));
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }

        #endregion

        #region helpers

        private void ShowInfoDialog(string text, string elementName, bool success = true)
        {
            TaskDialog dialog = new TaskDialog(LocalizedStrings.Info);
            if (success)
                dialog.MainInstruction = text;
            else
            {
                dialog.MainInstruction = text;
                dialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                dialog.Title = LocalizedStrings.Issue;
            }

            dialog.MainContent = elementName;
            dialog.TitleAutoPrefix = false;
            dialog.Show();
        }

        private void ShowErrorMsg(string text)
        {
            System.Windows.Forms.MessageBox.Show(text, LocalizedStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns the first element of type T whose name matches exactly, with case counted, or
        /// null when none matches.
        /// </summary>
        private T FindElementByName<T>(Document doc, string name) where T : Element
        {
            FilteredElementCollector sourceCollector = new FilteredElementCollector(doc);
            IList<Element> allElements = sourceCollector.OfClass(typeof(T)).ToElements();
            foreach (var element in allElements)
            {
                if (element.Name == name) return (T)element;
            }
            return default(T);
        }

        private ElementId FindElementIdByName<T>(Document doc, string name) where T : Element
        {
            FilteredElementCollector sourceCollector = new FilteredElementCollector(doc);
            var foundElement = sourceCollector.OfClass(typeof(T)).Where(x => x.Name == name).FirstOrDefault();
            if (foundElement != null) return foundElement.Id;
            // Returns null, not InvalidElementId, when nothing matches.
            return null;
        }

        private IEnumerable<ElementId> FindElementIdsByNames<T>(Document doc, IEnumerable<string> names) where T : Element
        {
            FilteredElementCollector coll = new FilteredElementCollector(doc);
            var allElements = coll.OfClass(typeof(T)).ToElements();
            foreach (var e in allElements)
            {
                if (names.Contains(e.Name)) yield return e.Id;
            }
        }

        /// <summary>
        /// Only families whose category is the given built-in category are searched.
        /// </summary>
        private Autodesk.Revit.DB.Family FindFamilyByName(Document doc, string name, BuiltInCategory category)
        {
            FilteredElementCollector sourceCollector = new FilteredElementCollector(doc);
            var allElements = sourceCollector.OfClass(typeof(Autodesk.Revit.DB.Family)).Cast<Autodesk.Revit.DB.Family>().Where(f => f.FamilyCategory.Id.IntegerValue == (int)category).ToList();
            foreach (var element in allElements)
            {
                if (element.Name == name) return element;
            }
            return null;
        }

        private IEnumerable<ElementId> FindElementIdsByName<T>(Document doc, IEnumerable<string> names) where T : Element
        {
            FilteredElementCollector coll = new FilteredElementCollector(doc);
            var allElements = coll.OfClass(typeof(T)).ToElements();
            foreach (var e in allElements)
            {
                if (names.Contains(e.Name)) yield return e.Id;
            }
        }

        private T FindFirstElement<T>(Document doc) where T : Element
        {
            FilteredElementCollector coll = new FilteredElementCollector(doc);
            return coll.OfClass(typeof(T)).ToElements().FirstOrDefault() as T;
        }

        private ElementId FindFirstElementId<T>(Document doc) where T : Element
        {
            FilteredElementCollector coll = new FilteredElementCollector(doc);
            return coll.OfClass(typeof(T)).ToElementIds().FirstOrDefault();
        }
        #endregion


        public void Dispose()
        {
            if (paramImporter != null)
                paramImporter.Dispose();
        }

        /// <summary>
        /// Builds a detail component family from the drawing file. It creates a family from the
        /// template, imports the drawing into its first floor plan, and strips imported materials,
        /// layer subcategories and line patterns. It then saves, loads into the project, fills the
        /// first type's properties, and offers placement.
        /// </summary>
        public void GenerateDetail(UIApplication uiApp, TalriTor.Catalogues.Objects.Detail detail)
        {
            var newPath = Settings.Instance.FilesDir + detail.GetName() + ".rfa";

            Document doc = uiApp.ActiveUIDocument.Document;
            Document detailDoc = null;
            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportDetail}... {detail.Name}", 2);
            try
            {
                string template_file = Settings.Instance.DetailTemplate;
                if (!System.IO.File.Exists(template_file))
                    throw new Exception(LocalizedStrings.ErrFamilyTemplateNotFound);
                detailDoc = uiApp.Application.NewFamilyDocument(template_file);

                progress.Increment(1);

                DWGImportOptions dwg_import_options = new DWGImportOptions();
                // Placed at the origin in black and white, so that imported layer colours do not
                // carry into the family.
                dwg_import_options.Placement = ImportPlacement.Origin;
                dwg_import_options.Unit = ImportUnit.Default;
                dwg_import_options.ColorMode = ImportColorMode.BlackAndWhite;

                View viewToImport = new FilteredElementCollector(detailDoc).OfClass(typeof(View))
                    .Cast<View>()
                    .Where(x => x.ViewType == ViewType.FloorPlan).FirstOrDefault();
                
                using (Transaction t = new Transaction(detailDoc))
                {
                    t.Start("SolveRia - Import detail");

                    var failureHandling = t.GetFailureHandlingOptions();
                    // Warnings raised during the import are handed to DetailFailure before the
                    // commit.
                    failureHandling.SetFailuresPreprocessor(new DetailFailure());
                    t.SetFailureHandlingOptions(failureHandling);

                    ElementId new_dwg;
                    detailDoc.Import(detail.GetFile(), dwg_import_options, viewToImport, out new_dwg);
                    t.Commit();
                }

                using (Transaction t = new Transaction(detailDoc))
                {
                    t.Start("SolveRia - Import detail cleaning");

                    //remove materials and rogue lines patterns
                    var mats = new FilteredElementCollector(detailDoc)
                        .OfClass(typeof(Material))
                        .ToElementIds();
                    foreach (var id in mats)
                    {
                        detailDoc.Delete(id);
                    }
                    progress.Increment(1);
                    var dwg = new FilteredElementCollector(detailDoc).OfCategory(BuiltInCategory.OST_DWGLinks).Cast<CADLinkType>().FirstOrDefault();
                    // Deleting the subcategories of the imported drawing removes its layers from
                    // the family. This assumes the import produced a CAD link type.
                    foreach (Category cat in dwg.Category.SubCategories)
                    {
                        detailDoc.Delete(cat.Id);
                    }

                    mats = new FilteredElementCollector(detailDoc)
                            .OfClass(typeof(LinePatternElement))
                            .ToElementIds();
                    foreach (var id in mats)
                    {
                        detailDoc.Delete(id);
                    }

                    t.Commit();
                }

                // The family document is saved to newPath only so that it can be loaded into the
                // project. The finally block deletes the saved file again once the family has been
                // loaded.
                detailDoc.SaveAs(newPath);

                FamilySymbol detailSymbol = null;
                using (Transaction loadFamilyTransaction = new Transaction(doc))
                {
                    loadFamilyTransaction.Start("SolveRia - Load Family");
                    // DetailLoadOption gets the progress form and decides how an already loaded
                    // family is handled.
                    var loadOptions = new DetailLoadOption(progress);
                    // LoadFamily returns false and leaves detailFamily null when a family of that
                    // name is already loaded. In that case the existing detail component family of
                    // the same name is used, and its first type is updated below.
                    bool loadSucceed = doc.LoadFamily(newPath, loadOptions, out Autodesk.Revit.DB.Family detailFamily);
                    if (!loadSucceed)
                    {
                        detailFamily = FindFamilyByName(doc, detail.GetName(), BuiltInCategory.OST_DetailComponents);
                    }

                    if (detailFamily != null)
                    {
                        // Only the first type is used.
                        foreach (var id in detailFamily.GetFamilySymbolIds())
                        {
                            detailSymbol = doc.GetElement(id) as FamilySymbol;
                            break;
                        }

                        if (detailSymbol != null)
                        {
                            if (detail.Manufacturer != null)
                                detailSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(detail.Manufacturer);
                            if (detail.Url != null)
                                detailSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(detail.Url);
                            if (detail.Description != null)
                                detailSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(detail.Description);
                            if(detail.Comments != null)
                                detailSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set(detail.Comments);
                            if(detail.Model != null)
                                detailSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(detail.Model);
                            if (!string.IsNullOrEmpty(detail.Cost))
                                detailSymbol.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(double.Parse(detail.Cost, CultureInfo.InvariantCulture));
                        }
                    }
                    loadFamilyTransaction.Commit();
                }

                if (detailSymbol != null)
                {
                    if (progress != null)
                        progress.CloseForm();

                    var viewType = doc.ActiveView.ViewType;

                    // Placement is not started in 3D or schedule views. There the user is only
                    // told the detail was created.
                    if (viewType != ViewType.ThreeD && viewType != ViewType.Schedule)
                    {
                        try
                        {
                            uiApp.ActiveUIDocument.PromptForFamilyInstancePlacement(detailSymbol);
                        }
                        catch { }
                    }
                    else
                    {
                        ShowInfoDialog(LocalizedStrings.MsgCreatedDetail, detail.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                if (progress != null)
                    progress.CloseForm();
                TaskDialog.Show(LocalizedStrings.Error, ex.Message);
            }
            finally
            {
				if (progress != null)
					progress.CloseForm();
				if (detailDoc != null)
					detailDoc.Close(false);

                // Downloaded detail files are deleted whatever the outcome.
                if (detail != null)
                {
                    detail.DeleteXmlFile();
                    detail.DeleteFile();
                }

				try
				{
					File.Delete(newPath);
				}
				catch
				{ }
			}
        }

    }
}
