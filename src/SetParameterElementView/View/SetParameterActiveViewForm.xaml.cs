using System.Windows;

namespace Concept.SetParameterElementView.View
{
    public partial class SetParameterActiveViewForm : Window
    {
        /// <summary>
        /// Window with the parameter-name combo box, the value field and the write button. No data
        /// context is set here; the command sets the view model.
        /// </summary>
        public SetParameterActiveViewForm()
        {
            InitializeComponent();
        }
    }
}
