/*
 * Places a layer tag on one picked wall, floor, roof or ceiling. First it binds the shared
 * parameters from the "Layers" group to those four categories as type parameters, and loads the
 * tag family if the project lacks it. TagHandler then creates the tag at the picked point. The
 * default multi-category tag type is read before anything changes and written back at the end, so
 * the project keeps its earlier default. Each setup step commits its own transaction, so if the
 * user cancels the pick, the parameter bindings and the loaded family remain.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using TalriTor.Common;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Settings = TalriTor.Common.Settings;

namespace TalriTor.LayersTag
{
    [Transaction(TransactionMode.Manual)]
    public class CmdLayersTag : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uiApp = commandData.Application;
            var uiDoc = uiApp.ActiveUIDocument;
            var doc = uiDoc.Document;

            // Read before any change. If there is no default, the id is InvalidElementId and the
            // restore step below is skipped.
            ElementId tagTypeId = doc.GetDefaultFamilyTypeId(new ElementId(BuiltInCategory.OST_MultiCategoryTags));

            // A failure in AddParam only shows a dialog and does not stop the command.
            AddParam(doc);
            // The path is built here, not read from LayerTagFamily, which throws for a missing file
            // before LoadTagFamily can show its own message.
            LoadTagFamily(doc, Settings.Instance.ResourceVersionDir + Settings.Instance.LayerTagFamilyName + ".rfa");

            Reference reference;
            try
            {
                var sel = uiDoc.Selection;
                // Revit throws when the user cancels the pick, and every exception here is treated
                // as a cancel. StructureFilter limits which elements can be picked.
                reference = sel.PickObject(ObjectType.Element, new StructureFilter(), LocalizedStrings.PromptSelectCompoundStructure);
            }
            catch (Exception)
            {
                return Result.Cancelled;
            }

            var tagHandler = new TagHandler();
            // The tag is anchored at the point where the user clicked the element.
            tagHandler.CreateIndependentTag(doc, reference, reference.GlobalPoint);

            //restore default tag type when we leave
            try
            {
                if (tagTypeId != ElementId.InvalidElementId)
                {
                    using (Transaction t = new Transaction(doc))
                    {
                        t.Start("BT - set default multi tag family");
                        // The command uses TransactionMode.Manual, so writing the default back
                        // needs its own transaction.
                        doc.SetDefaultFamilyTypeId(new ElementId(BuiltInCategory.OST_MultiCategoryTags), tagTypeId);
                        t.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                // A failed restore is shown to the user, but the command still returns Succeeded.
                MessageBox.Show(e.Message);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Works only in project documents. It returns early if a family named
        /// RealLayerTagFamilyName already exists, and renaming the newly loaded family to that name
        /// is what lets this check find it on later runs.
        /// </summary>
        private void LoadTagFamily(Document doc, string familyPath)
        {
            Family family = null;
            if (!doc.IsFamilyDocument) //we are in a project doc
            {
                var existFamily = new FilteredElementCollector(doc).OfClass(typeof(Family)).Where(x => x.Name == Settings.Instance.RealLayerTagFamilyName).FirstOrDefault();

                if (existFamily != null)
                    return;

                // A missing file is shown with its path, and the command then goes on without the
                // family.
                if (!File.Exists(familyPath))
                {
                    Utils.ShowRevitDialog(LocalizedStrings.Error, LocalizedStrings.LayerTagNotFound, familyPath);
                    return;
                }

                using (Transaction trans = new Transaction(doc))
                {
                    trans.Start("SolveRia - Loading layers tag family");
                    doc.LoadFamily(familyPath, out family);
                    if(family != null) family.Name = Settings.Instance.RealLayerTagFamilyName;
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Points the application at SharedParamTxt for the length of this transaction. It then
        /// binds every definition in that file's "Layers" group as a type parameter on walls,
        /// floors, roofs and ceilings, under the structural analysis group.
        /// </summary>
        private void AddParam(Document doc)
        {
            try
            {
                var txtFile = Settings.Instance.SharedParamTxt;

                var app = doc.Application;
                // The user's shared parameter file path is saved here so the finally block can put
                // it back.
                var old = app.SharedParametersFilename.Clone() as string;
                using (Transaction trans = new Transaction(doc))
                {
                    trans.Start("SolveRia - Adding wall layer parameters");
                    app.SharedParametersFilename = txtFile;
                    try
                    {
                        var defFile = app.OpenSharedParameterFile();

                        // If the file cannot be opened, the exception goes to the outer catch. The
                        // transaction is then disposed without a commit, which rolls back any
                        // bindings made so far.
                        if (defFile == null) throw new Exception(LocalizedStrings.ErrTxtParamNotFound);

                        Category catWalls = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
                        Category catFloors = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Floors);
                        Category catRoofs = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Roofs);
                        Category catCeiling = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Ceilings);
                        var set = app.Create.NewCategorySet();
                        set.Insert(catWalls);
                        set.Insert(catFloors);
                        set.Insert(catRoofs);
                        set.Insert(catCeiling);
                        // A type binding stores one value for each element type, not for each
                        // instance.
                        Autodesk.Revit.DB.Binding typeBinding = app.Create.NewTypeBinding(set);

                        var uiApp = new UIApplication(app);
                        var map = uiApp.ActiveUIDocument.Document.ParameterBindings;

                        // If no group is named "Layers", First throws, and the outer catch shows
                        // the error.
                        var defs = defFile.Groups.First(g => g.Name == "Layers").Definitions;
                        foreach (var d in defs)
                        {
                            var extdef = d as ExternalDefinition;
                            if (extdef == null)
                                throw new Exception(LocalizedStrings.ErrParamNotFound);
                            map.Insert(extdef, typeBinding, BuiltInParameterGroup.PG_STRUCTURAL_ANALYSIS);
                        }
                    }
                    finally
                    {
                        // Runs before the commit, and also on failure, so the user's setting comes
                        // back in every case.
                        app.SharedParametersFilename = old;
                    }

                    trans.Commit();
                }
            }
            catch (Exception e)
            {
                TaskDialog.Show(LocalizedStrings.Error, e.Message);
            }
        }
    }

    /// <summary>
    /// Allows walls, floors, roofs and ceilings when a compound structure element is being picked.
    /// </summary>
    class StructureFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            if (elem is Wall) return true;
            if (elem is Floor) return true;
            if (elem is RoofType) return true;
            if (elem is RoofBase) return true;
            if (elem is CeilingAndFloor) return true;
            return false;
        }

        /// <summary>
        /// Turns down every reference, so whether an element can be picked depends on AllowElement.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
