using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;

namespace torderel.Model.Revit
{
    /// <summary>
    /// Keeps the user data string of an element (material, family, build-up type) in extensible
    /// storage on the element itself.
    /// </summary>
    public class UserDataStorage
    {
        public static readonly Guid SchemaGuid = new Guid("606a94ee-fded-47d9-8087-2126a7eef209");
        private const string FIELD_NAME = "UserData";
        private Document doc;

        public UserDataStorage(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// Null when the element carries no user data.
        /// </summary>
        public string ReadData(Element element)
        {
            Schema schema = Schema.Lookup(SchemaGuid);
            if (element == null || schema == null)
            {
                return null;
            }
            Autodesk.Revit.DB.ExtensibleStorage.Entity entity = element.GetEntity(schema);
            return entity.IsValid() ? entity.Get<string>(FIELD_NAME) : null;
        }

        /// <summary>
        /// Writes in a transaction of its own, so no transaction may be open.
        /// </summary>
        public void WriteData(Element element, string data)
        {
            Autodesk.Revit.DB.ExtensibleStorage.Entity entity = new Autodesk.Revit.DB.ExtensibleStorage.Entity(GetSchema());
            entity.Set(FIELD_NAME, data ?? string.Empty);
            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("User data");
                element.SetEntity(entity);
                transaction.Commit();
            }
        }

        private static Schema GetSchema()
        {
            Schema schema = Schema.Lookup(SchemaGuid);
            if (schema == null)
            {
                SchemaBuilder builder = new SchemaBuilder(SchemaGuid);
                builder.SetReadAccessLevel(AccessLevel.Public);
                builder.SetWriteAccessLevel(AccessLevel.Public);
                builder.SetSchemaName("UserData");
                builder.AddSimpleField(FIELD_NAME, typeof(string));
                schema = builder.Finish();
            }
            return schema;
        }
    }
}
