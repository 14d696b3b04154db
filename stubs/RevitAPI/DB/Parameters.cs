// Stand-in for Revit's parameters: Parameter, ParameterSet, Definition (internal/external), the
// bindings that add shared parameters to elements of bound categories (BindingMap, Instance/TypeBinding).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Parameter : APIObject
    {
        private readonly Element element;
        internal object value;
        internal bool readOnly;

        internal Parameter(Element element, Definition definition, StorageType storageType, object value)
        {
            this.element = element;
            Definition = definition;
            StorageType = storageType;
            this.value = value;
        }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public Element Element => element;
        public override bool IsReadOnly => readOnly;
        public bool IsShared => Definition is ExternalDefinition;
        public Guid GUID => Definition is ExternalDefinition ed ? ed.GUID : Guid.Empty;
        /// <summary>
        /// For any parameter without a built-in id the stub makes the id from its name: the
        /// absolute value of the name's hash modulo 1000000, plus 1000000. Revit instead gives a
        /// shared or project parameter the id of its parameter element.
        /// </summary>
        public ElementId Id => Definition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID ? new ElementId(d.BuiltInParameter) : new ElementId(Math.Abs(Definition.Name.GetHashCode() % 1000000) + 1000000);
        public bool HasValue => Value != null;

        private object Value
        {
            get
            {
                if (readOnly && Definition is InternalDefinition d)
                {
                    return element.Computed(d.BuiltInParameter) ?? value;
                }
                return value;
            }
        }

        public double AsDouble() => Value is double d ? d : Value is int i ? i : 0;
        public int AsInteger() => Value is int i ? i : 0;
        public string AsString() => StorageType == StorageType.String ? (string)Value : null;
        public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;

        public bool Set(double value) => Store(StorageType.Double, value);
        public bool Set(int value) => Store(StorageType.Integer, value);
        public bool Set(string value) => Store(StorageType.String, value);
        public bool Set(ElementId value) => Store(StorageType.ElementId, value);

        private bool Store(StorageType type, object newValue)
        {
            if (type != StorageType)
            {
                throw new Exceptions.InvalidOperationException("The parameter's storage type is not " + type + ".");
            }
            if (readOnly)
            {
                throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            }
            object old = value;
            element.Document?.Touch(element, () => value = old, false, Id);
            value = newValue;
            return true;
        }
    }

    public partial class ParameterSet : APIObject, IEnumerable
    {
        private readonly List<Parameter> items = new List<Parameter>();

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Insert(Parameter parameter) { items.Add(parameter); return true; }
        public bool Contains(Parameter parameter) => items.Contains(parameter);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public enum ParameterType
    {
        Invalid = 0,
        Text = 1,
        Integer = 2,
        Number = 3,
        Length = 4,
        Area = 5,
        Volume = 6,
        Angle = 7,
        URL = 8,
        Material = 9,
        YesNo = 10,
    }

    public abstract partial class Definition : APIObject
    {
        public string Name { get; internal set; }
        public ParameterType ParameterType { get; internal set; }
        public BuiltInParameterGroup ParameterGroup { get; internal set; } = BuiltInParameterGroup.INVALID;

        internal StorageType StorageType
        {
            get
            {
                switch (ParameterType)
                {
                    case ParameterType.Text:
                    case ParameterType.URL: return StorageType.String;
                    case ParameterType.Integer:
                    case ParameterType.YesNo: return StorageType.Integer;
                    case ParameterType.Material: return StorageType.ElementId;
                    default: return StorageType.Double;
                }
            }
        }

        internal static ParameterType TypeOf(StorageType storage)
        {
            switch (storage)
            {
                case StorageType.String: return ParameterType.Text;
                case StorageType.Integer: return ParameterType.Integer;
                case StorageType.ElementId: return ParameterType.Material;
                default: return ParameterType.Number;
            }
        }
    }

    public partial class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, BuiltInParameter bip, StorageType storage)
        {
            Name = name;
            BuiltInParameter = bip;
            // The type is taken from the storage kind alone, so a double built-in reports Number
            // and an ElementId one reports Material. Revit reports the parameter's own type, such
            // as Length.
            ParameterType = TypeOf(storage);
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    public partial class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid, ParameterType type)
        {
            Name = name;
            GUID = guid;
            ParameterType = type;
        }

        public Guid GUID { get; }
        public bool Visible { get; internal set; } = true;
        public string Description { get; internal set; } = "";
    }

    public abstract partial class Binding : APIObject
    {
    }

    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public partial class InstanceBinding : ElementBinding
    {
        public InstanceBinding() : base(null) { }
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public partial class TypeBinding : ElementBinding
    {
        public TypeBinding() : base(null) { }
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>The document's parameter bindings: a shared parameter bound to categories is on every element of them.</summary>
    public partial class BindingMap : APIObject, IEnumerable
    {
        private readonly Document document;
        internal readonly List<KeyValuePair<Definition, ElementBinding>> map = new List<KeyValuePair<Definition, ElementBinding>>();

        internal BindingMap(Document document) { this.document = document; }

        internal IEnumerable<KeyValuePair<Definition, ElementBinding>> Bindings() => map.ToList();

        public int Size => map.Count;
        public bool IsEmpty => map.Count == 0;
        public bool Contains(Definition key) => map.Any(k => k.Key.Name == key.Name);

        public Binding get_Item(Definition key) => map.FirstOrDefault(k => k.Key.Name == key.Name).Value;
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Binding this[Definition key] => get_Item(key);

        public bool Insert(Definition key, Binding item) => Insert(key, item, BuiltInParameterGroup.PG_DATA);

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (Contains(key))
            {
                return false;
            }
            Change(() => map.Add(new KeyValuePair<Definition, ElementBinding>(key, (ElementBinding)item)));
            key.ParameterGroup = parameterGroup;
            return true;
        }

        public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, key.ParameterGroup);

        public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            Remove(key);
            return Insert(key, item, parameterGroup);
        }

        public bool Remove(Definition key)
        {
            int index = map.FindIndex(k => k.Key.Name == key.Name);
            if (index < 0)
            {
                return false;
            }
            Change(() => map.RemoveAt(index));
            return true;
        }

        private void Change(Action change)
        {
            List<KeyValuePair<Definition, ElementBinding>> old = map.ToList();
            document.Touch(null, () => { map.Clear(); map.AddRange(old); });
            change();
        }

        public IEnumerator GetEnumerator() => map.Select(k => k.Value).GetEnumerator();
    }
}
