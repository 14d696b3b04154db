// Stand-in for Revit's shared parameter file as the add-in (TalriTor) uses it:
// Application.SharedParametersFilename / OpenSharedParameterFile and the groups and definitions of
// the file. The file is Revit's tab-separated text format (*META, *GROUP, *PARAM lines); groups and
// definitions created through the API are written back to it at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>The file named by SharedParametersFilename, or null when none is set or it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename))
            {
                return null;
            }
            return DefinitionFile.Read(SharedParametersFilename);
        }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class DefinitionFile : APIObject
    {
        internal string path;
        internal readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();

        internal DefinitionFile() { Groups = new DefinitionGroups(this); }

        public DefinitionGroups Groups { get; }

        internal static DefinitionFile Read(string path)
        {
            DefinitionFile file = new DefinitionFile { path = path };
            Dictionary<string, DefinitionGroup> byId = new Dictionary<string, DefinitionGroup>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split('\t');
                if (f[0] == "GROUP" && f.Length >= 3)
                {
                    DefinitionGroup g = new DefinitionGroup(file, f[2]) { id = int.Parse(f[1]) };
                    byId[f[1]] = g;
                    file.groups.Add(g);
                }
                else if (f[0] == "PARAM" && f.Length >= 6 && byId.TryGetValue(f[5], out DefinitionGroup g))
                {
                    ParameterType type = Enum.GetNames(typeof(ParameterType)).Where(n => n.ToUpperInvariant() == f[3]).Select(n => (ParameterType)Enum.Parse(typeof(ParameterType), n)).DefaultIfEmpty(ParameterType.Text).First();
                    ExternalDefinition d = new ExternalDefinition(f[2], Guid.Parse(f[1]), type)
                    {
                        Visible = f.Length < 7 || f[6] != "0",
                        Description = f.Length > 7 ? f[7] : "",
                    };
                    g.definitions.Add(d);
                }
                else if (line.Length > 0 && !line.StartsWith("#") && !line.StartsWith("*") && f[0] != "META")
                {
                    throw new Exceptions.InvalidOperationException("The shared parameter file is not valid: " + line);
                }
            }
            return file;
        }

        internal void Write()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# This is a Revit shared parameter file.");
            sb.AppendLine("# Do not edit manually.");
            sb.AppendLine("*META\tVERSION\tMINVERSION");
            sb.AppendLine("META\t2\t1");
            sb.AppendLine("*GROUP\tID\tNAME");
            foreach (DefinitionGroup g in groups)
            {
                sb.AppendLine("GROUP\t" + g.id + "\t" + g.Name);
            }
            sb.AppendLine("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            foreach (DefinitionGroup g in groups)
            {
                foreach (ExternalDefinition d in g.definitions)
                {
                    sb.AppendLine(string.Join("\t", "PARAM", d.GUID.ToString(), d.Name, d.ParameterType.ToString().ToUpperInvariant(), "", g.id.ToString(), d.Visible ? "1" : "0", d.Description, "1"));
                }
            }
            File.WriteAllText(path, sb.ToString(), Encoding.Unicode);
        }
    }

    public partial class DefinitionGroups : APIObject, IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile file;

        internal DefinitionGroups(DefinitionFile file) { this.file = file; }

        public int Size => file.groups.Count;
        public bool IsEmpty => file.groups.Count == 0;

        public DefinitionGroup get_Item(string name) => file.groups.FirstOrDefault(g => g.Name == name);

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public DefinitionGroup this[string name] => get_Item(name);

        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null)
            {
                throw new Exceptions.ArgumentException("A group of this name exists.");
            }
            DefinitionGroup g = new DefinitionGroup(file, name) { id = file.groups.Select(x => x.id).DefaultIfEmpty(0).Max() + 1 };
            file.groups.Add(g);
            file.Write();
            return g;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => file.groups.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DefinitionGroup : APIObject
    {
        internal readonly DefinitionFile file;
        internal int id;
        internal readonly List<Definition> definitions = new List<Definition>();

        internal DefinitionGroup(DefinitionFile file, string name) { this.file = file; Name = name; Definitions = new Definitions(this); }

        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public partial class Definitions : APIObject, IEnumerable<Definition>
    {
        private readonly DefinitionGroup group;

        internal Definitions(DefinitionGroup group) { this.group = group; }

        public int Size => group.definitions.Count;
        public bool IsEmpty => group.definitions.Count == 0;
        public Definition get_Item(string name) => group.definitions.FirstOrDefault(d => d.Name == name);

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Definition this[string name] => get_Item(name);

        public bool Contains(Definition definition) => group.definitions.Contains(definition);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (group.file.groups.SelectMany(g => g.definitions).Any(d => d.Name == options.Name && d is ExternalDefinition))
            {
                throw new Exceptions.ArgumentException("A definition of this name exists in the file.");
            }
            ExternalDefinition d = new ExternalDefinition(options.Name, options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID, options.Type)
            {
                Visible = options.Visible,
                Description = options.Description ?? "",
            };
            group.definitions.Add(d);
            group.file.Write();
            return d;
        }

        public IEnumerator<Definition> GetEnumerator() => group.definitions.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public Guid GUID { get; set; }
        public bool Visible { get; set; } = true;
        public string Description { get; set; } = "";
    }
}
