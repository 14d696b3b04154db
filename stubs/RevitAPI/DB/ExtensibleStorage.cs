// Stand-in for Revit's extensible storage (Autodesk.Revit.DB.ExtensibleStorage): schemas registered
// per session by GUID, entities of field values kept on elements and saved with the stand-in file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel
    {
        Public = 1,
        Application = 3,
    }

    public partial class Field : IDisposable
    {
        internal Field(Schema schema, string name, Type valueType, Type containerType)
        {
            Schema = schema;
            FieldName = name;
            ValueType = valueType;
            ContainerType = containerType;
        }

        public Schema Schema { get; internal set; }
        public string FieldName { get; }
        public Type ValueType { get; }
        internal Type ContainerType { get; }
        public bool IsValidObject => true;
        public void Dispose() { }
    }

    public partial class FieldBuilder
    {
        internal FieldBuilder(Field field) { Field = field; }
        internal Field Field { get; }
    }

    public partial class Schema : IDisposable
    {
        private static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();
        internal readonly List<Field> fields = new List<Field>();

        internal Schema(Guid guid) { GUID = guid; }

        public Guid GUID { get; }
        public string SchemaName { get; internal set; }
        public bool IsValidObject => true;

        public static Schema Lookup(Guid guid) => registry.TryGetValue(guid, out Schema s) ? s : null;

        public Field GetField(string name) => fields.FirstOrDefault(f => f.FieldName == name);
        public void Dispose() { }

        internal static Schema Register(Schema schema)
        {
            if (registry.TryGetValue(schema.GUID, out Schema known))
            {
                return known;
            }
            registry[schema.GUID] = schema;
            return schema;
        }
    }

    public partial class SchemaBuilder : IDisposable
    {
        private readonly Schema schema;

        public SchemaBuilder(Guid guid)
        {
            if (Schema.Lookup(guid) != null)
            {
                throw new Exceptions.ArgumentException("A schema with this GUID already exists.");
            }
            schema = new Schema(guid);
        }

        public void SetSchemaName(string name) => schema.SchemaName = name;
        public void SetReadAccessLevel(AccessLevel level) { }
        public void SetWriteAccessLevel(AccessLevel level) { }

        public FieldBuilder AddSimpleField(string name, Type type) => Add(name, type, null);
        public FieldBuilder AddArrayField(string name, Type type) => Add(name, type, typeof(IList<>));

        private FieldBuilder Add(string name, Type type, Type container)
        {
            Field f = new Field(schema, name, type, container);
            schema.fields.Add(f);
            return new FieldBuilder(f);
        }

        public Schema Finish() => Schema.Register(schema);
        public void Dispose() { }
    }

    /// <summary>Field values of one schema; an element keeps a copy when SetEntity is called.</summary>
    public partial class Entity : IDisposable
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        public Entity(Guid guid) { Schema = Schema.Lookup(guid); }

        public Schema Schema { get; private set; }
        public bool IsValid() => Schema != null;
        public bool IsValidObject => true;
        public void Dispose() { }

        public T Get<T>(string fieldName) => Get<T>(FieldOf(fieldName));

        public T Get<T>(Field field)
        {
            if (!IsValid())
            {
                throw new Exceptions.InvalidOperationException("The entity is not valid.");
            }
            if (values.TryGetValue(field.FieldName, out object v) && v is T t)
            {
                return t;
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)"";
            }
            if (field.ContainerType != null && typeof(T).IsInterface)
            {
                return (T)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(T).GetGenericArguments()));
            }
            return default(T);
        }

        public T Get<T>(string fieldName, DisplayUnitType unit) => Get<T>(fieldName);

        public void Set<T>(string fieldName, T value) => Set(FieldOf(fieldName), value);

        public void Set<T>(Field field, T value) => values[field.FieldName] = value;

        public void Set<T>(string fieldName, T value, DisplayUnitType unit) => Set(fieldName, value);

        private Field FieldOf(string name)
        {
            if (!IsValid())
            {
                throw new Exceptions.InvalidOperationException("The entity is not valid.");
            }
            return Schema.GetField(name) ?? throw new Exceptions.ArgumentException("The schema has no field " + name + ".");
        }

        internal Entity Copy()
        {
            Entity e = new Entity(Schema);
            foreach (KeyValuePair<string, object> kv in values)
            {
                e.values[kv.Key] = kv.Value;
            }
            return e;
        }
    }

    /// <summary>An element with no geometry that only carries entities.</summary>
    public partial class DataStorage : Element
    {
        protected DataStorage() { }

        public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
    }
}
