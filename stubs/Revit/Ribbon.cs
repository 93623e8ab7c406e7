// Stand-in for the Revit host's ribbon (Autodesk.Revit.UI): keeps tabs, panels and items with their names, texts
// and class names. Not Revit: CreateRibbonTab throws when the tab exists and GetRibbonPanels when it does not.
// Pictures are kept in fields of type object, so that the ribbon loads where WPF is missing (Mono).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public IEnumerable<string> Tabs => _tabs.Keys;

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.ContainsKey(tabName)) throw new Exceptions.ArgumentException("Вкладка уже есть: " + tabName);
            _tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panels = GetRibbonPanels(tabName);
            if (panels.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("Панель уже есть: " + panelName);
            var panel = new RibbonPanel(panelName);
            _tabs[tabName].Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            _tabs.TryGetValue(tabName, out var panels) ? panels.ToList() : throw new Exceptions.ArgumentException("Нет вкладки: " + tabName);

        /// <summary>Stand-in: what Revit does when the user switches views.</summary>
        public void ActivateView(Document document) => ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document));
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        public IList<RibbonItem> GetItems() => _items.ToList();
        public RibbonItem AddItem(RibbonItemData data) => Keep(data.Create());

        public IList<RibbonItem> AddStackedItems(RibbonItemData first, RibbonItemData second, RibbonItemData third) =>
            new[] { first, second, third }.Select(AddItem).ToList();

        private RibbonItem Keep(RibbonItem item)
        {
            if (_items.Any(i => i.Name == item.Name)) throw new Exceptions.ArgumentException("Кнопка с таким именем уже есть: " + item.Name);
            _items.Add(item);
            return item;
        }
    }

    /// <summary>
    /// Only the Url kind exists in this stub, while Revit's enum also offers other kinds of help,
    /// such as a help file or a context id.
    /// </summary>
    public enum ContextualHelpType { Url = 1 }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType type, string path) { HelpType = type; HelpPath = path; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        internal object ToolTipPicture, Picture, LargePicture;
        public ImageSource ToolTipImage { get => (ImageSource)ToolTipPicture; set => ToolTipPicture = value; }
        public ImageSource Image { get => (ImageSource)Picture; set => Picture = value; }
        public ImageSource LargeImage { get => (ImageSource)LargePicture; set => LargePicture = value; }
        public ContextualHelp ContextualHelp { get; private set; }
        public void SetContextualHelp(ContextualHelp help) => ContextualHelp = help;
        internal abstract RibbonItem Create();
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
        internal override RibbonItem Create() => new PushButton(this);
    }

    public class PulldownButtonData : RibbonItemData
    {
        public PulldownButtonData(string name, string text) : base(name) { Text = text; }
        internal override RibbonItem Create() => new PulldownButton(this);
    }

    public class ComboBoxMemberData : RibbonItemData
    {
        public ComboBoxMemberData(string name, string text) : base(name) { Text = text; }
        internal override RibbonItem Create() => new RibbonItem(this);
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            ContextualHelp = data.ContextualHelp;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public ContextualHelp ContextualHelp { get; private set; }
        public void SetContextualHelp(ContextualHelp help) => ContextualHelp = help;
    }

    public class ButtonBase : RibbonItem
    {
        private object _largeImage;

        internal ButtonBase(RibbonItemData data) : base(data)
        {
            _largeImage = data.LargePicture;
        }

        public ImageSource LargeImage { get => (ImageSource)_largeImage; set => _largeImage = value; }
    }

    public class PushButton : ButtonBase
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

    public class PulldownButton : ButtonBase
    {
        private readonly List<PushButton> _buttons = new List<PushButton>();
        internal PulldownButton(PulldownButtonData data) : base(data) { }
        public IList<PushButton> GetItems() => _buttons.ToList();
        /// <summary>
        /// The body is empty here, so no separator is recorded, unlike Revit, which adds a
        /// separator between the pulldown's buttons.
        /// </summary>
        public void AddSeparator() { }

        public PushButton AddPushButton(PushButtonData data)
        {
            if (_buttons.Any(b => b.Name == data.Name)) throw new Exceptions.ArgumentException("Кнопка с таким именем уже есть: " + data.Name);
            var button = new PushButton(data);
            _buttons.Add(button);
            return button;
        }
    }

    /// <summary>Only named by ConceptApp.AddSectionItem, which nothing calls; nothing builds a combo box.</summary>
    public class ComboBox : RibbonItem
    {
        private readonly List<RibbonItem> _members = new List<RibbonItem>();
        private ComboBox(RibbonItemData data) : base(data) { }
        public RibbonItem AddItem(ComboBoxMemberData data) { var item = data.Create(); _members.Add(item); return item; }
    }
}
