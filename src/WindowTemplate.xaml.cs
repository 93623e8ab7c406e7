/*
 * Window that only loads its XAML content and has no logic of its own.
 */
using System.Windows;
namespace Concept
{
    public partial class WindowTemplate
    {
        public WindowTemplate()
        {
            InitializeComponent();
        }        
    }
}
