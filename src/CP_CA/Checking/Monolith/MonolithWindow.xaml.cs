/*
 * Window listing the given worksets by their Name property; its check button raises the external
 * event passed in and closes the window.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Windows;

namespace Concept.CP_CA.Checking.Monolith
{
    public partial class MonolithWindow : Window
    {
        List<Workset> sets;
        ExternalEvent externalEvent;
        HandlerMonolith handlerMonolith;
        public MonolithWindow(List<Workset> worksets, ExternalEvent exEvent, HandlerMonolith handler)
        {
            InitializeComponent();
            sets = worksets; handlerMonolith = handler; externalEvent = exEvent;
            worksetsListBox.ItemsSource = sets;
            worksetsListBox.DisplayMemberPath = "Name";
        }

        public void checkButton_Click(object sender, RoutedEventArgs e)
        {
            // Raise only queues the request; Revit runs the handler later, so the window closes
            // without waiting for it.
            externalEvent.Raise();
            Close();
        }

    }
}
