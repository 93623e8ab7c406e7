/*
 * Modeless window for choosing systems and a duct type; its create button raises the external
 * event passed in by DuctByChains.Execute, so Revit runs the handler once it can accept API calls.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows;
using System.Windows.Controls;
using Document = Autodesk.Revit.DB.Document;

namespace Concept
{
    public partial class WindowDuctByChain : Window
    {
        ExternalEvent m_exEvent;
        HandlerCreateDucts myEvent;
        public WindowDuctByChain(Document document, ExternalEvent exEvent, HandlerCreateDucts handler)
        {
            InitializeComponent();
            m_exEvent = exEvent;
            myEvent = handler;
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            m_exEvent.Raise();
        }

    }
}
