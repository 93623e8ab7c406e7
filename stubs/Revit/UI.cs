// Stand-in for the Revit host's UI API (Autodesk.Revit.UI and its sub-namespaces), its attributes, exceptions and
// application services. Not Revit: a plain host that lets Concept's commands run. TaskDialog writes to the console
// and answers from a queue the host fills; ExternalEvent.Raise queues its handler for the host to run.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB
{
    public class ElementSet : List<Element> { }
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

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }

    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>Stand-in: documents that OpenDocumentFile finds by path.</summary>
        public Dictionary<string, Document> Files { get; } = new Dictionary<string, Document>();

        public Document OpenDocumentFile(string path) =>
            Files.TryGetValue(path, out var doc) ? doc : throw new Exceptions.ArgumentException("Файл не найден: " + path);
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>The handle of the host's main window; the stand-in has none.</summary>
        public static IntPtr ApplicationWindow => IntPtr.Zero;
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly UIDocument _uidoc;
        private ICollection<ElementId> _ids = new List<ElementId>();
        internal Selection(UIDocument uidoc) { _uidoc = uidoc; }
        public void SetElementIds(ICollection<ElementId> ids) => _ids = ids.ToList();

        /// <summary>Picking in the stand-in takes the current selection that the filter allows.</summary>
        public IList<Element> PickElementsByRectangle(ISelectionFilter filter, string prompt) =>
            _ids.Select(_uidoc.Document.GetElement).Where(e => e != null && filter.AllowElement(e)).ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}

namespace Autodesk.Revit.UI
{
    using Autodesk.Revit.UI.Events;

    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>
    /// Revit's enum also has Denied and TimedOut, so Raise in this stub never reports that a
    /// request was refused.
    /// </summary>
    public enum ExternalEventRequest { Accepted, Pending }

    public class ExternalEvent : IDisposable
    {
        /// <summary>Stand-in: the handlers raised and not yet run by the host.</summary>
        public static Queue<IExternalEventHandler> Pending { get; } = new Queue<IExternalEventHandler>();
        private readonly IExternalEventHandler _handler;
        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);
        public bool IsPending => Pending.Contains(_handler);

        public ExternalEventRequest Raise()
        {
            if (IsPending) return ExternalEventRequest.Pending;
            Pending.Enqueue(_handler);
            return ExternalEventRequest.Accepted;
        }

        /// <summary>Stand-in: what Revit does when idle, runs the queued handlers.</summary>
        public static int RunPending(UIApplication app)
        {
            var count = 0;
            while (Pending.Count > 0)
            {
                Pending.Dequeue().Execute(app);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Disposing here does nothing: the handler stays in Pending and still runs on the next
        /// RunPending, whereas Revit releases the event.
        /// </summary>
        public void Dispose() { }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(this);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public UIApplication Application { get; set; }
        public List<ElementId> Shown { get; } = new List<ElementId>();

        /// <summary>Switching views is refused while a transaction is open, as in Revit.</summary>
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (Document.IsModifiable) throw new Exceptions.InvalidOperationException("Нельзя сменить активный вид во время транзакции");
                Document.ActiveView = value;
            }
        }

        /// <summary>
        /// Both overloads only record the id in Shown, where Revit would zoom the view to the
        /// element.
        /// </summary>
        public void ShowElements(ElementId id) => Shown.Add(id);
        public void ShowElements(Element element) => Shown.Add(element.Id);
        /// <summary>
        /// Empty in this stub, while Revit redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
    }

    public enum TaskDialogResult { Cancel = 2, Close = 8, CommandLink1 = 1001 }
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002 }
    public enum TaskDialogIcon { TaskDialogIconNone, TaskDialogIconWarning, TaskDialogIconInformation = 3, TaskDialogIconShield }

    public class TaskDialog
    {
        /// <summary>Stand-in: the answers the host gives to the next dialogs; an empty queue answers Close.</summary>
        public static Queue<TaskDialogResult> Answers { get; } = new Queue<TaskDialogResult>();
        /// <summary>Stand-in: the texts of every dialog shown.</summary>
        public static List<string> Shown { get; } = new List<string>();

        private readonly List<string> _links = new List<string>();
        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public TaskDialogIcon MainIcon { get; set; }
        public void AddCommandLink(TaskDialogCommandLinkId id, string text) => _links.Add($"[{(int)id - 1000}] {text}");

        public TaskDialogResult Show()
        {
            var text = string.Join(Environment.NewLine, new[] { Title, MainInstruction, MainContent, ExpandedContent }.Concat(_links)
                .Where(s => !string.IsNullOrEmpty(s)));
            Shown.Add(text);
            Console.WriteLine("[TaskDialog] " + text);
            return Answers.Count > 0 ? Answers.Dequeue() : TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
    }
}
