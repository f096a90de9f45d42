/*
 * Code-behind for the setup control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace GnssChipTest.View
{
    public partial class SetupView : UserControl
    {
        public SetupView()
        {
            InitializeComponent();
        }
    }
}
