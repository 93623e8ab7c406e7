// Stand-in for the Revit host's API (Autodesk.Revit.DB): opening model files and the Navisworks export. Not Revit:
// a file opens from the documents the stand-in application knows, and the export writes the list of the view's
// element ids where the .nwc would go.
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum DetachFromCentralOption { DoNotDetach, DetachAndPreserveWorksets }
    public enum NavisworksExportScope { Model, View }
    public enum NavisworksCoordinates { Internal, Shared }

    public class ModelPath
    {
        internal ModelPath(string path) { UserVisiblePath = path; }
        public string UserVisiblePath { get; }
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new ModelPath(path);
    }

    public class OpenOptions
    {
        public DetachFromCentralOption DetachFromCentralOption { get; set; }
        public bool AllowOpeningLocalByWrongUser { get; set; }
    }

    public class NavisworksExportOptions
    {
        public NavisworksExportScope ExportScope { get; set; }
        public ElementId ViewId { get; set; }
        public NavisworksCoordinates Coordinates { get; set; }
        public bool ExportRoomGeometry { get; set; }
        public bool ExportLinks { get; set; }
        public bool ExportParts { get; set; }
    }

    public partial class Document
    {
        public bool Export(string folder, string name, NavisworksExportOptions options)
        {
            var elements = options.ExportScope == NavisworksExportScope.View ? new FilteredElementCollector(this, options.ViewId) : new FilteredElementCollector(this).WhereElementIsNotElementType();
            File.WriteAllLines(Path.Combine(folder, name + ".nwc"), elements.Select(e => e.Id.ToString()));
            return true;
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    public partial class Application
    {
        public Document OpenDocumentFile(ModelPath path, OpenOptions options) => OpenDocumentFile(path.UserVisiblePath);
    }
}
