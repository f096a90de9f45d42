using System.Globalization;
using System.Windows.Data;
using GnssChipTest.Model;

namespace GnssChipTest.Misc;

/// <summary>
/// Shows a coordinate (uint, hundred-thousandths of an arc minute) in the format chosen in the
/// settings, and a speed (float, knots) in km/h when the settings ask for it. The settings come as
/// the converter parameter (object[] { ConfigWrapper }) or as the second value of a MultiBinding.
/// </summary>
internal class NmeaValueConverter : IValueConverter, IMultiValueConverter
{
    private const uint UnitsPerMinute = 100_000;
    private const uint UnitsPerDegree = 60 * UnitsPerMinute;
    private const double KmphPerKnot = 1.852;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        Format(value, (parameter as object[])?.FirstOrDefault() as GnssChipTestConfigWrapper);

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
        Format(values[0], values.ElementAtOrDefault(1) as GnssChipTestConfigWrapper);

    private static string Format(object value, GnssChipTestConfigWrapper config) => value switch
    {
        uint coordinate => (config?.CoordFormatIndex ?? 0) switch
        {
            1 => $"{coordinate / UnitsPerDegree}° {coordinate % UnitsPerDegree / (double)UnitsPerMinute:00.00000}'",
            2 => $"{coordinate / UnitsPerDegree}° {coordinate % UnitsPerDegree / UnitsPerMinute:00}' {coordinate % UnitsPerMinute * 60.0 / UnitsPerMinute:00.000}\"",
            _ => $"{coordinate / (double)UnitsPerDegree:0.0000000}°",
        },
        float speed => config?.UseKmph == true ? $"{speed * KmphPerKnot:0.00} км/ч" : $"{speed:0.00} уз",
        _ => string.Empty,
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
