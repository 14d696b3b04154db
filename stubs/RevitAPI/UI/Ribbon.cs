// Stand-in for Revit's ribbon (RibbonPanel, PushButton, PushButtonData, ContextualHelp ...): the
// objects are recorded in Ribbon.Tabs so a host can show them and run their commands.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    /// <summary>What the add-ins put on the ribbon: tab name → panels.</summary>
    public static partial class Ribbon
    {
        public static readonly Dictionary<string, List<RibbonPanel>> Tabs = new Dictionary<string, List<RibbonPanel>>();
        public const string AddInsTab = "Add-Ins";
    }

    public partial class UIControlledApplication
    {
        public void CreateRibbonTab(string tabName)
        {
            if (Ribbon.Tabs.ContainsKey(tabName))
            {
                throw new Exceptions.ArgumentException("A tab with this name already exists.");
            }
            Ribbon.Tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel(Ribbon.AddInsTab, panelName);

        /// <summary>
        /// Revit throws when a panel with the same name already exists in the tab. This stub does
        /// not check and adds a second panel with that name.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!Ribbon.Tabs.TryGetValue(tabName, out List<RibbonPanel> panels))
            {
                if (tabName != Ribbon.AddInsTab)
                {
                    throw new Exceptions.ArgumentException("No tab named " + tabName + ".");
                }
                panels = Ribbon.Tabs[tabName] = new List<RibbonPanel>();
            }
            RibbonPanel panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }
    }

    public enum ContextualHelpType
    {
        None = 0,
        Url = 1,
        ChmFile = 3,
    }

    public partial class ContextualHelp
    {
        /// <summary>
        /// Both arguments are dropped here, so the help type and path cannot be read back or
        /// launched. Revit's ContextualHelp keeps them as HelpType and HelpPath and opens that help
        /// when the user presses F1 over the item.
        /// </summary>
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { }
    }

    public partial class RibbonPanel
    {
        internal RibbonPanel(string name) { Name = name; Title = name; }

        public string Name { get; }
        public string Title { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public readonly List<RibbonItem> Items = new List<RibbonItem>();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData.Make();
            Items.Add(item);
            return item;
        }

        public void AddSeparator() => Items.Add(null);

        public IList<RibbonItem> GetItems() => Items.Where(i => i != null).ToList();
    }

    public abstract partial class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }

        public string Name { get; }
        public string ToolTip { get; set; }
        internal ContextualHelp help;
        public void SetContextualHelp(ContextualHelp contextualHelp) => help = contextualHelp;
        internal abstract RibbonItem Make();
    }

    public abstract partial class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; set; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }
    }

    public partial class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text, assemblyName, className) { }

        internal override RibbonItem Make() => new PushButton(this);
    }

    public abstract partial class RibbonItem
    {
        protected RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ToolTip = data.ToolTip;
            help = data.help;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        internal ContextualHelp help;
        public void SetContextualHelp(ContextualHelp contextualHelp) => help = contextualHelp;
    }

    public partial class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data) : base(data)
        {
            ItemText = data.Text;
            LargeImage = data.LargeImage;
            Image = data.Image;
        }

        public System.Windows.Media.ImageSource LargeImage { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }
    }

    /// <summary>A button that runs the command class ClassName from AssemblyName.</summary>
    public partial class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
    }
}
