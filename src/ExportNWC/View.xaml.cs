/*
 * Export window whose data context is a fresh ExportNwcVm, giving its bindings the folder path and
 * export command.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.ExportNWC
{
    public partial class ExportNwcWnd : Window
    {
        public ExportNwcWnd()
        {
            InitializeComponent();   

                ExportNwcVm context = new ExportNwcVm();
                this.DataContext = context;
        }
    }
}
