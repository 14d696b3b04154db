/*
 * Points Revit's shared parameter file at the catalogue's file and opens or creates a named
 * definition group and an "IFC" group in it. It then creates or reuses definitions in those groups
 * and binds them to document categories as instance or type parameters. The user's own shared
 * parameter path is saved in the constructor and restored by Dispose, so each instance must be
 * disposed. Binding changes the document, so AddDefinitionToProject needs a transaction opened by
 * the caller.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace TalriTor.Common
{
    public class ParameterImporter : IDisposable
    {
        private UIApplication uiApp;
        private string defaultSharedFile;

        private DefinitionGroup defGroup;
        private DefinitionGroup ifcDefGroup;

        public ParameterImporter(UIApplication uiApp, string paramGroupName = null)
        {
            this.uiApp = uiApp;
            // The current path is saved before it is overwritten; Dispose and the catch below both
            // put it back.
            defaultSharedFile = (string)uiApp.Application.SharedParametersFilename.Clone();
            this.uiApp.Application.SharedParametersFilename = Settings.Instance.CatalogSharedParamsTxt;

            try
            {
                DefinitionFile sharedParameterFile = uiApp.Application.OpenSharedParameterFile();

                // set default definition group name
                string defGroupName = paramGroupName == null ? Settings.Instance.ParamGroupProperty : paramGroupName;

                // look for the group
                defGroup = sharedParameterFile.Groups[defGroupName];

                // if there are no group, its going to be created
                if (defGroup == null)
                    defGroup = sharedParameterFile.Groups.Create(defGroupName);

                // IFC parameters always go into a group named "IFC", which is created when the
                // file lacks it.
                ifcDefGroup = sharedParameterFile.Groups["IFC"];

                if (ifcDefGroup == null)
                    ifcDefGroup = sharedParameterFile.Groups.Create("IFC");
            }
            catch
            {
                // No Dispose follows a constructor that throws, so the user's path is put back here.
                this.uiApp.Application.SharedParametersFilename = defaultSharedFile;
                throw;
            }
        }

        public void AddDefinitionToProject(Document doc, Category elementCategory, string paramName, string paramGuid, string paramDescription, int paramType, bool isInstance, BuiltInParameterGroup paramGroup, bool isIfc = false)
        {
            // The isIfc flag picks which group is searched and written.
            DefinitionGroup def = isIfc ? ifcDefGroup : defGroup;

            // Braces are added only where missing: "1234-..." becomes "{1234-...}", and an already
            // braced guid is left unchanged.
            if (!paramGuid.StartsWith("{"))
                paramGuid = "{" + paramGuid;
            if (!paramGuid.EndsWith("}"))
                paramGuid += "}";

            // A malformed guid string throws here, before anything is created or bound.
            Guid guid = new Guid(paramGuid);

            // look for definition
            Definition definition = def.Definitions.Where(d => (d as ExternalDefinition).GUID == guid).FirstOrDefault();

            // if definition doesnt exist, create one
            if (definition == null)
            {
                // we need to expand the name if already exist
                string currentParamName = paramName;
                // A name clash gets a suffix. If "Width" and "Width (1)" exist, the loop tries
                // "Width (1)" and then settles on "Width (2)". After "Width (20)" is set, index
                // passes 20 and the loop stops, so that name is used whether or not it is taken.
                int index = 1;

                while (def.Definitions.Where(d => d.Name == currentParamName).Count() != 0)
                {
                    currentParamName = string.Format("{0} ({1})", paramName, index);
                    index++;

                    if (index > 20)
                    {
                        break;
                    }
                }


                // set the definition creation options
                ExternalDefinitionCreationOptions definitionOptions = new ExternalDefinitionCreationOptions(currentParamName, (ParameterType)paramType);
                definitionOptions.Visible = true;
                // The definition keeps the caller's GUID, so the lookup above finds it on the next
                // call.
                definitionOptions.GUID = guid;
                definitionOptions.Description = paramDescription;

                // create the definition
                definition = def.Definitions.Create(definitionOptions);
            }

            // define category
            CategorySet categoriesSet = new CategorySet();
            categoriesSet.Insert(elementCategory);

            // type or instance
            Binding binding = null;

            // The binding kind follows isInstance: an instance binding or a type binding over the
            // same category set.
            if (isInstance)
                binding = new InstanceBinding(categoriesSet);
            else
                binding = new TypeBinding(categoriesSet);

            // remove previous and insert
            if (doc.ParameterBindings.Contains(definition))
            {
                // try to find binding to get its previous categories to copy later
                ElementBinding prevBinding = null;

                // Only an earlier binding of the same kind is looked up; one of the other kind
                // casts to null, and its categories are not merged.
                if (isInstance)
                    prevBinding = doc.ParameterBindings[definition] as InstanceBinding;
                else
                    prevBinding = doc.ParameterBindings[definition] as TypeBinding;

                if (prevBinding != null)
                {
                    foreach (Category cat in prevBinding.Categories)
                    {
                        // Earlier categories are added to categoriesSet only when missing, so
                        // duplicates are never inserted.
                        if (!categoriesSet.Contains(cat))
                            categoriesSet.Insert(cat);
                    }
                }
                
                // The existing binding is removed so the Insert below creates it afresh.
                doc.ParameterBindings.Remove(definition);
            }

            // paramGroup sets which parameter group the bound parameter is shown under.
            doc.ParameterBindings.Insert(definition, binding, paramGroup);
        }

        public void Dispose()
        {
            // Restores the user's shared parameter path before the definition groups are released.
            uiApp.Application.SharedParametersFilename = defaultSharedFile;

            if (defGroup != null)
                defGroup.Dispose();

            if (ifcDefGroup != null)
                ifcDefGroup.Dispose();

        }
    }
}
