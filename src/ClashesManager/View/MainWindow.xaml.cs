using System.Windows;

namespace Concept.ClashesManager.View
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Window over MainViewModel; the caller sets the data context.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
