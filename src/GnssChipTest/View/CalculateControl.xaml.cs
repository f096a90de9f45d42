/*
 * User control showing calculate items in a data grid with 1-based row headers. On Loaded, each
 * text column whose binding carries the placeholder converter parameter "Path=ConfigWrapper" gets
 * a one-element array in its place. The array holds the view model's ConfigWrapper, or null when
 * the DataContext is not a CalculateViewModel.
 */
using GnssChipTest.ViewModel;

using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

namespace GnssChipTest.View;

/// <summary>
/// Interaction logic for CalculateControl.xaml
/// </summary>
public partial class CalculateControl : UserControl
{
    public CalculateControl()
    {
        InitializeComponent();
        Loaded += (object o, RoutedEventArgs e) =>
        {
            foreach (var col in dataGridCalculateItems.Columns)
            {
                var tcol = col as DataGridTextColumn;
                if (tcol is not null)
                {
                    var binding = tcol.Binding as Binding;
                    if (binding is not null && Equals(binding.ConverterParameter, "Path=ConfigWrapper"))
                    {
                        binding.ConverterParameter = new object[] { (DataContext as CalculateViewModel)?.ConfigWrapper };
                    }
                }
            }
        };
    }

    private void dataGridCalculateItems_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        // GetIndex is 0-based, so the first row is labelled "1".
        e.Row.Header = (e.Row.GetIndex() + 1).ToString();
    }
}
