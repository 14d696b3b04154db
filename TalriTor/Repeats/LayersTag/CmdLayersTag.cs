/*
 * Lets the user pick one wall, floor, roof or ceiling and places a layer tag on it. Before the
 * pick, the command binds the shared layer parameters to those four categories and loads the layer
 * tag family if the project lacks it. Both steps commit their own transactions, so they remain
 * even when the pick is cancelled. The tag is created through TagHandler at the picked point, and
 * the project's earlier default multi-category tag type is then set back. Errors in the setup
 * steps are shown in dialogs and do not end the command.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;

using TalriTor.Common;
using System.IO;


namespace TalriTor.LayersTag
{
    /// <summary>
    /// Manual mode: Revit opens no transaction for the command, so each change below starts and
    /// commits its own.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class CmdLayersTag : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Application app = uiapp.Application;
            Document doc = uidoc.Document;
            // Read before anything else runs so it can be written back at the end;
            // InvalidElementId here means the project had no default multi-category tag type.
            ElementId defaultMultiTagId = doc.GetDefaultFamilyTypeId(new ElementId(BuiltInCategory.OST_MultiCategoryTags));
            AddParam(doc);
            LoadTagFamily(doc, TalriTor.Common.Settings.Instance.LayerTagFamily);
            Reference pickRef;
            try
            {
                Selection sel = uidoc.Selection;
                // StructureFilter limits the pick to wall, floor, roof and ceiling elements.
                // PickObject throws when the user cancels, and any exception here ends the command
                // as Cancelled.
                pickRef = sel.PickObject(ObjectType.Element, new StructureFilter(), LocalizedStrings.PromptSelectCompoundStructure);
            }
            catch (Exception)
            {
                return Result.Cancelled;
            }

            TagHandler tagHandler = new TagHandler();
            // pickRef.GlobalPoint, the point the user clicked on the element, is used as the tag
            // position.
            IndependentTag newTag = tagHandler.CreateIndependentTag(doc, pickRef, pickRef.GlobalPoint);

            try
            {
                // Writes back the default read at the start; if there was none, the default is
                // left as it is after tag creation.
                if (defaultMultiTagId != ElementId.InvalidElementId)
                {
                    using (Transaction t2 = new Transaction(doc))
                    {
                        t2.Start("BT - set default multi tag family");
                        doc.SetDefaultFamilyTypeId(new ElementId(BuiltInCategory.OST_MultiCategoryTags), defaultMultiTagId);
                        t2.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to restore the default is only reported: the tag stays and the command
                // still returns Succeeded.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// The family is loaded only into project documents and only when no family with the
        /// configured tag name is present. familyPath is a file path.
        /// </summary>
        private void LoadTagFamily(Document doc, string familyPath)
        {
            Family family = null;
            if (doc.IsFamilyDocument == false)
            {
                // A family already in the project under the configured real name stops the load,
                // so repeated runs do not load it again.
                Element tagFamily = new FilteredElementCollector(doc).OfClass(typeof(Family)).Where(x => x.Name == TalriTor.Common.Settings.Instance.RealLayerTagFamilyName).FirstOrDefault();
                if (tagFamily != null)
                    return;
                if (System.IO.File.Exists(familyPath))
                {
                    using (Transaction t = new Transaction(doc))
                    {
                        t.Start("SolveRia - Loading layers tag family");
                        // The loaded family is renamed to RealLayerTagFamilyName, the name the
                        // lookup above searches for, so the name stored in the file does not
                        // matter for later runs.
                        doc.LoadFamily(familyPath, out family);
                        if (family != null)
                            family.Name = TalriTor.Common.Settings.Instance.RealLayerTagFamilyName;
                        t.Commit();
                    }
                }
                else
                {
                    // A missing file is reported with its path, and the command goes on without
                    // loading the family.
                    Utils.ShowRevitDialog(LocalizedStrings.Error, LocalizedStrings.LayerTagNotFound, familyPath);
                }
            }
        }

        /// <summary>
        /// Binds every definition in the shared parameter file's Layers group as a type parameter
        /// of walls, floors, ceilings and roofs, grouped under Structure. Revit reads shared
        /// parameters from the application-wide file setting, so the plugin's file is swapped in
        /// only while the binding is done.
        /// </summary>
        private void AddParam(Document doc)
        {
            try
            {
                string txtFile = TalriTor.Common.Settings.Instance.SharedParamTxt;
                Autodesk.Revit.ApplicationServices.Application app = doc.Application;
                // Kept so that the user's own shared parameter file setting can be put back
                // afterwards.
                string originalParamFile = app.SharedParametersFilename.Clone() as string;
                using (Transaction trans = new Transaction(doc))
                {
                    trans.Start("SolveRia - Adding wall layer parameters");
                    // The user's setting is put back in the finally block below, also when an
                    // exception rolls the uncommitted transaction back.
                    app.SharedParametersFilename = txtFile;
                    try
                    {
                        DefinitionFile defFile = app.OpenSharedParameterFile();
                        // A null result means the configured file could not be opened. The
                        // exception reaches the outer catch, and the transaction, never committed,
                        // is rolled back.
                        if (defFile == null)
                            throw new Exception(LocalizedStrings.ErrTxtParamNotFound);
                        Category walls = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
                        Category floors = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Floors);
                        Category ceilings = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings);
                        Category roofs = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Roofs);


                        CategorySet categories = app.Create.NewCategorySet();
                        categories.Insert(walls);
                        categories.Insert(floors);
                        categories.Insert(ceilings);
                        categories.Insert(roofs);
                        // A type binding stores the values on the element type, so all instances
                        // of one wall type share the same layer values.
                        Binding binding = app.Create.NewTypeBinding(categories);

                        BindingMap bindingMap = new UIApplication(app).ActiveUIDocument.Document.ParameterBindings;
                        DefinitionGroups definitionGroups = defFile.Groups;
                        // First throws when the file has no group named Layers; that error also
                        // reaches the outer catch and its dialog.
                        DefinitionGroup definitionGroup = (from g in definitionGroups
                                                           where g.Name == "Layers"
                                                           select g).First();
                        Definitions definitions = definitionGroup.Definitions;
                        // Any definition that is not external stops the whole binding, and
                        // bindings already inserted in this loop are discarded with the
                        // uncommitted transaction.
                        foreach (Definition definition in definitions)
                        {
                            ExternalDefinition extDef = definition as ExternalDefinition;
                            if (extDef == null)
                                throw new Exception(LocalizedStrings.ErrParamNotFound);

                            bindingMap.Insert(extDef, binding, BuiltInParameterGroup.PG_STRUCTURE);
                        }
                    }
                    finally
                    {
                        app.SharedParametersFilename = originalParamFile;
                    }
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown but not rethrown, so Execute goes on to the family load and the
                // pick.
                TaskDialog.Show(LocalizedStrings.Error, ex.Message);
            }
        }
    }
}
