// Stand-in for Revit's categories: Category (with subcategories), Categories, CategoryNameMap, CategorySet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Category : APIObject
    {
        internal Category(Document document, ElementId id, string name, Category parent)
        {
            Document = document;
            Id = id;
            Name = name;
            Parent = parent;
            SubCategories = new CategoryNameMap();
        }

        internal Document Document { get; }
        public ElementId Id { get; }
        public string Name { get; }
        public Category Parent { get; }
        public CategoryNameMap SubCategories { get; }
        public Color LineColor { get; set; } = new Color(0, 0, 0);
    }

    /// <summary>A document's categories: the built-in ones (made when first asked) and their subcategories.</summary>
    public partial class Categories : APIObject, IEnumerable
    {
        private readonly Document document;
        private readonly Dictionary<int, Category> byId = new Dictionary<int, Category>();

        internal static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Walls, "Walls" },
            { BuiltInCategory.OST_Windows, "Windows" },
            { BuiltInCategory.OST_Doors, "Doors" },
            { BuiltInCategory.OST_Floors, "Floors" },
            { BuiltInCategory.OST_Roofs, "Roofs" },
            { BuiltInCategory.OST_Ceilings, "Ceilings" },
            { BuiltInCategory.OST_GenericModel, "Generic Models" },
            { BuiltInCategory.OST_Materials, "Materials" },
            { BuiltInCategory.OST_Schedules, "Schedules" },
            { BuiltInCategory.OST_Views, "Views" },
            { BuiltInCategory.OST_Levels, "Levels" },
            { BuiltInCategory.OST_Lines, "Lines" },
        };

        internal Categories(Document document) { this.document = document; }

        /// <summary>
        /// This stub counts and enumerates only the twelve categories in Names, and IsEmpty is
        /// always false. Revit covers every category of the document.
        /// </summary>
        public int Size => Names.Count;
        public bool IsEmpty => false;

        public Category get_Item(BuiltInCategory categoryId)
        {
            int id = (int)categoryId;
            if (!byId.TryGetValue(id, out Category c))
            {
                // A category outside Names gets its enum name without the "OST_" prefix here,
                // while Revit gives the category's own display name.
                string name = Names.TryGetValue(categoryId, out string n) ? n : categoryId.ToString().Replace("OST_", "");
                c = byId[id] = new Category(document, new ElementId(id), name, null);
            }
            return c;
        }

        public Category get_Item(string name)
        {
            BuiltInCategory bic = Names.FirstOrDefault(k => k.Value == name).Key;
            return bic == 0 ? byId.Values.FirstOrDefault(c => c.Name == name) : get_Item(bic);
        }

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Category this[BuiltInCategory categoryId] => get_Item(categoryId);

        internal Category ById(ElementId id)
        {
            if (id == null || id.IntegerValue == -1)
            {
                return null;
            }
            if (byId.TryGetValue(id.IntegerValue, out Category c))
            {
                return c;
            }
            return Enum.IsDefined(typeof(BuiltInCategory), id.IntegerValue) ? get_Item((BuiltInCategory)id.IntegerValue) : null;
        }

        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory.SubCategories.Contains(name))
            {
                throw new Exceptions.ArgumentException("A subcategory with this name already exists.");
            }
            document.Touch(null, () => { parentCategory.SubCategories.map.Remove(name); });
            return AddSubcategory(parentCategory, name, 0);
        }

        internal Category AddSubcategory(Category parent, string name, int id)
        {
            Category c = new Category(document, new ElementId(id > 0 ? id : document.NewId()), name, parent);
            document.nextId = Math.Max(document.nextId, c.Id.IntegerValue + 1);
            byId[c.Id.IntegerValue] = c;
            parent.SubCategories.map[name] = c;
            return c;
        }

        internal IEnumerable<Category> Created => byId.Values.Where(c => c.Parent == null).ToList();

        public IEnumerator GetEnumerator() => Names.Keys.Select(get_Item).ToList().GetEnumerator();
    }

    public partial class CategoryNameMap : APIObject, IEnumerable
    {
        internal readonly SortedDictionary<string, Category> map = new SortedDictionary<string, Category>();

        public int Size => map.Count;
        public bool IsEmpty => map.Count == 0;
        public bool Contains(string key) => map.ContainsKey(key);
        public Category get_Item(string key) => map.TryGetValue(key, out Category c) ? c : throw new Exceptions.ArgumentException("No subcategory named " + key + ".");
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Category this[string key] => get_Item(key);
        public IEnumerator GetEnumerator() => map.Values.ToList().GetEnumerator();
    }

    public partial class CategorySet : APIObject, IEnumerable
    {
        private readonly List<Category> items = new List<Category>();

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Contains(Category category) => items.Any(c => c.Id == category.Id);
        public bool Insert(Category category) { if (Contains(category)) return false; items.Add(category); return true; }
        public void Clear() => items.Clear();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class Color : APIObject
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        /// <summary>
        /// This stub always answers true, while Revit answers false for a color that holds no valid
        /// value.
        /// </summary>
        public bool IsValid => true;
    }
}
