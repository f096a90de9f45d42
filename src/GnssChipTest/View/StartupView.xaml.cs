/*
 * Code-behind for the startup control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace GnssChipTest.View
{
    public partial class StartupView : UserControl
    {
        public StartupView()
        {
            InitializeComponent();
        }
    }
}
