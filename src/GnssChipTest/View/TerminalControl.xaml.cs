using System.Windows.Controls;

namespace GnssChipTest.View
{
    /// <summary>
    /// Логика взаимодействия для TerminalControl.xaml
    /// </summary>
    public partial class TerminalControl : UserControl
    {
        /// <summary>
        /// Loads the layout defined in TerminalControl.xaml.
        /// </summary>
        public TerminalControl()
        {
            InitializeComponent();
        }
    }
}
