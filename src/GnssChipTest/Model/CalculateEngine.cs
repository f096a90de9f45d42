/*
 * Computes accuracy figures for a list of readings against one reference reading: per-axis
 * absolute deviations, their means and their n − 1 standard deviations. Latitude and longitude
 * results are converted to metres at the reference latitude, then combined into horizontal,
 * altitude and speed totals. Nothing is cached, so every public property re-enumerates the list on
 * each read. Any change to the list or to the reference raises PropertyChanged for every public
 * property, so bound views re-read them all.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GnssChipTest.Model;

internal class CalculateEngine : INotifyPropertyChanged
{
    private const double a = 6_378_245;
    private const double b = 6_356_863.0188;
    private static readonly double e = Math.Sqrt(Math.Pow(a, 2) - Math.Pow(b, 2)) / a;

    private readonly BindingList<CalculateItem> _calculateItems;
    private readonly CalculateItem _calculateItemTrue;

    public CalculateEngine(BindingList<CalculateItem> calculateItems, CalculateItem calculateItemTrue)
    {
        _calculateItemTrue = calculateItemTrue;
        _calculateItemTrue.PropertyChanged += (o, e) => {
            foreach (var info in GetType().GetProperties())
                OnPropertyChanged(info.Name);
        };
        _calculateItems = calculateItems;
        // BindingList also raises ListChanged when an item implementing INotifyPropertyChanged
        // changes a property, so editing one reading refreshes the figures too.
        _calculateItems.ListChanged += (o, e) => {
            foreach (var info in GetType().GetProperties())
                OnPropertyChanged(info.Name);
        };
    }

    // Local.
    private double Phi => _calculateItemTrue.Latitude.GetValueOrDefault() * Math.PI / 6_000_000.0 / 180;
    // Static.
    private static double ttm2s(uint ttm) => ttm * 6L / 1000.0;
    private static double ttm2d(uint ttm) => ttm / 6_000_000.0;
    private static double delta(double sreal, double strue) => Math.Abs(sreal - strue);
    /// <summary>
    /// Multiplies the meridional radius of curvature a(1 − e²)/(1 − e² sin²phi)^1.5 by π/648000
    /// (the 2 and /2 cancel), reading lat as arc-seconds; being linear in lat, converting a mean
    /// equals averaging converted values.
    /// </summary>
    private static double s2mB(double phi, double lat) =>
        2
        * (a * (1 - Math.Pow(e, 2)) / Math.Pow(1 - Math.Pow(e, 2) * Math.Pow(Math.Sin(phi), 2), 1.5))
        * (Math.PI / 180 / 3600 / 2)
        * lat;
    /// <summary>
    /// Same form with a·cos(phi)/sqrt(1 − e² sin²phi), so the factor is a at phi = 0 and shrinks
    /// toward zero at the poles.
    /// </summary>
    private static double s2mL(double phi, double lon) =>
        2
        * (a * Math.Cos(phi) / Math.Sqrt(1 - Math.Pow(e, 2) * Math.Pow(Math.Sin(phi), 2)))
        * (Math.PI / 180 / 3600 / 2)
        * lon;
    /// <summary>
    /// A null reference yields an empty sequence and null readings are skipped; ttm2s widens
    /// through 6L to long, so large values cannot overflow (1000 gives 6.0).
    /// </summary>
    private static IEnumerable<double> deltas(IEnumerable<uint?> ttmReals, uint? ttmTrue) =>
        ttmTrue is not { } tt
        ? Array.Empty<double>()
        : ttmReals
            .Where(s => s is not null)
            .Select(s => s!.Value)
            .Select(s => delta(ttm2s(s), ttm2s(tt)));
    private static IEnumerable<double> deltas(IEnumerable<double?> sReals, double? sTrue) =>
        sTrue is not { } d
        ? Array.Empty<double>()
        : sReals
            .Where(s => s is not null)
            .Select(s => s!.Value)
            .Select(s => delta(s, d));
    private static IEnumerable<double> deltas(IEnumerable<float?> sReals, float? sTrue) =>
        sTrue is not { } d
        ? Array.Empty<double>()
        : sReals
            .Where(s => s is not null)
            .Select(s => s!.Value)
            .Select(s => delta(s, d));
    /// <summary>
    /// Mean of the deltas; an empty list gives 0.0 / 0, which is NaN rather than an exception.
    /// </summary>
    private static double d(List<double> deltas) => deltas.Sum() / deltas.Count;
    /// <summary>
    /// Each delta is converted by s2m before subtracting the already converted mean dm; a single
    /// delta gives 0 / 0 = NaN.
    /// </summary>
    private static double s(double phi, double dm, List<double> deltas, Func<double, double, double> s2m) =>
        Math.Sqrt(deltas.Select(dj => Math.Pow(s2m(phi, dj) - dm, 2)).Sum() / (deltas.Count - 1));
    private static double s(double d, List<double> deltas) =>
        Math.Sqrt(deltas.Select(dj => Math.Pow(dj - d, 2)).Sum() / (deltas.Count - 1));
    // Other.
    public List<double> deltasB => deltas(_calculateItems.Select(ci => ci.Latitude), _calculateItemTrue.Latitude).ToList();
    public List<double> deltasL => deltas(_calculateItems.Select(ci => ci.Longitude), _calculateItemTrue.Longitude).ToList();
    public List<double> deltasH => deltas(_calculateItems.Select(ci => ci.Altitude), _calculateItemTrue.Altitude).ToList();
    public List<double> deltasV => deltas(_calculateItems.Select(ci => ci.Speed), _calculateItemTrue.Speed).ToList();
    public double dB => d(deltasB);
    public double dL => d(deltasL);
    public double dH => d(deltasH);
    public double dV => d(deltasV);
    public double dBm => s2mB(Phi, dB);
    public double dLm => s2mL(Phi, dL);
    /// <summary>
    /// The raw deltas are passed with s2mB, so the spread comes out in the same metres as dBm.
    /// </summary>
    public double sBm => s(Phi, dBm, deltasB, s2mB);
    public double sLm => s(Phi, dLm, deltasL, s2mL);
    public double sH => s(dH, deltasH);
    public double sV => s(dV, deltasV);
    /// <summary>
    /// Length of the mean horizontal offset plus length of the horizontal spread; e.g. dBm = 3, dLm
    /// = 4, sBm = sLm = 0 gives 5.
    /// </summary>
    public double pC => Math.Sqrt(Math.Pow(dBm, 2) + Math.Pow(dLm, 2)) + Math.Sqrt(Math.Pow(sBm, 2) + Math.Pow(sLm, 2));
    public double pH => Math.Abs(dH) + sH;
    public double pV => Math.Abs(dV) + sV;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? name = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string? propertyName = null) {
        if (!Equals(field, newValue)) {
            field = newValue;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
        return false;
    }
}
