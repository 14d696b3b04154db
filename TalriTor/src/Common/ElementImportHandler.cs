/*
 * Runs catalogue import requests against the active Revit session, each arriving with a payload
 * object and a completion callback. Materials, palettes, layered types, families and details go
 * through a short-lived ElementImporter, while cadastre data goes to a map generator and a terrain
 * generator instead. Each method catches every exception, so outcomes reach the caller only
 * through the callback: Completed(0) on success, or the message and HResult on failure. Payloads
 * and importers are disposed by using blocks, so they are released whether the import succeeds or
 * throws. Material, palette and cadastre imports also reopen the catalogue once the work has
 * finished.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MelroBex;
using TalriTor.Cadastre;
using TalriTor.Catalogues.Commands.Cadastre;
using TalriTor.Common.Objects;
using TalriTor.Catalogues.Objects;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
using Material = TalriTor.Common.Objects.Material;
using Family = TalriTor.Common.Objects.Family;

namespace TalriTor.Common
{
    public class ElementImportHandler
    {
        /// <summary>
        /// The material is disposed before the importer, because the using blocks unwind from the
        /// inside out. ShowCatalogue is reached only if the import returns normally, since an
        /// exception jumps straight to the catch.
        /// </summary>
        internal void ImportMaterial(UIApplication app, Material material, StringCompletedCallback callback)
        {
            try
            {
                using (var importer = new ElementImporter(app))
                {
                    using (material)
                    {
                        importer.ImportMaterial(material);
                        // Zero is the success code, and it is sent only after ImportMaterial has
                        // returned without throwing.
                        callback.Completed(0);
                    }
                    App.mainApp.ShowCatalogue();
                }
            }
            catch (Exception e)
            {
                // When this runs, both using blocks have already disposed the material and the
                // importer.
                callback.Completed(e.Message, e.HResult);
            }
        }
        /// <summary>
        /// Follows the ImportMaterial pattern but passes the material to ImportPalette. Here the
        /// catalogue is shown after the importer has been disposed rather than inside its block.
        /// </summary>
        internal void ImportRALs(UIApplication app, Material material, StringCompletedCallback callback)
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
            catch (Exception e)
            {
                callback.Completed(e.Message, e.HResult);
            }
        }

        public string GetName()
        {
            return "SolveRia element importer";
        }

        /// <summary>
        /// Picks the Revit type class from SandwichType, so a Floor sandwich calls
        /// ImportSandwich&lt;FloorType&gt;. Unlike the material imports, this method does not
        /// reopen the catalogue.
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
                        // This line is reached for any SandwichType value, including one without a
                        // case, which imports nothing but still reports 0.
                        callback.Completed(0);
                    }
                }
            }
            catch (Exception e)
            {
                callback.Completed(e.Message, e.HResult);
            }
        }

        internal void ImportObjects(UIApplication app, Family family, StringCompletedCallback callback)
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
            catch (Exception e)
            {
                callback.Completed(e.Message, e.HResult);
            }
        }

        /// <summary>
        /// Either input may be null, and a null input skips its step; if both are null, the method
        /// only reports success and shows the catalogue. The map is built before the terrain, and
        /// both work on the active document. The generators are declared outside the try so that
        /// catch and finally can reach whichever of them was created.
        /// </summary>
        internal void ImportCadastre(UIApplication app, string svg, string txt, IEnumerable<string> additionalFiles,  StringCompletedCallback callback)
        {
            MapGenerator mapGen = null;
            TerrainGenerator terrGen = null;
            try
            {
                if (svg != null)
                {
                    mapGen = new MapGenerator(app.ActiveUIDocument.Document);
                    mapGen.CreateMap(svg, app);
                }

                if(txt != null)
                {
                    terrGen = new TerrainGenerator(app.ActiveUIDocument.Document);
                    terrGen.Generate(txt);
                }

                callback.Completed(0);
                App.mainApp.ShowCatalogue();
            }

            catch(Exception e)
            {
                // This failure path passes only the HResult to the callback. The message is shown
                // in a warning dialog instead, after any progress form left open by the map
                // generator has been closed.
                callback.Completed(e.HResult);
                mapGen?.DestroyProgressForm();
                new TaskDialog(LocalizedStrings.Error)
                {
                    MainInstruction = e.Message,
                    MainIcon = TaskDialogIcon.TaskDialogIconWarning
                }.Show();
            }
            finally
            {
                // Runs on both success and failure, and disposes only the generators that were
                // actually created.
                mapGen?.Dispose();
                terrGen?.Dispose();
            }
        }

        internal void ImportDetail(UIApplication app, Detail detail, StringCompletedCallback callback)
        {
            try
            {
                using(var importer = new ElementImporter(app))
                {
                    using (detail)
                    {
                        // Unlike the other imports, this one also passes the UIApplication to the
                        // importer call.
                        importer.GenerateDetail(app, detail);
                        callback.Completed(0);
                    }
                }
            }
            catch (Exception e)
            {
                callback.Completed(e.Message, e.HResult);
            }
        }
    }
}
