/*
 * Reads and writes add-in data through Revit extensible storage under three schemas: catalogue
 * tags on single elements, door orientation data on a named DataStorage element, and a JSON
 * settings string on the project information. Each schema is looked up by a guid from Settings
 * and, when it is not yet known, built and committed in its own transaction; the door storage
 * element is created on demand the same way. The public methods also start and commit their own
 * transactions, so they must be called while no other transaction is open. A schema helper returns
 * null on any failure, which the door methods treat as nothing to read or write.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using TalriTor.DoorOrientation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriTor.Common
{
    public class InfoGenerator
    {
        /// <summary>
        /// The settings methods below start their transactions with these two names.
        /// </summary>
        public static string SettingsSaveTransactionName = "Saving project setting data";
        public static string SettingsAddSchemaTransactionName = "Adding new setting user data schema";

        /// <summary>
        /// Name of the DataStorage element that holds door data; the first element found with this
        /// name is reused.
        /// </summary>
        private const string DOOR_ORIENTATION = "DoorOrientation";

        /// <summary>
        /// Tags the element with a catalogue guid, type and the current language in its own
        /// transaction, so it must not be called while another transaction is open. Any exception,
        /// including a malformed guid or a null schema, is caught, nothing is saved and the user is
        /// shown its message.
        /// </summary>
        public void AddInfo(Element element, string guid, Document doc, string type)
        {
            try
            {
                // The schema is resolved before the element transaction starts, because
                // GetCatalogueSchema may open and commit a transaction of its own and Revit
                // transactions cannot be nested.
                using (Autodesk.Revit.DB.ExtensibleStorage.Schema schema = GetCatalogueSchema(doc))
                {
                    using (Transaction tx = new Transaction(doc))
                    {
                        tx.Start("Saving data info");

                        using (Entity e = new Entity(schema))
                        {
                            e.Set<Guid>("solveria_guid", new Guid(guid));
                            e.Set<string>("solveria_type", type);
                            e.Set<string>("solveria_lang", App.lang);

                            // Setting an entity replaces any entity of the same schema already on
                            // the element, so a second call overwrites the earlier guid, type and
                            // language.
                            element.SetEntity(e);
                        }

                        tx.Commit();
                    }
                }
            }
            catch (Exception ex)
            { System.Windows.Forms.MessageBox.Show(ex.Message, LocalizedStrings.Error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error); }
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema GetCatalogueSchema(Document doc)
        {
            // Schema.Lookup searches the schemas known to the running session, so once built the
            // schema is found here without another transaction.
            Autodesk.Revit.DB.ExtensibleStorage.Schema schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(Settings.Instance.CatalogueSchemaGuid);

            try
            {
                // A transaction is opened only when the schema has to be built.
                if (schema == null)
                {
                    using (Transaction tx = new Transaction(doc))
                    {
                        tx.Start("Adding catalogue info");

                        using (SchemaBuilder schemaBuilder = new SchemaBuilder(Settings.Instance.CatalogueSchemaGuid))
                        {
                            // set access read/write level
                            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                            // Public read and write access lets code outside this add-in read and
                            // change these entities.
                            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                            schemaBuilder.SetSchemaName("solveria_info");
                            // These field names must match the Set calls in AddInfo exactly; a
                            // finished schema cannot gain or change fields.
                            schemaBuilder.AddSimpleField("solveria_guid", typeof(System.Guid));
                            schemaBuilder.AddSimpleField("solveria_type", typeof(string));
                            schemaBuilder.AddSimpleField("solveria_lang", typeof(string));

                            schema = schemaBuilder.Finish();
                        }

                        tx.Commit();
                    }
                }
            }
            catch
            {
                // Any failure, including a failed transaction start or Finish, is reported to the
                // caller as a null schema.
                return null;
            }

            return schema;
        }

        private Autodesk.Revit.DB.ExtensibleStorage.DataStorage GetDoorDataStorage(Document doc)
        {
            // Takes the first DataStorage element named DOOR_ORIENTATION; any further elements
            // with that name are ignored.
            Autodesk.Revit.DB.ExtensibleStorage.DataStorage storage = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage)).Cast<Autodesk.Revit.DB.ExtensibleStorage.DataStorage>()
                .Where(x => x.Name == DOOR_ORIENTATION).FirstOrDefault();

            // Unlike the schema helpers, this is not wrapped in a try, so a failure here
            // propagates to the caller.
            if (storage == null)
            {
                using (Transaction tx = new Transaction(doc))
                {
                    tx.Start("Creating door storage");

                    storage = Autodesk.Revit.DB.ExtensibleStorage.DataStorage.Create(doc);
                    storage.Name = DOOR_ORIENTATION;

                    tx.Commit();
                }
            }

            return storage;
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema GetDoorSchema(Document doc)
        {
            // Same lookup-or-build pattern as the catalogue schema, under the door schema guid.
            Autodesk.Revit.DB.ExtensibleStorage.Schema schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(Settings.Instance.DoorSchemaGuid);

            try
            {
                if (schema == null)
                {
                    using (Transaction tx = new Transaction(doc))
                    {
                        tx.Start("Adding door info");

                        using (SchemaBuilder schemaBuilder = new SchemaBuilder(Settings.Instance.DoorSchemaGuid))
                        {
                            // set access read/write level
                            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                            schemaBuilder.SetSchemaName("door_settings");

                            // door_created holds a DoorCreated value cast to int; door_reversed
                            // holds a list of element ids.
                            schemaBuilder.AddSimpleField("door_created", typeof(int));
                            // An array field, read back and written as IList<ElementId>.
                            schemaBuilder.AddArrayField("door_reversed", typeof(ElementId));
                            
                            schema = schemaBuilder.Finish();
                        }

                        tx.Commit();
                    }
                }
            }
            catch
            {
                return null;
            }

            return schema;
        }

        public IEnumerable<ElementId> GetDoorReversedData(Document doc)
        {
            using (Autodesk.Revit.DB.ExtensibleStorage.DataStorage storage = GetDoorDataStorage(doc))
            using (Autodesk.Revit.DB.ExtensibleStorage.Schema schema = GetDoorSchema(doc))
            {
                // The storage element has already been created by this point, because the first
                // using clause runs before the schema lookup.
                if (schema == null)
                    return null;

                Entity entity = storage.GetEntity(schema);

                // The entity is invalid when this storage has never received an entity of the door
                // schema, for example before SetDoorData or AddDoorInfo has run.
                if (entity.IsValid())
                {
                    return entity.Get<IList<ElementId>>("door_reversed");
                }
            }

            return null;
        }

        public DoorOrientation.DoorCreated GetDoorCreatedData(Document doc)
        {
            using (Autodesk.Revit.DB.ExtensibleStorage.DataStorage storage = GetDoorDataStorage(doc))
            using (Autodesk.Revit.DB.ExtensibleStorage.Schema schema = GetDoorSchema(doc))
            {
                // SwingDown is the default whenever no door data can be read.
                if (schema == null)
                    return DoorCreated.SwingDown;

                Entity entity = storage.GetEntity(schema);

                if (entity.IsValid())
                {
                    // The stored int is cast straight back to DoorCreated; a value written by
                    // SetDoorData, such as (int)doorCreated, round-trips unchanged.
                    return (DoorCreated)entity.Get<int>("door_created");
                }
            }

            return DoorCreated.SwingDown;
        }

        public void SetDoorData(Document doc, IEnumerable<ElementId> reversedIds, DoorCreated doorCreated)
        {
            using (Autodesk.Revit.DB.ExtensibleStorage.DataStorage storage = GetDoorDataStorage(doc))
            using (Autodesk.Revit.DB.ExtensibleStorage.Schema schema = GetDoorSchema(doc))
            {
                if (schema == null)
                    return;

                Entity entity = storage.GetEntity(schema);

                using (Transaction tx = new Transaction(doc))
                {
                    tx.Start("Saving door info");

                    // A fresh entity replaces the whole stored entity, so both fields are written
                    // together on every save.
                    entity = new Entity(schema);
                    // A null reversedIds throws here; the transaction is then disposed without a
                    // commit, which rolls it back.
                    entity.Set<IList<ElementId>>("door_reversed", reversedIds.ToList());
                    entity.Set<int>("door_created", (int)doorCreated);

                    storage.SetEntity(entity);

                    tx.Commit();
                }
            }
        }

        public void AddDoorInfo(Autodesk.Revit.DB.Document doc, IEnumerable<int> reversedIds = null)
        {
            using (Autodesk.Revit.DB.ExtensibleStorage.DataStorage storage = GetDoorDataStorage(doc))
            using (Autodesk.Revit.DB.ExtensibleStorage.Schema schema = GetDoorSchema(doc))
            {
                if (schema == null)
                    return;

                using (Transaction tx = new Transaction(doc))
                {
                    tx.Start("Adding door info");

                    // Stores an entity with no fields set, so later reads find a valid entity on
                    // the storage element.
                    Entity entity = new Entity(schema);
                    storage.SetEntity(entity);
                    
                    tx.Commit();
                }
            }
        }

        #region Settings

        /// <summary>
        /// Same lookup-or-build pattern, using the shared transaction name so the settings
        /// transactions can be recognised by name.
        /// </summary>
        private Autodesk.Revit.DB.ExtensibleStorage.Schema GetSettingSchema(Document doc)
        {
            Autodesk.Revit.DB.ExtensibleStorage.Schema schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(Settings.Instance.SettingsGuid);

            try
            {
                if (schema == null)
                {
                    using (Transaction tx = new Transaction(doc))
                    {
                        tx.Start(SettingsAddSchemaTransactionName);

                        using (SchemaBuilder schemaBuilder = new SchemaBuilder(Settings.Instance.SettingsGuid))
                        {
                            // set access read/write level
                            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                            schemaBuilder.SetSchemaName("solveria_project");
                            // The single field holds the whole settings JSON as one string.
                            schemaBuilder.AddSimpleField("solveria_setting", typeof(string));

                            schema = schemaBuilder.Finish();
                        }

                        tx.Commit();
                    }
                }
            }
            catch
            {
                return null;
            }

            return schema;
        }
        
        /// <summary>
        /// Stores the JSON on ProjectInformation. Returns false when an exception keeps it from
        /// being stored.
        /// </summary>
        public bool SaveSettingData(Document doc, string jsonData)
        {
            try
            {
                // Settings live on the document's ProjectInformation element, and each save
                // overwrites the JSON stored before.
                using (ProjectInfo projInfo = doc.ProjectInformation)
                using (Autodesk.Revit.DB.ExtensibleStorage.Schema schema = GetSettingSchema(doc))
                {
                    using (Transaction tx = new Transaction(doc))
                    {
                        tx.Start(SettingsSaveTransactionName);

                        using (Entity e = new Entity(schema))
                        {
                            e.Set<string>("solveria_setting", jsonData);

                            projInfo.SetEntity(e);
                        }

                        tx.Commit();
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public string GetSettingData(Document doc)
        {
            using (ProjectInfo projInfo = doc.ProjectInformation)
            using (Autodesk.Revit.DB.ExtensibleStorage.Schema schema = GetSettingSchema(doc))
            using (Entity entity = projInfo.GetEntity(schema))
            {
                // GetEntity gives an invalid entity rather than null when nothing is stored, so
                // the validity check is the one that matters.
                if (entity != null && entity.IsValid())
                {
                    return entity.Get<string>("solveria_setting");
                }
            }

            return null;
        }

        public bool HasSettingData(Document doc)
        {
            // This only checks whether the settings schema is known to the session; it reads no
            // entity from the document.
            using (Autodesk.Revit.DB.ExtensibleStorage.Schema schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(Settings.Instance.SettingsGuid))
            {
                return schema != null;
            }
        }

        #endregion
    }
}
