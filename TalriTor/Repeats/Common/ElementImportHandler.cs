/*
 * Runs catalogue imports into the active Revit document for a caller that waits on a MelroBex
 * StringCompletedCallback. Each import method makes one call on a short-lived ElementImporter, or
 * on map and terrain generators for cadastre data. It reports 0 through the callback on success
 * and the exception's message and HResult on failure, catching the exception instead of rethrowing
 * it. The catalogue object passed in is disposed by the method, so callers hand over ownership and
 * must not reuse it afterwards. Material, palette and cadastre imports reopen the catalogue window
 * after a successful run.
 */
using System;
using System.Xml.XPath;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using MelroBex;
using TalriTor.Cadastre;
using TalriTor.Common;
using TalriTor.Common.Objects;
using TalriTor.Catalogues.Commands.Cadastre;
using TalriTor.Catalogues.Objects;
using TalriTor.Properties;
using Newtonsoft.Json;
using ElementType = Autodesk.Revit.DB.ElementType;
using System.IO.Compression;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TalriTor.Common
{
    public class ElementImportHandler
    {
        /// <summary>
        /// The importer is created first and disposed last, so it outlives the material; the
        /// catalogue is shown while the importer is still open, after the material has already been
        /// disposed.
        /// </summary>
        internal void ImportMaterial(UIApplication app, Common.Objects.Material material, MelroBex.StringCompletedCallback callback)
        {
            try
            {
                using (var importer = new ElementImporter(app))
                {
                    using (material)
                    {
                        importer.ImportMaterial(material, null);
                        callback.Completed(0);
                    }
                    App.mainApp.ShowCatalogue();
                }
            }
            catch (Exception ex)
            {
                // Failure path: the message and HResult go back to the caller, and nothing is
                // shown to the user here, unlike in ImportCadastre.
                callback.Completed(ex.Message, ex.HResult);
                return;
            }
        }

        /// <summary>
        /// Same flow as ImportMaterial, but the material goes to ImportPalette, and the catalogue
        /// is reopened only after the importer has been disposed.
        /// </summary>
        internal void ImportRALs(UIApplication app, Objects.Material material, StringCompletedCallback callback)
        {
            try
            {
                using (var importer = new ElementImporter(app))
                {
                    using (material)
                    {
                        importer.ImportPalette(material);
                        callback.Completed(0);
                    }
                }
                App.mainApp.ShowCatalogue();
            }
            catch (Exception ex)
            {
                callback.Completed(ex.Message, ex.HResult);
                return;
            }
        }

        /// <summary>
        /// Fixed display name for this handler; it is not taken from the localized strings.
        /// </summary>
        public string GetName()
        {
            return "SolveRia element importer";
        }

        /// <summary>
        /// The sandwich's SandwichType picks the Revit type class the layered build-up is created
        /// as: Wall gives WallType, Floor gives FloorType, Roof gives RoofType and Ceiling gives
        /// CeilingType.
        /// </summary>
        internal void ImportSandwich(UIApplication app, Sandwich sandwich, StringCompletedCallback callback)
        {
            try
            {
                using (var importer = new ElementImporter(app))
                {
                    using (sandwich)
                    {
                        switch (sandwich.SandwichType)
                        {
                            case SandwichType.Wall:
                                importer.ImportSandwich<WallType>(sandwich);
                                break;
                            case SandwichType.Floor:
                                importer.ImportSandwich<FloorType>(sandwich);
                                break;
                            case SandwichType.Roof:
                                importer.ImportSandwich<RoofType>(sandwich);
                                break;
                            case SandwichType.Ceiling:
                                importer.ImportSandwich<CeilingType>(sandwich);
                                break;
                        }
                        // A SandwichType value outside the four cases matches no branch, so
                        // nothing is imported, but 0 is still reported.
                        callback.Completed(0);
                    }
                }
            }
            catch (Exception ex)
            {
                callback.Completed(ex.Message, ex.HResult);
                return;
            }
        }

        /// <summary>
        /// Loads a catalogue family through ElementImporter.ImportFamily; unlike the material
        /// imports, it leaves the catalogue window as it is.
        /// </summary>
        internal void ImportObjects(UIApplication app, Objects.Family family, StringCompletedCallback callback)
        {
            try
            {
                using (var importer = new ElementImporter(app))
                {
                    using (family)
                    {
                        importer.ImportFamily(family);
                        callback.Completed(0);
                    }
                }
            }
            catch (Exception ex)
            {
                callback.Completed(ex.Message, ex.HResult);
                return;
            }
        }

        /// <summary>
        /// svg and txt are independent and each is optional: a null svg skips the map, a null txt
        /// skips the terrain, and with both null the method only reports success and reopens the
        /// catalogue.
        /// </summary>
        internal void ImportCadastre(UIApplication app, string svg, string txt, IEnumerable<string> additionalFiles, StringCompletedCallback callback)
        {
            // Declared outside the try so the catch can close the map's progress form and the
            // finally can dispose whichever generators were created.
            MapGenerator mapGen = null;
            TerrainGenerator terrainGen = null;

            try
            {
                if (svg != null)
                {
                    mapGen = new MapGenerator(app.ActiveUIDocument.Document);
                    mapGen.CreateMap(svg, app);
                }
                if (txt != null)
                {
                    terrainGen = new TerrainGenerator(app.ActiveUIDocument.Document);
                    terrainGen.Generate(txt);
                }

                callback.Completed(0);
                App.mainApp.ShowCatalogue();
            }
            catch (Exception ex)
            {
                // Here the callback receives only the HResult; the message goes to the user in a
                // warning dialog instead.
                callback.Completed(ex.HResult);
                // The map's progress form is closed before the modal warning dialog is shown.
                if (mapGen != null)
                    mapGen.DestroyProgressForm();
                new TaskDialog(LocalizedStrings.Error)
                {
                    MainInstruction = ex.Message,
                    MainIcon = TaskDialogIcon.TaskDialogIconWarning
                }.Show();
            }
            finally
            {
                // Runs on success and failure alike; a generator that was never created is still
                // null and is skipped.
                if (mapGen != null)
                    mapGen.Dispose();
                if (terrainGen != null)
                    terrainGen.Dispose();
            }
        }

        /// <summary>
        /// Builds the detail through ElementImporter.GenerateDetail, which takes the UIApplication
        /// as well as the detail; the catalogue is not reopened afterwards.
        /// </summary>
        internal void ImportDetail(UIApplication app, Detail detail, StringCompletedCallback callback)
        {
            try
            {
                using (var importer = new ElementImporter(app))
                {
                    using (detail)
                    {
                        importer.GenerateDetail(app, detail);
                        callback.Completed(0);
                    }
                }
            }
            catch (Exception ex)
            {
                callback.Completed(ex.Message, ex.HResult);
                return;
            }
        }
    }
}
