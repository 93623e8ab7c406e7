using System.Windows;

namespace Concept.SetParameterElementView.View
{
    public partial class SetParameterActiveViewForm : Window
    {
        /// <summary>
        /// Window with a single parameter-name combo box. No data context is set here.
        /// </summary>
        public SetParameterActiveViewForm()
        {
            InitializeComponent();
        }
    }
}
