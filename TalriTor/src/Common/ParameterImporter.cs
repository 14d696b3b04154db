/*
 * Binds shared parameters from the catalogue shared-parameter file to categories of a document.
 * The constructor saves the application's current shared-parameter file name, switches to the
 * catalogue file, and opens or creates the property group and the IFC group in it. Dispose
 * restores the saved name, so an instance should be disposed after use. Until then the switch
 * applies to the whole Revit application. AddDefinitionToProject finds or creates a definition by
 * Guid and then rebinds it to the requested category.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Linq;
using System;

namespace TalriTor.Common
{
    public class ParameterImporter : IDisposable
    {
        private UIApplication uiApp;
        private string defaultSharedFile;
        DefinitionGroup defGroup;
        DefinitionGroup ifcDefGroup;

        public ParameterImporter(UIApplication uiApp, string paramGroupName = null)
        {
            this.uiApp = uiApp;
            this.defaultSharedFile = (string)uiApp.Application.SharedParametersFilename.Clone();
            // The CatalogSharedParamsTxt getter writes the file when it is absent, so
            // OpenSharedParameterFile has a file to open.
            this.uiApp.Application.SharedParametersFilename = Settings.Instance.CatalogSharedParamsTxt;
            try
            {
                DefinitionFile sharedParameterFile = uiApp.Application.OpenSharedParameterFile();
                string paramGroupNameFinal = paramGroupName == null ? Settings.Instance.ParamGroupProperty : paramGroupName;
                // The group indexer gives null for an unknown name, which is why each group is
                // created when missing.
                defGroup = sharedParameterFile.Groups[paramGroupNameFinal];
                if (defGroup == null)
                {
                    defGroup = sharedParameterFile.Groups.Create(paramGroupNameFinal);
                }
                ifcDefGroup = sharedParameterFile.Groups["IFC"];
                if (ifcDefGroup == null)
                {
                    ifcDefGroup = sharedParameterFile.Groups.Create("IFC");
                }
            }
            catch
            {
                // No Dispose follows a constructor that throws, so the previous file is put back here.
                this.uiApp.Application.SharedParametersFilename = this.defaultSharedFile;
                throw;
            }
        }

        /// <summary>
        /// Must run inside an open transaction on doc, because it edits doc.ParameterBindings.
        /// isIfc chooses the IFC group instead of the property group.
        /// </summary>
        public void AddDefinitionToProject(Document doc, Category elementCategory, string paramName, string paramGuid, string paramDescription,
            int paramType, bool isInstance, BuiltInParameterGroup paramGroup, bool isIfc = false)
        {
            System.Guid guid;
            DefinitionGroup defgroup = isIfc ? ifcDefGroup : defGroup;

            // create guid object from string
            if (!paramGuid.StartsWith("{"))
            {
                paramGuid = "{" + paramGuid;
            }
            if (!paramGuid.EndsWith("}"))
            {
                paramGuid += "}";
            }
            guid = new System.Guid(paramGuid);

            // find guid already exists in the definition group
            ExternalDefinition paramDefinition = (ExternalDefinition)defgroup.Definitions.Where(d => ((ExternalDefinition)d).GUID == guid).FirstOrDefault();
            if (paramDefinition == null)
            {
                string currentParamName = paramName;
                int paramCnt = 1;
                // test for paramnames duplicity
                while (defgroup.Definitions.Where(d => d.Name == currentParamName).Count() != 0)
                {
                    currentParamName = string.Format("{0} ({1})", paramName, paramCnt);
                    paramCnt++;
                    if (paramCnt > 20)
                    {
                        break;
                    }
                }
                var options = new ExternalDefinitionCreationOptions(currentParamName, (ParameterType)paramType);
                options.Visible = true;
                options.GUID = guid;
                options.Description = paramDescription;
                paramDefinition = (ExternalDefinition)defgroup.Definitions.Create(options);
            }
            CategorySet categories = new CategorySet();
            categories.Insert(elementCategory);

            ElementBinding binding = null;
            if (isInstance)
            {
                binding = new InstanceBinding(categories);
            }
            else
            {
                binding = new TypeBinding(categories);
            }
            // now always remove definition first and then add it back for updating purposes
            if (doc.ParameterBindings.Contains(paramDefinition))
            {
                ElementBinding existingBinding = null;
                // A binding of the other kind comes back null from the as cast, so its categories
                // are not merged.
                if (isInstance)
                {
                    existingBinding = doc.ParameterBindings[paramDefinition] as InstanceBinding;
                }
                else
                {
                    existingBinding = doc.ParameterBindings[paramDefinition] as TypeBinding;
                }
                if (existingBinding != null)
                {
                    // Categories already bound to this definition are added to the set, so the new
                    // binding does not drop them.
                    foreach (Category category in existingBinding.Categories)
                    {
                        if (!categories.Contains(category))
                            categories.Insert(category);
                    }
                }

                doc.ParameterBindings.Remove(paramDefinition);
            }

            // input parameter to doc properties
            doc.ParameterBindings.Insert(paramDefinition, binding, paramGroup);
        }

        public void Dispose()
        {
            // This restores the shared-parameter file name saved by the constructor.
            this.uiApp.Application.SharedParametersFilename = this.defaultSharedFile;
            if (defGroup != null) defGroup.Dispose();
            if (ifcDefGroup != null) ifcDefGroup.Dispose();
        }
    }
}
