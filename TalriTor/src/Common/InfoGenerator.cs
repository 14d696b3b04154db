/*
 * Reads and writes data in three extensible-storage schemas, each found by a Guid from Settings
 * and built on first use. The catalogue schema stamps single elements. The door schema sits on one
 * named DataStorage element. The settings schema holds a string on ProjectInformation. The door
 * helpers start a transaction only when the document is not already modifiable, so they can run
 * inside an open one. The catalogue and settings helpers always start their own. Every schema
 * getter returns null on any failure, and only the door methods check for that null.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Linq;
using System.Windows.Forms;
using TalriTor.DoorOrientation;

namespace TalriTor.Common
{
    public class InfoGenerator: object
    {
        /// <summary>
        /// The lookup in GetDoorDataStorage matches DataStorage elements by this name and uses the
        /// first one it finds.
        /// </summary>
        private const string DOOR_ORIENTATION = "DoorOrientation";
        public InfoGenerator() : base()
        {
        }

        #region Ribbon Catalogue info

        /// <summary>
        /// Stamps the element with the catalogue guid, type and current App.lang. guid must parse
        /// as a Guid. On any exception nothing is stored and the user is shown its message.
        /// </summary>
        public void AddInfo(Element element, string guid, Document doc, string type)
        {
            try
            {
                // The schema is fetched before this transaction starts because GetCatalogueSchema
                // may start and commit a transaction of its own. Revit refuses to start a second
                // transaction while one is open on the document.
                using (Schema schema = GetCatalogueSchema(doc))
                using (var t = new Transaction(doc, "Saving data info"))

                {
                    t.Start();
                    // A new entity replaces any entity of this schema already on the element, so
                    // guid, type and lang are always overwritten together.
                    using (Entity entity = new Entity(schema))
                    {
                        entity.Set("solveria_guid", new Guid(guid));
                        entity.Set("solveria_type", type);
                        entity.Set("solveria_lang", App.lang);
                        element.SetEntity(entity);
                    }
                    t.Commit();
                }
            }
            catch (Exception e) { MessageBox.Show(e.Message, LocalizedStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
        /// <summary>
        /// Returns the catalogue schema, building it with its three fields when Lookup does not
        /// find it. Any failure during the build returns null instead of throwing. It always starts
        /// its own transaction, so callers must have none open.
        /// </summary>
        private Schema GetCatalogueSchema(Document doc)
        {
            // Once the schema has been built, Lookup finds it on later calls, so the build branch
            // runs only while the schema is missing.
            Schema schema = Schema.Lookup(Settings.Instance.CatalogueSchemaGuid);

            try
            {
                if (schema == null)
                {
                    using (var t = new Transaction(doc, "Adding catalogue info"))
                    {
                        t.Start();
                        using (SchemaBuilder schemaBuilder = new SchemaBuilder(Settings.Instance.CatalogueSchemaGuid))
                        {
                            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                            // These field names must match the strings that AddInfo passes to
                            // entity.Set. A schema under a given Guid cannot be rebuilt with other
                            // fields, so changing the fields needs a new Guid in Settings.
                            schemaBuilder.SetSchemaName("solveria_info");
                            schemaBuilder.AddSimpleField("solveria_guid", typeof(Guid));
                            schemaBuilder.AddSimpleField("solveria_type", typeof(string));
                            schemaBuilder.AddSimpleField("solveria_lang", typeof(string));
                            schema = schemaBuilder.Finish();
                        }
                        t.Commit();
                    }
                }
            }
            catch { return null; }
            return schema;
        }
        #endregion

        #region Door Data methods

        /// <summary>
        /// These are the transaction names for the settings schema build in GetSettingSchema and
        /// the save in SaveSettingData.
        /// </summary>
        public static string SettingsSaveTransactionName = "Saving project setting data";
        public static string SettingsAddSchemaTransactionName = "Adding new setting user data schema";

        /// <summary>
        /// Door data lives on the first DataStorage named DOOR_ORIENTATION. If there is none, one
        /// is created, in a transaction of its own when none is open. It therefore changes the
        /// document even on a read path.
        /// </summary>
        private DataStorage GetDoorDataStorage(Document doc)
        {
            // If several DataStorage elements carry the name, only the first one found holds the
            // door data.
            DataStorage ds = new FilteredElementCollector(doc)
                .OfClass(typeof(DataStorage)).Cast<DataStorage>().Where(x => x.Name == DOOR_ORIENTATION).FirstOrDefault();
            if (ds == null)
            {
                // Inside an open transaction (the door updater's) no transaction of its own is started.
                bool own = !doc.IsModifiable;
                using (Transaction t = new Transaction(doc, "Creating door storage"))
                {
                    if (own) t.Start();
                    ds = DataStorage.Create(doc);
                    ds.Name = DOOR_ORIENTATION;
                    if (own) t.Commit();
                }
            }
            return ds;
        }

        /// <summary>
        /// Works like GetCatalogueSchema, but like GetDoorDataStorage it reuses an open transaction
        /// instead of starting one. door_created holds a DoorCreated value as an int, and
        /// door_reversed holds a list of element ids.
        /// </summary>
        private Schema GetDoorSchema(Document doc)
        {
            Schema schema = Schema.Lookup(Settings.Instance.DoorSchemaGuid);
            try
            {
                if (schema == null)
                {
                    bool own = !doc.IsModifiable;
                    using (Transaction t = new Transaction(doc, "Adding door info"))
                    {
                        if (own) t.Start();
                        using (SchemaBuilder schemaBuilder = new SchemaBuilder(Settings.Instance.DoorSchemaGuid))
                        {
                            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                            schemaBuilder.SetSchemaName("door_settings");
                            schemaBuilder.AddSimpleField("door_created", typeof(int));
                            schemaBuilder.AddArrayField("door_reversed", typeof(ElementId));
                            schema = schemaBuilder.Finish();
                        }
                        if (own) t.Commit();
                    }
                }
            }
            catch { return null; }
            return schema;
        }

        /// <summary>
        /// Returns the stored reversed-door ids. It returns null when the schema cannot be had or
        /// when no door entity is stored, so callers must handle null and not expect an empty list.
        /// The storage element is fetched first, so it may be created even when null is returned.
        /// </summary>
        public IEnumerable<ElementId> GetDoorReversedData(Document doc)
        {
            using (DataStorage ds = GetDoorDataStorage(doc))
            using (Schema schema = GetDoorSchema(doc))
            {
                if (schema == null) return null;
                Entity entity = ds.GetEntity(schema);
                // If not empty, get info
                if (entity.IsValid())
                {
                    return entity.Get<IList<ElementId>>("door_reversed");
                }
            }
            return null;
        }

        /// <summary>
        /// Returns DoorCreated.SwingDown when there is no schema or no stored entity. A document
        /// that was never stamped therefore reads as SwingDown.
        /// </summary>
        public DoorCreated GetDoorCreatedData(Document doc)
        {
            using (DataStorage ds = GetDoorDataStorage(doc))
            using (Schema schema = GetDoorSchema(doc))
            {
                if (schema == null) return DoorCreated.SwingDown;
                Entity entity = ds.GetEntity(schema);
                // If not empty, get info
                if (entity.IsValid())
                {
                    // The stored int is cast straight back to DoorCreated, so it has to have been
                    // written with the same enum numbering, as SetDoorData does.
                    return (DoorCreated)entity.Get<int>("door_created");
                }
            }
            return DoorCreated.SwingDown;
        }

        /// <summary>
        /// Replaces both door fields in one new entity on the storage element. This method always
        /// starts its own transaction, so unlike the getters it must be called with no transaction
        /// open. reversedIds must not be null, because ToList is called on it.
        /// </summary>
        public void SetDoorData(Document doc, IEnumerable<ElementId> reversedIds, DoorCreated doorCreated)
        {
            using (DataStorage ds = GetDoorDataStorage(doc))
            using (Schema schema = GetDoorSchema(doc))
            {
                if (schema == null) return;
                using (var t = new Transaction(doc, "Saving door info"))
                {
                    t.Start();

                    Entity entity = new Entity(schema);
                    entity.Set<IList<ElementId>>("door_reversed", reversedIds.ToList());
                    entity.Set<int>("door_created", (int)doorCreated);
                    ds.SetEntity(entity);
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Writes a door entity with no fields set, replacing any earlier door entity on the
        /// storage element. It starts its own transaction.
        /// </summary>
        public void AddDoorInfo(Document doc, IEnumerable<int> reversedIds = null)
        {
            using (DataStorage ds = GetDoorDataStorage(doc))
            using (Schema schema = GetDoorSchema(doc))
            {
                if (schema == null) return;
                using (var t = new Transaction(doc, "Adding door info"))
                {
                    t.Start();
                    Entity entity = new Entity(schema);
                    ds.SetEntity(entity);
                    t.Commit();
                }
            }
        }

        #endregion

        #region User Data methods

        /// <summary>
        /// Uses the same build-on-first-use pattern, for a schema with one string field. When it
        /// has to build the schema it always starts its own transaction.
        /// </summary>
        private Schema GetSettingSchema(Document doc)
        {
            Schema schema = Schema.Lookup(Settings.Instance.SettingsGuid);
            try
            {
                if (schema == null)
                {
                    using (var t = new Transaction(doc, SettingsAddSchemaTransactionName))
                    {
                        t.Start();
                        using (SchemaBuilder schemaBuilder = new SchemaBuilder(Settings.Instance.SettingsGuid))
                        {
                            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                            schemaBuilder.SetSchemaName("solveria_project");
                            schemaBuilder.AddSimpleField("solveria_setting", typeof(string));
                            schema = schemaBuilder.Finish();
                        }
                        t.Commit();
                    }
                }
            }
            catch { return null; }
            return schema;
        }
        /// <summary>
        /// Replaces any earlier settings entity on ProjectInformation. The schema is fetched before
        /// the transaction for the same reason as in AddInfo. Returns false when nothing could be
        /// stored.
        /// </summary>
        public bool SaveSettingData(Document doc, string jsonData)
        {
            try
            {
                using (ProjectInfo projectInfo = doc.ProjectInformation)
                using (Schema schema = GetSettingSchema(doc))
                using (var t = new Transaction(doc, SettingsSaveTransactionName))
                {
                    t.Start();
                    using (Entity entity = new Entity(schema))
                    {
                        entity.Set("solveria_setting", jsonData);
                        projectInfo.SetEntity(entity);
                    }
                    t.Commit();
                }
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Returns the stored settings string, or null when ProjectInformation has no valid
        /// settings entity. Even this read can build the schema through GetSettingSchema, which
        /// starts a transaction.
        /// </summary>
        public string GetSettingData(Document doc)
        {
            using (ProjectInfo projectInfo = doc.ProjectInformation)
            using (Schema schema = GetSettingSchema(doc))
            using (var entity = projectInfo.GetEntity(schema))
            {
                if (entity != null && entity.IsValid())
                {
                    return entity.Get<string>("solveria_setting");
                }
            }
            return null;
        }

        /// <summary>
        /// Only looks the schema up. It never builds it and never reads ProjectInformation, so true
        /// means the schema is known, not that this document stores a settings entity.
        /// </summary>
        public bool HasSettingData(Document doc)
        {
            using (Schema schema = Schema.Lookup(Settings.Instance.SettingsGuid))
            {
                return schema != null;
            }
        }
        #endregion
    }
}
