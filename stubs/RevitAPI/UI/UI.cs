// Stand-in for Autodesk Revit's API (a CAD host, not rebuilt): the UI side that Revit hands an
// add-in: ribbon panels and buttons, the UI application and documents, external command data.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
        public IDictionary<string, string> JournalData { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>The ribbon that both UI application objects of one session share.</summary>
    internal class Ribbon
    {
        internal readonly List<RibbonPanel> panels = new List<RibbonPanel>();
    }

    public class UIControlledApplication
    {
        internal readonly Ribbon ribbon;
        public UIControlledApplication(ApplicationServices.Application application, UIApplication uiApplication)
        {
            ControlledApplication = application;
            ribbon = uiApplication.ribbon;
        }

        public ApplicationServices.Application ControlledApplication { get; }

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel(Tab.AddIns, panelName);
        /// <summary>
        /// The tab is not stored, so every panel lands in one shared list; a duplicate name throws
        /// System.ArgumentException here, where Revit keeps panels per tab and throws its own
        /// ArgumentException.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(Tab tab, string panelName)
        {
            if (ribbon.panels.Any(p => p.Name == panelName))
                throw new ArgumentException("A panel named " + panelName + " already exists.");
            var panel = new RibbonPanel(panelName);
            ribbon.panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => ribbon.panels.ToList();
    }

    public enum Tab { AddIns, Analyze }

    public class UIApplication
    {
        internal readonly Ribbon ribbon = new Ribbon();

        public UIApplication(ApplicationServices.Application application) { Application = application; }

        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }

        public List<RibbonPanel> GetRibbonPanels() => ribbon.panels.ToList();
        /// <summary>
        /// tabName is ignored in this stub, which returns every panel, while Revit returns only the
        /// panels on the named tab.
        /// </summary>
        public List<RibbonPanel> GetRibbonPanels(string tabName) => ribbon.panels.ToList();

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName));
            return ActiveUIDocument;
        }

        /// <summary>Makes a document the active one, as when the user opens it.</summary>
        public UIDocument Activate(Document document) => ActiveUIDocument = new UIDocument(document);
    }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        /// <summary>
        /// An empty body in this stub, whereas Revit redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
    }

    public abstract class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        public string AssemblyName { get; internal set; }
        public string ClassName { get; internal set; }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }
        public string Title { get => Name; }
        public bool Enabled { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var data = (PushButtonData)itemData;
            var button = new PushButton { Name = data.Name, ItemText = data.Text, ToolTip = data.ToolTip, AssemblyName = data.AssemblyName, ClassName = data.ClassName };
            items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}
