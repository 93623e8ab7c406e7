using System.Windows;
using System.Windows.Controls;

namespace Concept.MVVM.View
{
    /// <summary>
    /// Логика взаимодействия для RevitView.xaml
    /// </summary>
    public partial class RevitView : Window
    {
        /// <summary>
        /// Empty window; InitializeComponent loads its markup, a single empty grid.
        /// </summary>
        public RevitView()
        {
            InitializeComponent();
        }

    }
}
