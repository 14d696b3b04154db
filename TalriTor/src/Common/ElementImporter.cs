using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TalriTor.Catalogues.Objects;
using TalriTor.Common.Failures;
using TalriTor.Common.Objects;
using TalriTor.FamilyCatalog;
using MelroBex.UserData;
using torderel.Model.Revit;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace TalriTor.Common
{
    public class ElementImporter : IDisposable
    {
        private UIApplication uiApp;
        private InfoGenerator infoGenerator;

        private double minThickness;

        private ParameterImporter paramImporter;
        private ParameterImporter ParameterImporter
        {
            get
            {
                if (paramImporter == null)
                {
                    paramImporter = new ParameterImporter(this.uiApp);
                }

                return paramImporter;
            }
        }

        #region Public methods

        #region Constructor

        public ElementImporter(UIApplication uiApp)
        {
            this.uiApp = uiApp;

            this.minThickness = 0.8;

            this.infoGenerator = new InfoGenerator();
        }

        #endregion

        #region Material

        /// <summary>
        /// Imports material from Xml
        /// </summary>
        /// <param name="material">Material object</param>
        /// <param name="sandwichDoc">Sandwich document</param>
        public ElementId ImportMaterial(Objects.Material material, Document sandwichDoc = null)
        {
            // A sandwich import works inside the sandwich document and runs silently: no progress
            // bar, no dialogs and no prompt to update.
            Document doc = null;
            // If sandwichDoc is not null, meaning that it comes as a part of a sandwich, material should be looked up within the sandwich
            if (sandwichDoc == null)
            {
                doc = this.uiApp.ActiveUIDocument.Document;
            }
            else
            {
                doc = sandwichDoc;
            }

            Document appearanceDoc = null;
            Document cutFillDoc = null;
            Document surfaceFillDoc = null;

            ProgressForm progress = null;
            if (sandwichDoc == null)
            {
                progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportMaterial}... {material.Name}", 3);
            }

            // Lookup is by exact name only, so an existing material with the same name counts as
            // already imported.
            Autodesk.Revit.DB.Material importedMat = this.FindElementByName<Autodesk.Revit.DB.Material>(doc, material.Name);

            if (progress != null)
            {
                progress.Increment();
            }

            try
            {
                // Importing new material
                if (importedMat == null)
                {
                    ElementId matId = ElementId.InvalidElementId;
                    // The material is created and committed in its own transaction first, so its
                    // id exists before the property transactions that follow.
                    using (Transaction t = new Transaction(doc))
                    {
                        t.Start("SolveRia - create material");
                        matId = Autodesk.Revit.DB.Material.Create(doc, material.Name);
                        t.Commit();
                    }
                    if (progress != null)
                    {
                        progress.Increment();
                    }

                    importedMat = doc.GetElement(matId) as Autodesk.Revit.DB.Material;

                    SetMaterialProperties(material, importedMat, doc, ref appearanceDoc, ref cutFillDoc, ref surfaceFillDoc, sandwichDoc);
                    if (progress != null)
                    {
                        progress.Increment();
                    }

                    // Add info for cobuilder
                    if (!string.IsNullOrEmpty(material.Guid))
                    {
                        // The extra info is attached only when the catalogue supplies a GUID.
                        this.infoGenerator.AddInfo(importedMat, material.Guid, doc, "material");
                    }

                    UserDataStorage uds = new UserDataStorage(doc);
                    if (material.UserData != null)
                    {
                        // User data is written even when it has no property sets; those are
                        // imported separately in SetMaterialProperties.
                        uds.WriteData(importedMat, material.UserData.ToString());
                    }

                    if (progress != null)
                    {
                        progress.CloseForm();
                    }

                    if (importedMat != null)
                    {
                        if (sandwichDoc == null)
                        {
                            this.ShowInfoDialog(LocalizedStrings.MsgCreatedMaterial, material.Name);
                        }
                    }
                }
                // Creating a new material should be prompted if solveria material already exists
                else
                {
                    if (sandwichDoc == null)
                    {
                        if (progress != null)
                        {
                            progress.CloseForm();
                        }

                        TaskDialogResult res = new TaskDialog(LocalizedStrings.Question)
                        {
                            MainInstruction = LocalizedStrings.Get("MsgMaterialExists", material.Name),
                            TitleAutoPrefix = false,
                            CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                        }.Show();

                        // Answering No leaves the existing material untouched, and the method
                        // still returns its id.
                        if (res == TaskDialogResult.Yes)
                        {
                            SetMaterialProperties(material, importedMat, doc, ref appearanceDoc, ref cutFillDoc, ref surfaceFillDoc, sandwichDoc);
                            this.ShowInfoDialog(LocalizedStrings.MsgUpdatedMaterial, material.Name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (progress != null)
                {
                    progress.CloseForm();
                }

                // Errors are shown, not rethrown, so callers always get a return value, including
                // the sandwich caller that gets no dialog.
                this.ShowErrorMsg(e.Message);
            }
            finally
            {
                if (progress != null)
                {
                    progress.CloseForm();
                }

                // The source documents opened while importing assets are closed without saving,
                // whether the import succeeded or failed.
                if (appearanceDoc != null)
                {
                    appearanceDoc.Close(false);
                }

                if (cutFillDoc != null)
                {
                    cutFillDoc.Close(false);
                }

                if (surfaceFillDoc != null)
                {
                    if (cutFillDoc == null || (material.CutPattern != null && material.SurfacePattern.File != material.CutPattern.File))
                    {
                        surfaceFillDoc.Close(false);
                    }
                }

                // If there is a palette active, let's clean it and clean also table
                if (sandwichDoc == null)
                {
                    // The temporary catalogue files are kept during a sandwich import, because the
                    // sandwich still needs them for its other layers.
                    material.ClearMess();
                }
            }

            return importedMat != null ? importedMat.Id : ElementId.InvalidElementId;
        }

        /// <summary>
        /// Imports Material color from Catalogue
        /// </summary>
        /// <param name="material">Material object</param>
        public void ImportPalette(Objects.Material material)
        {
            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportMaterial}... {material.Name}", 1);

            Document sourceDoc = null;
            Document targetDoc = this.uiApp.ActiveUIDocument.Document;

            // Look for a material named the same as the one we want to import
            Autodesk.Revit.DB.Material colorMat = this.FindElementByName<Autodesk.Revit.DB.Material>(targetDoc, material.Name);

            try
            {
                // If it doesn't exists let's go on, if not, prompt to update it
                if (colorMat == null)
                {
                    string file = material.GetFile();
                    if (!File.Exists(file))
                    {
                        throw new Exception($"{LocalizedStrings.ErrProjectNotFound}:\n {file}");
                    }

                    sourceDoc = this.uiApp.Application.OpenDocumentFile(file);

                    // When a Placeholder is set, the material is stored in the source file under
                    // that name and renamed before copying.
                    Autodesk.Revit.DB.Material sourceMat = this.FindElementByName<Autodesk.Revit.DB.Material>(sourceDoc, material.Placeholder ?? material.Name);
                    if (sourceMat == null)
                    {
                        throw new Exception($"{LocalizedStrings.ErrMaterialNotFound}:\n {material.Name}");
                    }

                    progress.Increment();

                    if (material.Placeholder != null)
                    {
                        // The rename happens in the source document, which is never saved, so the
                        // catalogue file on disk keeps its placeholder names.
                        using (Transaction t = new Transaction(sourceDoc))
                        {
                            t.Start("SolveRia - material rename");

                            sourceMat.Name = material.Name;
                            // The appearance asset is renamed together with the material, so the
                            // copy doesn't bring in an asset under the placeholder name.
                            AppearanceAssetElement appearance = sourceDoc.GetElement(sourceMat.AppearanceAssetId) as AppearanceAssetElement;
                            if (appearance != null)
                            {
                                appearance.Name = material.Name;
                            }

                            SetMaterialPaletteProperties(material, sourceMat);

                            t.Commit();
                        }
                    }

                    // The material is copied after the rename, so it arrives in the target already
                    // carrying the catalogue name and palette data.
                    ElementId newId = this.CopyElement(sourceDoc, targetDoc, sourceMat.Id);

                    if (progress != null)
                    {
                        progress.CloseForm();
                    }

                    if (newId != ElementId.InvalidElementId)
                    {
                        this.ShowInfoDialog(LocalizedStrings.MsgCreatedMaterial, material.Name);
                    }
                }
                else
                {
                    if (progress != null)
                    {
                        progress.CloseForm();
                    }

                    TaskDialogResult res = new TaskDialog(LocalizedStrings.Question)
                    {
                        MainInstruction = string.Format(LocalizedStrings.MsgMaterialExists, material.Name),
                        TitleAutoPrefix = false,
                        CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                    }.Show();

                    if (res == TaskDialogResult.Yes)
                    {
                        using (Transaction t = new Transaction(targetDoc))
                        {
                            t.Start("SolveRia - material parameters");

                            SetMaterialPaletteProperties(material, colorMat);

                            t.Commit();
                        }
                        this.ShowInfoDialog(LocalizedStrings.MsgUpdatedMaterial, material.Name);
                    }
                }
            }
            catch (Exception e)
            {
                this.ShowErrorMsg(e.Message);
            }
            finally
            {
                if (sourceDoc != null)
                {
                    sourceDoc.Close(false);
                }

                if (progress != null)
                {
                    progress.CloseForm();
                }

                // Clean temporal files
                material.DeleteXmlFile();
                material.DeleteFile();

                App.mainApp.ShowCatalogue();
            }
        }

        /// <summary>
        /// Sets the palette data (manufacturer, url, description, class and color) into a Revit material
        /// </summary>
        /// <param name="material">Material object</param>
        /// <param name="colorMat">Revit material to update</param>
        private void SetMaterialPaletteProperties(Objects.Material material, Autodesk.Revit.DB.Material colorMat)
        {
            if (!string.IsNullOrEmpty(material.Manufacturer))
            {
                // Palette fields are set only when they are non-empty, so an update never blanks a
                // value the existing material already holds.
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(material.Manufacturer);
            }

            if (!string.IsNullOrEmpty(material.Url))
            {
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(material.Url);
            }

            if (!string.IsNullOrEmpty(material.Description))
            {
                colorMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(material.Description);
            }

            if (!string.IsNullOrEmpty(material.Class))
            {
                colorMat.MaterialCategory = material.Class;
                colorMat.MaterialClass = material.Class;
            }

            if (material.Color != null)
            {
                colorMat.Color = material.Color.GetRvtColor();
            }
        }
        #endregion

        #region Family

        public void ImportFamily(Objects.Family family)
        {
            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportFamily}... {family.Name}", 3);

            Document doc = this.uiApp.ActiveUIDocument.Document;
            Document materialDoc = null;
            Autodesk.Revit.DB.Family importedFamily = null;
            FamilySymbol firstSymbol = null;

            try
            {
                progress.Increment();

                using (Transaction t = new Transaction(doc))
                {
                    t.Start("SolveRia - family importer");

                    FamilyLoadOption familyLoad = new FamilyLoadOption();
                    // LoadFamily leaves importedFamily null when the family is already loaded and
                    // unchanged, so the existing family is looked up by name instead.
                    doc.LoadFamily(family.GetFile(), familyLoad, out importedFamily);

                    if (importedFamily == null)
                    {
                        importedFamily = this.FindElementByName<Autodesk.Revit.DB.Family>(doc, family.GetFamilyName());
                    }

                    progress.Increment();

                    // The material copy runs in the same transaction as the family load, so a
                    // failure rolls both back together.
                    if (family.Material != null && importedFamily != null)
                    {
                        string matFile = family.Material.GetFile();
                        if (!File.Exists(matFile))
                        {
                            throw new Exception(string.Format("{0}:\n {1}", LocalizedStrings.ErrProjectNotFound, matFile));
                        }
                        materialDoc = this.uiApp.Application.OpenDocumentFile(matFile);

                        Autodesk.Revit.DB.Material fileMat = this.FindElementByName<Autodesk.Revit.DB.Material>(materialDoc, family.Material.Name);

                        if (fileMat != null)
                        {
                            CopyPasteOptions options = new CopyPasteOptions();
                            options.SetDuplicateTypeNamesHandler(new TransferHandler());

                            ICollection<ElementId> copiedMat = ElementTransformUtils.CopyElements(materialDoc, new ElementId[] { fileMat.Id }, doc, null, options);

                            // Every type of the family that has the named parameter gets the
                            // copied material; types without that parameter are left alone.
                            if (!string.IsNullOrEmpty(family.MaterialParameter) && copiedMat.Count > 0)
                            {
                                foreach (ElementId symbolId in importedFamily.GetFamilySymbolIds())
                                {
                                    FamilySymbol symbol = doc.GetElement(symbolId) as FamilySymbol;
                                    Autodesk.Revit.DB.Parameter matParam = symbol.LookupParameter(family.MaterialParameter);
                                    if (matParam != null)
                                    {
                                        matParam.Set(copiedMat.FirstOrDefault());
                                    }
                                }
                            }
                        }
                    }

                    t.Commit();
                }

                progress.Increment();
            }
            catch (Exception e)
            {
                // The transaction rolled back, so the family is not in the document.
                importedFamily = null;
                this.ShowErrorMsg(e.Message);
            }
            finally
            {
                if (materialDoc != null)
                {
                    materialDoc.Close(false);
                }

                progress.CloseForm();
            }

            // Add general info for object
            if (importedFamily != null)
            {
                if (!string.IsNullOrEmpty(family.Guid))
                {
                    this.infoGenerator.AddInfo(importedFamily, family.Guid, doc, "object");
                }

                #region Family typeCatalog

                // A type catalogue loads every type; the user's choice then decides which ones are
                // kept.
                if (family.Txt != null)
                {
                    IEnumerable<FamilySymbol> symbols = GetSymbols(importedFamily, doc);

                    TypeForm typesForm = new TypeForm(family.GetTxt(), symbols);
                    DialogResult res = typesForm.ShowDialog();
                    if (res == DialogResult.OK && typesForm.SelectedSymbols != null)
                    {
                        if (typesForm.SelectedSymbols.Count() > 0)
                        {
                            try
                            {
                                using (Transaction t = new Transaction(doc))
                                {
                                    t.Start("SolveRia - deleting unselected types");

                                    // After selection, we should remove types not selected
                                    foreach (FamilySymbol symbol in symbols)
                                    {
                                        // If it has no instances we can delete, otherwise, keep it
                                        if (this.HasNoInstances(symbol, doc))
                                        {
                                        // Delete unselected types
                                        if (typesForm.SelectedSymbols.Where(x => x.Name == symbol.Name).FirstOrDefault() == null)
                                            {
                                                doc.Delete(symbol.Id);
                                            }
                                        }
                                    }

                                    t.Commit();
                                }
                            }
                            catch (Exception e)
                            {
                                this.ShowErrorMsg(e.Message);
                            }

                            // Placement starts with the first selected type.
                            this.PromptForFamily(typesForm.SelectedSymbols.FirstOrDefault(), family.Name);
                        }
                    }
                }
                else
                {
                    // Prompt first type
                    ElementId firstSymbolId = importedFamily.GetFamilySymbolIds().FirstOrDefault();
                    firstSymbol = doc.GetElement(firstSymbolId) as FamilySymbol;

                    // Insert newly created family instance in the RVT file and close current message
                    this.PromptForFamily(firstSymbol, family.Name);
                }

                #endregion

                // The leftover files are cleaned only when the family was actually found in the
                // document.
                this.CleanTypeCatalogMess();
            }
        }

        private void PromptForFamily(FamilySymbol symbol, string familyName)
        {
            // The ObjectInsert setting chooses between starting placement straight away and only
            // reporting the import.
            if (Properties.Settings.Default.ObjectInsert)
            {
                if (symbol != null)
                {
                    try
                    {
                        // A placement request can fail, for example for types that can't be placed
                        // in the active view; such failures are ignored because the family is
                        // already loaded.
                        this.uiApp.ActiveUIDocument.PostRequestForElementTypePlacement(symbol);
                    }
                    catch
                    {
                        // nthg
                    }
                }
            }
            else
            {
                this.ShowInfoDialog(LocalizedStrings.MsgCreatedFamily, familyName);
                App.mainApp.ShowCatalogue();
            }
        }

        private IEnumerable<FamilySymbol> GetSymbols(Autodesk.Revit.DB.Family family, Document doc)
        {
            ICollection<ElementId> familySymbolIds = family.GetFamilySymbolIds();
            foreach (ElementId symbolId in familySymbolIds)
            {
                FamilySymbol symbol = doc.GetElement(symbolId) as FamilySymbol;
                yield return symbol;
            }
        }

        #endregion

        private bool HasNoInstances(FamilySymbol symbol, Document doc)
        {
            // Instances are matched by family and type name, so the check stays valid while the
            // symbols are being deleted.
            IEnumerable<FamilyInstance> res = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Symbol.Family.Name == symbol.Family.Name && x.Symbol.Name == symbol.Name);
            if (res != null && res.Count() > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///  Clean TypeCataloger mess, as it saves files with rfa extension
        /// </summary>
        private void CleanTypeCatalogMess()
        {
            // Every file in the families folder that isn't .rfa or .txt is removed, not just the
            // ones from this import.
            IEnumerable<string> clutter = Directory.EnumerateFiles(Settings.Instance.FamiliesDir).Where(x => !x.EndsWith(".rfa") && !x.EndsWith(".txt"));
            foreach (string preRvtFile in clutter)
            {
                try
                {
                    File.Delete(preRvtFile);
                }
                catch
                {
                    // nthg
                }
            }
        }

        private void ShowInfoDialog(string text, string elementName, bool success = true)
        {
            TaskDialog dlg = new TaskDialog(LocalizedStrings.Info);
            if (success)
            {
                dlg.MainInstruction = text;
            }
            else
            {
                dlg.MainInstruction = text;
                dlg.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                dlg.Title = LocalizedStrings.Issue;
            }
            dlg.MainContent = elementName;
            dlg.TitleAutoPrefix = false;
            dlg.Show();
        }

        private void ShowErrorMsg(string text)
        {
            MessageBox.Show(text, LocalizedStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #region Revit finders

        /// <summary>
        /// Finds an element in a document by its name
        /// </summary>
        /// <typeparam name="T">Element type</typeparam>
        /// <param name="doc">Document to look in</param>
        /// <param name="name">Element name</param>
        private T FindElementByName<T>(Document doc, string name) where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> elements = collector.OfClass(typeof(T)).ToElements();
            foreach (Element element in elements)
            {
                if (element.Name == name)
                {
                    return (T)element;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds an element in a document by its name
        /// </summary>
        /// <typeparam name="T">Element type</typeparam>
        /// <param name="doc">Document to look in</param>
        /// <param name="name">Element name</param>
        private ElementId FindElementIdByName<T>(Document doc, string name)
            where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            // Unlike FindElementByName, this returns null rather than InvalidElementId when
            // nothing matches.
            Element element = collector.OfClass(typeof(T)).Where(x => x.Name == name).FirstOrDefault();

            if (element != null)
            {
                return element.Id;
            }

            return null;
        }

        private IEnumerable<ElementId> FindElementIdsByNames<T>(Document doc, IEnumerable<string> names)
            where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> elements = collector.OfClass(typeof(T)).ToElements();
            foreach (Element element in elements)
            {
                if (names.Contains(element.Name))
                {
                    yield return element.Id;
                }
            }
        }

        private Autodesk.Revit.DB.Family FindFamilyByName(Document doc, string name, BuiltInCategory category)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            // A name match counts only within the given category, so a family of the same name in
            // another category is not returned.
            IList<Autodesk.Revit.DB.Family> families = collector.OfClass(typeof(Autodesk.Revit.DB.Family))
                .Cast<Autodesk.Revit.DB.Family>()
                .Where(f => f.FamilyCategory.Id.IntegerValue == (int)category).ToList();

            foreach (Autodesk.Revit.DB.Family family in families)
            {
                if (family.Name == name)
                {
                    return family;
                }
            }
            return null;
        }

        private IEnumerable<ElementId> FindElementIdsByName<T>(Document doc, IEnumerable<string> names)
            where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> elements = collector.OfClass(typeof(T)).ToElements();
            foreach (Element element in elements)
            {
                if (names.Contains(element.Name))
                {
                    yield return element.Id;
                }
            }
        }

        private T FindFirstElement<T>(Document doc)
            where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            return collector.OfClass(typeof(T)).ToElements().FirstOrDefault() as T;
        }

        private ElementId FindFirstElementId<T>(Document doc)
            where T : Element
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            return collector.OfClass(typeof(T)).ToElementIds().FirstOrDefault();
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            if (this.paramImporter != null)
            {
                this.paramImporter.Dispose();
            }
        }
        #endregion

        #region ElementsCatalogue details import

        public void GenerateDetail(UIApplication uiApp, Detail detail)
        {
            // The detail family is saved under a temporary path and deleted in the finally block
            // once it has been loaded.
            string file = Settings.Instance.FilesDir + detail.GetName() + ".rfa";

            Document activeDoc = uiApp.ActiveUIDocument.Document;
            Document detailDoc = null;

            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleImportDetail}... {detail.Name}", 2);
            try
            {
                string template = Settings.Instance.DetailTemplate;
                if (!File.Exists(template))
                {
                    throw new Exception(LocalizedStrings.ErrFamilyTemplateNotFound);
                }

                // First create generic detail object and import dwg into it
                detailDoc = uiApp.Application.NewFamilyDocument(template);
                progress.Increment();

                DWGImportOptions dwgImportOptions = new DWGImportOptions();
                // The DWG is imported centred and read in millimetres; the template's first floor
                // plan view receives it.
                dwgImportOptions.Placement = ImportPlacement.Centered;
                dwgImportOptions.Unit = ImportUnit.Millimeter;
                dwgImportOptions.ColorMode = ImportColorMode.Preserved;

                Autodesk.Revit.DB.View view = new FilteredElementCollector(detailDoc).OfClass(typeof(Autodesk.Revit.DB.View)).Cast<Autodesk.Revit.DB.View>().Where(x => x.ViewType == ViewType.FloorPlan).FirstOrDefault();

                using (Transaction t = new Transaction(detailDoc))
                {
                    t.Start("SolveRia - Import detail");
                    FailureHandlingOptions failureOptions = t.GetFailureHandlingOptions();
                    // DetailFailure handles warnings raised by the DWG import, so the import
                    // doesn't stop on a failure dialog.
                    failureOptions.SetFailuresPreprocessor(new DetailFailure());
                    t.SetFailureHandlingOptions(failureOptions);

                    ElementId idImportedDwg;
                    detailDoc.Import(detail.GetFile(), dwgImportOptions, view, out idImportedDwg);

                    t.Commit();
                }

                // Clean imported element, deleting materials and lines subcategories
                using (Transaction cleaningTransaction = new Transaction(detailDoc))
                {
                    cleaningTransaction.Start("SolveRia - Import detail cleaning");
                    ICollection<ElementId> materialIds = new FilteredElementCollector(detailDoc).OfClass(typeof(Autodesk.Revit.DB.Material)).ToElementIds();
                    foreach (ElementId materialId in materialIds)
                    {
                        detailDoc.Delete(materialId);
                    }

                    progress.Increment();

                    Autodesk.Revit.DB.CADLinkType dwgImport = new FilteredElementCollector(detailDoc).OfCategory(BuiltInCategory.OST_DwgLinks).Cast<Autodesk.Revit.DB.CADLinkType>().FirstOrDefault();
                    foreach (Category subcategory in dwgImport.Category.SubCategories)
                    {
                        detailDoc.Delete(subcategory.Id);
                    }

                    materialIds = new FilteredElementCollector(detailDoc).OfClass(typeof(LinePatternElement)).ToElementIds();
                    foreach (ElementId lpId in materialIds)
                    {
                        detailDoc.Delete(lpId);
                    }

                    cleaningTransaction.Commit();
                }
                // The family must be saved to a file before it can be loaded into the project.
                detailDoc.SaveAs(file);

                // Finally load the family and show on project
                FamilySymbol detailSym = null;
                using (Transaction t = new Transaction(activeDoc))
                {
                    t.Start("SolveRia - Load Family");
                    Autodesk.Revit.DB.Family detailFamily = null;
                    // DetailLoadOption receives the progress form, so it can deal with the form
                    // when an existing family is overwritten.
                    IFamilyLoadOptions familyLoad = new DetailLoadOption(progress);
                    // A false result is treated as "already loaded", and the family is then looked
                    // up by name among detail components.
                    bool success = activeDoc.LoadFamily(file, familyLoad, out detailFamily);
                    if (!success)
                    {
                        detailFamily = this.FindFamilyByName(activeDoc, detail.GetName(), BuiltInCategory.OST_DetailComponents);
                    }

                    if (detailFamily != null)
                    {
                        // Only the first type is used; a detail family built from the template has
                        // just one.
                        foreach (ElementId symbolId in detailFamily.GetFamilySymbolIds())
                        {
                            detailSym = activeDoc.GetElement(symbolId) as FamilySymbol;
                            break;
                        }

                        if (detailSym != null)
                        {
                            // SolveRia Params
                            if (detail.Manufacturer != null)
                            {
                                detailSym.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(detail.Manufacturer);
                            }

                            if (detail.Url != null)
                            {
                                detailSym.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(detail.Url);
                            }

                            if (detail.Description != null)
                            {
                                detailSym.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(detail.Description);
                            }

                            if (detail.Comments != null)
                            {
                                detailSym.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set(detail.Comments);
                            }

                            if (detail.Model != null)
                            {
                                detailSym.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(detail.Model);
                            }

                            // Revit Cost parameter
                            if (!string.IsNullOrEmpty(detail.Cost))
                            {
                                detailSym.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(double.Parse(detail.Cost, CultureInfo.InvariantCulture));
                            }
                        }
                    }

                    t.Commit();
                }

                if (detailSym != null)
                {
                    if (progress != null)
                    {
                        progress.CloseForm();
                    }

                    ViewType viewType = activeDoc.ActiveView.ViewType;

                    // Detail components can't be placed in 3D or schedule views, so those views
                    // get only a confirmation message.
                    if (viewType != ViewType.ThreeD && viewType != ViewType.Schedule)
                    {
                        try
                        {
                            uiApp.ActiveUIDocument.PromptForFamilyInstancePlacement(detailSym);
                        }
                        catch
                        {
                            // Nthg
                        }
                    }
                    else
                    {
                        this.ShowInfoDialog(LocalizedStrings.MsgCreatedDetail, detail.Name);
                    }
                }
            }
            catch (Exception e)
            {
                if (progress != null)
                {
                    progress.CloseForm();
                }

                TaskDialog.Show(LocalizedStrings.Error, e.Message);
            }
            finally
            {
                if (progress != null)
                {
                    progress.CloseForm();
                }

                if (detailDoc != null)
                {
                    detailDoc.Close(false);
                }

                // Clean temporal files
                if (detail != null)
                {
                    detail.DeleteXmlFile();
                    detail.DeleteFile();
                }

                try
                {
                    File.Delete(file);
                }
                catch
                {
                    // nthg
                }
            }
        }
        #endregion

        #region Sandwich

        /// <summary>
        /// Imports a sandwich (wall, floor, roof or ceiling type) from Xml: the appearances and fill
        /// patterns of the layers are copied from the package's files, the layer materials are
        /// imported silently, and the checked compound structure is given to a type of the
        /// sandwich's name, made from a basic type of the project (or of the sandwich template
        /// when the project has none). A type of that name already in the project is updated.
        /// </summary>
        /// <param name="sandwich">Sandwich object</param>
        public void ImportSandwich<T>(Sandwich sandwich)
            where T : HostObjAttributes
        {
            Document doc = this.uiApp.ActiveUIDocument.Document;
            T importedType = null;

            ProgressForm progress = App.mainApp.GetProgress($"{LocalizedStrings.TitleGenerateSandwich}... {sandwich.Name}", sandwich.Layers.Count + 3);
            try
            {
                foreach (RvtFile rvtFile in sandwich.Files)
                {
                    Document fileDoc = this.uiApp.Application.OpenDocumentFile(rvtFile.GetFile());
                    try
                    {
                        foreach (Layer layer in sandwich.Layers)
                        {
                            ImportItemFromFile<AppearanceAssetElement>(fileDoc, doc, rvtFile.Id, layer.Material.Appearance);
                            ImportItemFromFile<FillPatternElement>(fileDoc, doc, rvtFile.Id, layer.Material.CutPattern);
                            ImportItemFromFile<FillPatternElement>(fileDoc, doc, rvtFile.Id, layer.Material.SurfacePattern);
                        }
                    }
                    finally
                    {
                        fileDoc.Close(false);
                    }
                }
                progress.Increment();

                // Layers go from the exterior (or top) side in their Order; widths are in
                // millimetres, and a layer thinner than minThickness gets minThickness.
                List<Layer> orderedLayers = sandwich.Layers.OrderBy(x => x.Order).ToList();
                IList<CompoundStructureLayer> structureLayers = new List<CompoundStructureLayer>();
                foreach (Layer layer in orderedLayers)
                {
                    ElementId matId = ImportMaterial(layer.Material, doc);
                    double width = Utils.ConvertMillimetersToFeet(Math.Max(layer.Width, this.minThickness));
                    structureLayers.Add(new CompoundStructureLayer(width, (MaterialFunctionAssignment)layer.Priority, matId));
                    progress.Increment();
                }

                CompoundStructure structure = CompoundStructure.CreateSimpleCompoundStructure(structureLayers);
                // The core is the run of IsCore layers; the layers before it form the exterior
                // shell and those after it the interior one.
                int firstCore = orderedLayers.FindIndex(x => x.IsCore);
                int lastCore = orderedLayers.FindLastIndex(x => x.IsCore);
                if (firstCore >= 0)
                {
                    structure.SetNumberOfShellLayers(ShellLayerType.Exterior, firstCore);
                    structure.SetNumberOfShellLayers(ShellLayerType.Interior, orderedLayers.Count - 1 - lastCore);
                }
                if (typeof(T) == typeof(WallType))
                {
                    for (int i = 0; i < orderedLayers.Count; i++)
                    {
                        structure.SetParticipatesInWrapping(i, orderedLayers[i].IsWrapping);
                    }
                }

                IsSandwichValid(doc, structure);

                importedType = this.FindElementByName<T>(doc, sandwich.Name);
                T baseType = importedType ?? new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().FirstOrDefault(x => x.GetCompoundStructure() != null);
                if (baseType == null)
                {
                    Document templateDoc = this.uiApp.Application.OpenDocumentFile(Settings.Instance.RvtSandwich);
                    try
                    {
                        T templateType = new FilteredElementCollector(templateDoc).OfClass(typeof(T)).Cast<T>().First(x => x.GetCompoundStructure() != null);
                        baseType = doc.GetElement(CopyElement(templateDoc, doc, templateType.Id)) as T;
                    }
                    finally
                    {
                        templateDoc.Close(false);
                    }
                }

                using (Transaction t = new Transaction(doc))
                {
                    t.Start("SolveRia - generate sandwich");

                    if (importedType == null)
                    {
                        importedType = baseType.Duplicate(sandwich.Name) as T;
                    }
                    importedType.SetCompoundStructure(structure);
                    SetSandwichParameters(sandwich, importedType);

                    t.Commit();
                }
                progress.Increment();

                if (sandwich.Parameters.Count > 0)
                {
                    SetParameters(doc, sandwich, importedType.Id);
                }

                if (!string.IsNullOrEmpty(sandwich.Guid))
                {
                    this.infoGenerator.AddInfo(importedType, sandwich.Guid, doc, "sandwich");
                }

                if (sandwich.UserData != null)
                {
                    new UserDataStorage(doc).WriteData(importedType, sandwich.UserData.ToString());
                    SolveriaPropertySets psets = sandwich.UserData.GetPropertySets();
                    if (psets != null && psets.Count() > 0)
                    {
                        ImportPsetProperties(doc, importedType, psets, false);
                    }
                }
                progress.Increment();
            }
            catch (Exception e)
            {
                progress.CloseForm();
                this.ShowErrorMsg($"{LocalizedStrings.ErrSandwichNotImported}\n{e.Message}");
                throw;
            }
            finally
            {
                progress.CloseForm();
            }

            if (Properties.Settings.Default.ObjectInsert)
            {
                try
                {
                    this.uiApp.ActiveUIDocument.PostRequestForElementTypePlacement(importedType);
                }
                catch
                {
                    // nthg
                }
            }
            else
            {
                this.ShowInfoDialog(LocalizedStrings.MsgCreatedSandwich, sandwich.Name);
                App.mainApp.ShowCatalogue();
            }
        }
        #endregion
        #endregion

        #region Private methods

        #region Element transfer

        private void ImportItemFromFile<T>(Document sourceDoc, Document targetDoc, int fileId, BaseRevitNameable element)
            where T : Element
        {
            // Only items that belong to the given source file are handled; items from other files
            // are left for their own pass.
            if (element != null && element.RvtFile == fileId)
            {
                // An element that already exists in the target by final name is reused and its id
                // is recorded, so nothing is copied twice.
                T target = this.FindElementByName<T>(targetDoc, element.Name);
                if (target != null)
                {
                    element.Id = target.Id.IntegerValue;
                    return;
                }

                Element source = this.FindElementByName<T>(sourceDoc, element.Placeholder ?? element.Name);
                if (source != null)
                {
                    ElementId newId = CopyElement(sourceDoc, targetDoc, source.Id);
                    element.Id = newId.IntegerValue;

                    // The rename happens only when the placeholder differs from the final name;
                    // with no placeholder, the copied name already matches.
                    if (element.Placeholder != null && element.Placeholder != element.Name)
                    {
                        using (Transaction t = new Transaction(targetDoc))
                        {
                            t.Start("SolveRia - rename fill pattern");

                            targetDoc.GetElement(newId).Name = element.Name;

                            t.Commit();
                        }
                    }
                }
            }
        }

        private void SetParameters(Document targetDoc, BaseProduct product, ElementId newElementId)
        {
            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Adding Parameters");

                Element newElement = targetDoc.GetElement(newElementId);

                foreach (Common.Objects.Parameter param in product.Parameters)
                {
                    // Non-shared parameters are ignored here.
                    if (param.IsShared)
                    {
                        // Shared parameters are matched by GUID. A parameter is added to the
                        // project only when the element doesn't have it yet, and then it is looked
                        // up again.
                        Autodesk.Revit.DB.Parameter existingParam = newElement.get_Parameter(new Guid(param.Guid));
                        if (existingParam == null)
                        {
                            this.ParameterImporter.AddDefinitionToProject(
                                targetDoc,
                                newElement.Category,
                                param.Name,
                                param.Guid,
                                string.Empty,
                                param.ParameterType,
                                param.IsInstance,
                                (BuiltInParameterGroup)param.Group,
                                param.IsIfc);

                            existingParam = newElement.get_Parameter(new Guid(param.Guid));
                        }

                        if (existingParam != null)
                        {
                            // Read-only parameters, such as values driven by a formula, are
                            // skipped instead of throwing.
                            if (!existingParam.IsReadOnly)
                            {
                                SetParamValue(existingParam, param.Value, param.Units);
                            }
                        }
                    }
                }

                t.Commit();
            }
        }
        #endregion

        #region sandwich/materials

        /// <summary>
        /// check that the wall or floor are correctly constructed
        /// </summary>
        /// <param name="tempDoc">Document holding the layers materials</param>
        /// <param name="structure">Compound structure to check</param>
        private void IsSandwichValid(Document tempDoc, CompoundStructure structure)
        {
            IDictionary<int, CompoundStructureError> errors;
            IDictionary<int, int> indexes;
            // The method returns normally when the structure is valid and throws with one line per
            // failing layer otherwise.
            if (!structure.IsValid(tempDoc, out errors, out indexes))
            {
                IList<CompoundStructureLayer> layers = structure.GetLayers();

                StringBuilder message = new StringBuilder();

                foreach (KeyValuePair<int, CompoundStructureError> error in errors)
                {
                    // The error keys are layer indexes into GetLayers, so each message names the
                    // material of the offending layer.
                    message.AppendLine($"{tempDoc.GetElement(layers[error.Key].MaterialId).Name}: {error.Value}");
                }

                throw new Exception(message.ToString());
            }
        }

        /// <summary>
        /// Set parameter value, depending of its value type
        /// </summary>
        /// <param name="rvtParam">Revit parameter type</param>
        /// <param name="value">String with value to import</param>
        /// <param name="units">Units type the value has to be</param>
        private void SetParamValue(Autodesk.Revit.DB.Parameter rvtParam, string value, int units)
        {
            switch (rvtParam.StorageType)
            {
                case StorageType.Double:
                    // Units type codes are commented on class DisplayUnitType
                    DisplayUnitType type = (DisplayUnitType)units;
                    if (type == DisplayUnitType.DUT_CUSTOM)
                    {
                        // Commas become dots and parsing uses the invariant culture, so "0,25" and
                        // "0.25" both read as 0.25 whatever the machine's locale.
                        rvtParam.Set(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Catalogue values arrive in display units and Revit stores doubles in
                        // internal units. For example, 300 with a millimetre unit is stored as
                        // about 0.984 feet.
                        rvtParam.Set(UnitUtils.ConvertToInternalUnits(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture), type));
                    }
                    break;

                case StorageType.String:
                    // With units for string there isn't need to convert
                    rvtParam.Set(value);
                    break;

                case StorageType.Integer:
                    // Integer values are parsed with the current culture and throw on non-numeric
                    // text. The exception propagates out of the enclosing transaction.
                    rvtParam.Set(Convert.ToInt32(value));
                    break;

                case StorageType.ElementId:
                    // The text is read as a raw element id number in the target document, with no
                    // name lookup.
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
        /// Sets appearance, fill patterns, physical assets and parameters of the imported material
        /// </summary>
        /// <param name="material">Material to import</param>
        /// <param name="importedMaterial">Revit material imported to document</param>
        /// <param name="targetDoc">Document the material is imported to</param>
        /// <param name="appearanceDoc">Appearance document opened, or null</param>
        /// <param name="cutFillDoc">Cut fill pattern document opened, or null</param>
        /// <param name="surfaceFillDoc">Surface fill pattern document opened, or null</param>
        /// <param name="sandwichDoc">Sandwich document</param>
        private void SetMaterialProperties(Objects.Material material, Autodesk.Revit.DB.Material importedMaterial, Document targetDoc, ref Document appearanceDoc, ref Document cutFillDoc, ref Document surfaceFillDoc, Document sandwichDoc = null)
        {
            ElementId appearanceId = ElementId.InvalidElementId;
            if (material.Appearance != null)
            {
                // A positive Id means the element already lives in the target document, so its
                // file is neither opened nor copied.
                if (material.Appearance.Id > 0)
                {
                    appearanceId = new ElementId(material.Appearance.Id);
                }
                else
                {
                    // The opened document is passed back through the ref argument so the caller
                    // can close it in its finally block, even if a later step throws.
                    appearanceId = GetRenderAppearance(targetDoc, ref appearanceDoc, material.Appearance);
                }
            }

            ElementId cutPatternId = ElementId.InvalidElementId;
            if (material.CutPattern != null)
            {
                if (material.CutPattern.Id > 0)
                {
                    cutPatternId = new ElementId(material.CutPattern.Id);
                }
                else
                {
                    cutPatternId = GetFillPattern(targetDoc, ref cutFillDoc, material.CutPattern);
                }
            }

            ElementId surfacePatternId = ElementId.InvalidElementId;
            if (material.SurfacePattern != null)
            {
                if (material.SurfacePattern.Id > 0)
                {
                    surfacePatternId = new ElementId(material.SurfacePattern.Id);
                }
                else
                {
                    surfacePatternId = GetFillPattern(targetDoc, ref surfaceFillDoc, material.SurfacePattern);
                }
            }

            // The property sets are created in their own transactions before the material
            // transaction starts; that transaction only links them by id.
            PropertySetElement thermalSet = material.ThermalProperties != null ? GetThermalProperties(targetDoc, material.ThermalProperties, material) : null;
            PropertySetElement structuralSet = material.StructuralProperties != null ? GetStructuralProperties(targetDoc, material.StructuralProperties, material) : null;

            if (material.UserData != null)
            {
                SolveriaPropertySets psets = material.UserData.GetPropertySets();
                if (psets != null && psets.Count() > 0)
                {
                    ImportPsetProperties(targetDoc, importedMaterial, psets, true);
                }
            }

            // Inside a sandwich the product parameters are not written onto the layer material.
            if (sandwichDoc == null && material.Parameters.Count > 0)
            {
                SetParameters(targetDoc, material, importedMaterial.Id);
            }

            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - setting up material parameters");

                if (appearanceId != ElementId.InvalidElementId)
                {
                    importedMaterial.AppearanceAssetId = appearanceId;
                }

                if (cutPatternId != ElementId.InvalidElementId)
                {
                    importedMaterial.CutForegroundPatternId = cutPatternId;
                }

                if (surfacePatternId != ElementId.InvalidElementId)
                {
                    importedMaterial.SurfaceForegroundPatternId = surfacePatternId;
                }

                if (thermalSet != null)
                {
                    importedMaterial.SetMaterialAspectByPropertySet(MaterialAspect.Thermal, thermalSet.Id);
                }

                if (structuralSet != null)
                {
                    importedMaterial.SetMaterialAspectByPropertySet(MaterialAspect.Structural, structuralSet.Id);
                }

                // This call renames the material and sets its colours in the same transaction as
                // the asset links, so they commit together.
                SetMaterialParameters(material, importedMaterial);

                if (material.BuildInParams != null)
                {
                    SetBuildInParameters(importedMaterial, material.BuildInParams);
                }

                t.Commit();
            }
        }

        public void ImportPsetProperties(Document targetDoc, Element importedElement, SolveriaPropertySets psets, bool isInstance)
        {
            // The code 1 is passed to ParameterImporter as the parameter type for every pset
            // property, so all of them are created as the same type.
            const int textType = (int)ParameterType.Text;
            const BuiltInParameterGroup paramGroup = BuiltInParameterGroup.PG_DATA;

            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Adding Pset Properties");
                foreach (SolveriaPropertySet pset in psets)
                {
                    foreach (SolveriaXMLProperty prop in pset)
                    {
                        // The lookup is by shared GUID, not by name, so a parameter that already
                        // exists under another name is reused instead of being defined again.
                        Autodesk.Revit.DB.Parameter existingParam = importedElement.get_Parameter(new Guid(prop.Guid));
                        Trace.WriteLine(prop.Name);
                        if (existingParam == null)
                        {
                            string paramName = prop.Name;
                            // The stored parameter name always starts with a space; a name that
                            // already has one is kept as it is, so it never gets two leading
                            // spaces.
                            if (!paramName.StartsWith(" "))
                            {
                                paramName = " " + prop.Name;
                            }

                            string description = prop.Description;

                            // Adjusting with an empty string instead of NULL
                            if (prop.Description == null)
                            {
                                description = string.Empty;
                            }

                            this.ParameterImporter.AddDefinitionToProject(
                                targetDoc,
                                importedElement.Category,
                                paramName,
                                prop.Guid,
                                description,
                                textType,
                                isInstance,
                                paramGroup,
                                false);

                            // The lookup is repeated after the definition is bound; if the binding
                            // did not reach this element's category, existingParam stays null and
                            // the value is skipped.
                            existingParam = importedElement.get_Parameter(new Guid(prop.Guid));
                        }

                        if (existingParam != null)
                        {
                            if (!existingParam.IsReadOnly)
                            {
                                string value = prop.Value;
                                // Values get the same single leading space as names. Example:
                                // "Oak" is written as " Oak", while " Oak" stays unchanged.
                                if (!prop.Value.StartsWith(" "))
                                {
                                    value = " " + value;
                                }

                                // A units code of -2 is neither DUT_CUSTOM nor a Double unit here,
                                // because the parameter is created as text type 1. The value
                                // therefore takes the String branch and is written as is.
                                SetParamValue(existingParam, value, (int)DisplayUnitType.DUT_UNDEFINED);
                            }
                        }
                    }
                }

                t.Commit();
            }
        }

        /// <summary>
        /// Reads the product measures from the goBIM service as shared parameters
        /// </summary>
        private List<Objects.Parameter> GetGoBimParams()
        {
            string apiUrl = "https://api.gobim.com";
            string token = null;

            using (WebClient client = new WebClient() { Encoding = Encoding.UTF8 })
            {
                // The service account is read from config.ini, not kept in the code.
                MelroBex.Config config = new MelroBex.Config();
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                token = client.UploadString(apiUrl + "/accounts/login", "POST", $"{{'username': '{config.GetProperty("GoBimUsername")}', 'password': '{config.GetProperty("GoBimPassword")}'}}");
                // The login response comes back as a JSON string literal, so its surrounding
                // quotes are stripped before it is used as the token header.
                token = token.Trim('"');
            }

            List<Objects.Parameter> parameters = new List<Objects.Parameter>();
            if (!string.IsNullOrEmpty(token))
            {
                string language = "en";
                string productId = "13845152";
                string usesUrl = string.Format("https://api.gobim.com/products/getuses?id={0}&language={1}", productId, language);
                string usesResponse = GetResponse(usesUrl, token);
                dynamic uses = JsonConvert.DeserializeObject(usesResponse);

                string useIds = string.Empty;
                foreach (dynamic use in uses)
                {
                    // Builds a comma-separated list, for example ids 4 and 7 become "4,7" once the
                    // trailing comma is trimmed.
                    useIds += use.Id + ",";
                }
                useIds = useIds.TrimEnd(',');

                string productResponse = GetResponse(apiUrl + "/Products/GetProduct/" + productId, token);
                dynamic product = JsonConvert.DeserializeObject(productResponse);

                foreach (dynamic category in product.Categories)
                {
                    foreach (dynamic property in category.Properties)
                    {
                        foreach (dynamic measure in property.Measures)
                        {
                            parameters.Add(new Objects.Parameter
                            {
                                Name = measure.Description,
                                Value = measure.Value,
                                IsShared = true,
                                IsInstance = true,
                                Group = (int)BuiltInParameterGroup.PG_ADSK_MODEL_PROPERTIES,
                                Guid = Guid.NewGuid().ToString(),
                                IsIfc = false,
                                ParameterType = (int)ParameterType.Text,
                                Units = -1,
                            });
                        }
                    }
                }
            }

            // Measures are de-duplicated by name and the first one wins, because every entry gets
            // a fresh GUID and repeated names would otherwise become separate parameters.
            return parameters.GroupBy(x => x.Name).Select(g => g.First()).ToList();
        }

        private string GetResponse(string url, string token)
        {
            using (WebClient client = new WebClient() { Encoding = Encoding.UTF8 })
            {
                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                client.Headers.Add("Token", token);
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// Prepares transaction to copy selected elements and cleans it after, if it doesn't work then ti throws an error
        /// </summary>
        /// <param name="sourceDoc">Original document</param>
        /// <param name="targetDoc">Document to copy the elements on</param>
        /// <param name="elements">Elements to copy</param>
        private ICollection<ElementId> CopyElements(Document sourceDoc, Document targetDoc, ICollection<ElementId> elements)
        {
            ICollection<ElementId> copiedElementIds;

            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Elements transfer");

                CopyPasteOptions options = new CopyPasteOptions();
                options.SetDuplicateTypeNamesHandler(new TransferHandler());

                copiedElementIds = ElementTransformUtils.CopyElements(sourceDoc, elements, targetDoc, null, options);

                t.Commit();
            }

            return copiedElementIds;
        }

        /// <summary>
        /// Prepares transaction to copy specific element and cleans it after, if it doesn't work then ti throws an error
        /// </summary>
        /// <param name="sourceDoc">Original document</param>
        /// <param name="targetDoc">Document to copy the elements on</param>
        /// <param name="element">Elements to copy</param>
        private ElementId CopyElement(Document sourceDoc, Document targetDoc, ElementId element)
        {
            ElementId copiedElementId = ElementId.InvalidElementId;

            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Element transfer");

                CopyPasteOptions options = new CopyPasteOptions();
                // TransferHandler decides what happens when a type name already exists in the
                // target, so repeated imports don't stop on the duplicate-name prompt.
                options.SetDuplicateTypeNamesHandler(new TransferHandler());

                // Only the first returned id is kept; the copy may bring along dependent elements
                // whose ids are dropped.
                copiedElementId = ElementTransformUtils.CopyElements(sourceDoc, new[] { element }, targetDoc, null, options)
                    .FirstOrDefault();

                t.Commit();
            }

            return copiedElementId;
        }
        #endregion

        #region Dialogs

        /// <summary>
        /// Imports the fill pattern associated with the material
        /// </summary>
        /// <param name="targetDoc">Document the material is imported to</param>
        /// <param name="fillDoc">Fillpattern document opened, or null</param>
        /// <param name="pattern">Fill pattern to import</param>
        private ElementId GetFillPattern(Document targetDoc, ref Document fillDoc, BaseRevitNameable pattern)
        {
            FillPatternElement targetFill = this.FindElementByName<FillPatternElement>(targetDoc, pattern.Name);
            if (targetFill == null)
            {
                // Fill file should exist as it was generated with it
                string file = pattern.GetFile();
                if (!File.Exists(file))
                {
                    throw new Exception($"{LocalizedStrings.ErrProjectNotFound}:\n {file}");
                }

                fillDoc = this.uiApp.Application.OpenDocumentFile(file);

                // Source patterns are looked up by Placeholder when one is set, and target
                // patterns by the final Name, which is why the rename below is needed.
                FillPatternElement sourceFill = this.FindElementByName<FillPatternElement>(fillDoc, pattern.Placeholder ?? pattern.Name);
                if (sourceFill == null)
                {
                    throw new Exception($"{LocalizedStrings.ErrFillNotFound}:\n {pattern.Name}");
                }

                // Copy it
                ICollection<ElementId> sourceFillIds = new List<ElementId>
                {
                    sourceFill.Id,
                };
                ICollection<ElementId> copiedFill = CopyElements(fillDoc, targetDoc, sourceFillIds);

                ElementId copiedFillId = copiedFill.FirstOrDefault();
                // FirstOrDefault on an empty copy result yields null, not InvalidElementId, so
                // this check only filters an explicit invalid id.
                if (copiedFillId != ElementId.InvalidElementId)
                {
                    if (pattern.Placeholder != null && pattern.Placeholder != pattern.Name)
                    {
                        using (Transaction t = new Transaction(targetDoc))
                        {
                            t.Start("SolveRia - rename fill pattern");

                            targetDoc.GetElement(copiedFillId).Name = pattern.Name;

                            t.Commit();
                        }
                    }
                }

                return copiedFillId;
            }

            return targetFill.Id;
        }

        /// <summary>
        /// Imports appearance element associated with the material
        /// </summary>
        /// <param name="targetDoc">Document the material is imported to</param>
        /// <param name="appearanceDoc">Appearance document opened, or null</param>
        /// <param name="appearance">Appearance to import</param>
        private ElementId GetRenderAppearance(Document targetDoc, ref Document appearanceDoc, BaseRevitNameable appearance)
        {
            AppearanceAssetElement targetAppearance = AppearanceAssetElement.GetAppearanceAssetElementByName(targetDoc, appearance.Name);
            if (targetAppearance == null)
            {
                // An appearance with no file is optional: the material keeps its default
                // appearance instead of failing.
                if (appearance.File == null)
                {
                    return ElementId.InvalidElementId;
                }

                string file = appearance.GetFile();
                if (!File.Exists(file))
                {
                    throw new Exception($"{LocalizedStrings.ErrProjectNotFound}:\n {file}");
                }

                appearanceDoc = this.uiApp.Application.OpenDocumentFile(file);

                // When a Placeholder is set, the source file holds the asset under that name;
                // after copying, it is renamed to the catalogue name so later imports find it in
                // the target.
                targetAppearance = AppearanceAssetElement.GetAppearanceAssetElementByName(appearanceDoc, appearance.Placeholder ?? appearance.Name);
                if (targetAppearance == null)
                {
                    throw new Exception($"{LocalizedStrings.ErrMaterialNotFound}:\n {appearance.Name}");
                }

                ICollection<ElementId> sourceAppearanceIds = new List<ElementId>
                {
                    targetAppearance.Id,
                };
                ICollection<ElementId> copiedAppearanceIds = CopyElements(appearanceDoc, targetDoc, sourceAppearanceIds);

                ElementId copiedAppearanceId = copiedAppearanceIds.FirstOrDefault();
                if (copiedAppearanceId != ElementId.InvalidElementId)
                {
                    if (appearance.Placeholder != null && appearance.Placeholder != appearance.Name)
                    {
                        using (Transaction t = new Transaction(targetDoc))
                        {
                            t.Start("SolveRia - rename fill pattern");

                            targetDoc.GetElement(copiedAppearanceId).Name = appearance.Name;

                            t.Commit();
                        }
                    }
                }

                return copiedAppearanceId;
            }

            return targetAppearance.Id;
        }

        private PropertySetElement GetThermalProperties(Document targetDoc, Objects.ThermalProperties thermalProperties, Objects.Material material)
        {
            // Check if a thermalProperties with this name already exists
            PropertySetElement materialThermalProperties = this.FindElementByName<PropertySetElement>(targetDoc, thermalProperties.Name);
            if (materialThermalProperties == null)
            {
                // Create new thermal asset
                ThermalAsset thermalAsset = new ThermalAsset(
                    thermalProperties.Name,
                    ThermalMaterialType.Solid);

                thermalAsset.Behavior = (StructuralBehavior)thermalProperties.StructuralBehavior;

                // PropertySetElement.Update has conversion to a "internal unit" which is a superset of SI units.

                // From Xml: W/(m*K)
                if (thermalProperties.ThermalConductivity != 0)
                {
                    thermalAsset.ThermalConductivity = UnitUtils.ConvertToInternalUnits(thermalProperties.ThermalConductivity, DisplayUnitType.DUT_WATTS_PER_METER_KELVIN);
                }

                // From Xml: kg/m3
                if (thermalProperties.Density != 0)
                {
                    thermalAsset.Density = UnitUtils.ConvertToInternalUnits(thermalProperties.Density, DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER);
                }

                // From Xml: J/(kg*K)
                if (thermalProperties.SpecificHeat != 0)
                {
                    thermalAsset.SpecificHeat = UnitUtils.ConvertToInternalUnits(thermalProperties.SpecificHeat, DisplayUnitType.DUT_JOULES_PER_KILOGRAM_CELSIUS);
                }

                thermalAsset.TransmitsLight = thermalProperties.TransmitsLight;

                using (Transaction t = new Transaction(targetDoc))
                {
                    t.Start("SolveRia - setting up material thermal properties");

                    materialThermalProperties = PropertySetElement.Create(targetDoc, thermalAsset);
                    materialThermalProperties.get_Parameter(BuiltInParameter.PROPERTY_SET_DESCRIPTION).Set(material.Description);
                    materialThermalProperties.get_Parameter(BuiltInParameter.MATERIAL_ASSET_PARAM_SOURCE).Set(material.Manufacturer);
                    materialThermalProperties.get_Parameter(BuiltInParameter.MATERIAL_ASSET_PARAM_SOURCE_URL).Set(material.Url);

                    if (thermalProperties.BuildInParams != null)
                    {
                        SetBuildInParameters(materialThermalProperties, thermalProperties.BuildInParams);
                    }

                    t.Commit();
                }
            }

            return materialThermalProperties;
        }

        private Autodesk.Revit.DB.PropertySetElement GetStructuralProperties(Document targetDoc, Objects.StructuralProperties structuralProperties, Objects.Material material)
        {
            // Check if a structural properties with this name already exists
            PropertySetElement materialStructuralProperties = this.FindElementByName<PropertySetElement>(targetDoc, structuralProperties.Name);
            if (materialStructuralProperties == null)
            {
                // Create new structural asset
                StructuralAsset structuralAsset = new StructuralAsset(
                    structuralProperties.Name, (StructuralAssetClass)(structuralProperties.StructuralAssetClass == 0 ? 1 : structuralProperties.StructuralAssetClass));

                structuralAsset.Behavior = (StructuralBehavior)structuralProperties.Behavior;

                // PropertySetElement.Update has conversion into a "internal unit" which is a superset of SI units.

                // From Xml: kg/m3
                if (structuralProperties.Density != 0)
                {
                    structuralAsset.Density = UnitUtils.ConvertToInternalUnits(structuralProperties.Density, DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER);
                }

                using (Transaction t = new Transaction(targetDoc))
                {
                    t.Start("SolveRia - setting up material thermal properties");

                    materialStructuralProperties = PropertySetElement.Create(targetDoc, structuralAsset);
                    materialStructuralProperties.get_Parameter(BuiltInParameter.PROPERTY_SET_DESCRIPTION).Set(material.Description);
                    materialStructuralProperties.get_Parameter(BuiltInParameter.MATERIAL_ASSET_PARAM_SOURCE).Set(material.Manufacturer);
                    materialStructuralProperties.get_Parameter(BuiltInParameter.MATERIAL_ASSET_PARAM_SOURCE_URL).Set(material.Url);

                    if (structuralProperties.BuildInParams != null)
                    {
                        SetBuildInParameters(materialStructuralProperties, structuralProperties.BuildInParams);
                    }

                    t.Commit();
                }
            }

            return materialStructuralProperties;
        }

        private void SetBuildInParameters(Element element, IEnumerable<BuildInParam> buildInParams)
        {
            foreach (BuildInParam property in buildInParams)
            {
                // The definition number is cast straight to BuiltInParameter; parameters the
                // element lacks return null and are skipped without error.
                Autodesk.Revit.DB.Parameter newParam = element.get_Parameter((BuiltInParameter)property.Definition);
                if (newParam != null)
                {
                    if (property.Unit != -1)
                    {
                        // A unit of -1 means the value is stored as text; any other code is a
                        // DisplayUnitType, and the value is parsed invariantly and converted to
                        // internal units.
                        newParam.Set(UnitUtils.ConvertToInternalUnits(double.Parse(property.Value, CultureInfo.InvariantCulture), (DisplayUnitType)property.Unit));
                    }
                    else
                    {
                        newParam.Set(property.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Sets materialIds into Revit material element
        /// </summary>
        /// <param name="material">Material to import</param>
        /// <param name="importedMat">Revit material imported to document</param>
        private void SetMaterialParameters(Objects.Material material, Autodesk.Revit.DB.Material importedMat)
        {
            // The material is renamed to the catalogue name, so a material created under a
            // different name also ends with the catalogue name.
            importedMat.Name = material.Name;

            if (!string.IsNullOrEmpty(material.Class))
            {
                importedMat.MaterialCategory = material.Class;
                importedMat.MaterialClass = material.Class;
            }

            importedMat.Transparency = material.Transparency;

            if (material.Color != null)
            {
                importedMat.Color = material.Color.GetRvtColor();
            }

            // Pattern colours that are missing fall back to the user's default cut and surface
            // colours from the settings.
            if (material.CutPatternColor == null)
            {
                importedMat.CutForegroundPatternColor = this.GetRvtColor(Properties.Settings.Default.FillCutColor);
            }
            else
            {
                importedMat.CutForegroundPatternColor = material.CutPatternColor.GetRvtColor();
            }

            if (material.SurfacePatternColor == null)
            {
                importedMat.SurfaceForegroundPatternColor = this.GetRvtColor(Properties.Settings.Default.FillSurfaceColor);
            }
            else
            {
                importedMat.SurfaceForegroundPatternColor = material.SurfacePatternColor.GetRvtColor();
            }

            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(material.Description);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(material.Comments);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(material.Manufacturer);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(material.Model);
            importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(material.Url);

            if (!string.IsNullOrEmpty(material.Cost))
            {
                importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(double.Parse(material.Cost, CultureInfo.InvariantCulture));
            }
        }

        private Autodesk.Revit.DB.Color GetRvtColor(System.Drawing.Color winColor)
        {
            return new Autodesk.Revit.DB.Color(winColor.R, winColor.G, winColor.B);
        }

        private void UpdateMaterialParameters(Autodesk.Revit.DB.Material existingMat, Autodesk.Revit.DB.Material importedMat)
        {
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).AsString());
            existingMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(importedMat.get_Parameter(BuiltInParameter.ALL_MODEL_URL).AsString());
            existingMat.Color = importedMat.Color;
        }

        /// <summary>
        /// Set sandwich parameters
        /// </summary>
        /// <param name="sandwich">Object containing all needed data</param>
        /// <param name="newSandwich">Element of such type</param>
        private void SetSandwichParameters<T>(Sandwich sandwich, T newSandwich)
            where T : HostObjAttributes
        {
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set(sandwich.Description);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).Set(sandwich.Comments);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set(sandwich.Manufacturer);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(sandwich.Model);
            newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_URL).Set(sandwich.Url);
            if (!string.IsNullOrEmpty(sandwich.Cost))
            {
                newSandwich.get_Parameter(BuiltInParameter.ALL_MODEL_COST).Set(double.Parse(sandwich.Cost, CultureInfo.InvariantCulture));
            }
        }
        #endregion

        #endregion
    }
}
