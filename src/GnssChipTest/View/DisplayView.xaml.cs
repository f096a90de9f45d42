using System.Windows.Controls;

namespace GnssChipTest.View;

/// <summary>
/// Interaction logic for DisplayView.xaml
/// </summary>
public partial class DisplayView : UserControl
{
    /// <summary>
    /// Code-behind holds no logic beyond creating the control.
    /// </summary>
    public DisplayView()
    {
        InitializeComponent();
    }
}
