/*
 * Window for creating assemblies from plates; it keeps the handler and its external event, and its
 * button only raises the event so Revit runs the handler when API calls are allowed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows;
using System.Windows.Controls;


namespace Concept.Prefab
{
    public partial class AssemblyManagerWindow : Window
    {
        HandlerCreateAssemblyPlates handler;
        ExternalEvent exEvent;
        public AssemblyManagerWindow(HandlerCreateAssemblyPlates handler, ExternalEvent exEvent)
        {
            InitializeComponent();
            this.handler = handler;
            this.exEvent = exEvent;
            
        }

        private void CreateAssemblyButton_Click(object sender, RoutedEventArgs e)
        {
            exEvent.Raise();
        }
    }
}
