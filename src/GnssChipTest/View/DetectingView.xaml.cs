using System.Windows.Controls;

namespace GnssChipTest.View;

/// <summary>
/// Interaction logic for DetectingView.xaml
/// </summary>
public partial class DetectingView : UserControl
{
    /// <summary>
    /// Code-behind holds no logic beyond creating the control.
    /// </summary>
    public DetectingView()
    {
        InitializeComponent();
    }
}
