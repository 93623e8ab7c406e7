/*
 * Window that shows the text it is given, such as an exception message.
 */
using System.Windows;

namespace Concept.Views
{
    public partial class LogWnd
    {
        public LogWnd(string textLog)
        {
            InitializeComponent();
            TextForLog.Text = textLog;
        }
    }


}
