/*
 * Stores persisted settings and wraps them for binding. The wrapper reads values straight from the
 * config and writes through the updateSettings callback, which receives the change as a delegate.
 * It then raises PropertyChanged for the bound name. Only CoordFormat is validated through
 * IDataErrorInfo, and IsSet and PropertyFaults run that validator over every public property name.
 * Reference values for the statistics live in CalculateItemTrue.
 */
#nullable enable

using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using GnssChipConversation.Misc;
using GnssChipTest.Properties;

namespace GnssChipTest.Model;

internal class GnssChipTestConfig
{
    public string? LastSerialUsed { get; set; }
    public string? LastSpeedUsed { get; set; }
    public int? CoordFormat { get; set; }
    public bool? UseKmph { get; set; }
    public int? CalculateDepth { get; set; }
    public bool? ShowGLL { get; set; } = true;
    public bool? ShowRMC { get; set; } = true;
    public bool? ShowVTG { get; set; } = true;
    public bool? ShowGGA { get; set; } = true;
    public bool? ShowZDA { get; set; } = true;
    public bool? ShowOthers { get; set; } = true;
    public CalculateItem CalculateItemTrue { get; set; } = new CalculateItem();
#pragma warning disable CA1822 // Mark members as static
    /// <summary>
    /// Returns the same instance unchanged; unset values are resolved by the wrapper's getters
    /// instead.
    /// </summary>
    public GnssChipTestConfig ApplyDefaults() => this;
#pragma warning restore CA1822 // Mark members as static
}

internal class GnssChipTestConfigWrapper(
    GnssChipTestConfig config,
    Action<Action<GnssChipTestConfig>> updateSettings) : INotifyPropertyChanged, IDataErrorInfo
{
    public GnssChipTestConfig Config { get; init; } = config;
    public Action<Action<GnssChipTestConfig>> UpdateSettings { get; init; } = updateSettings;
    /// <summary>
    /// Other names, including IsSet itself and the indexer's Item, fall to the default arm and
    /// count as valid, so this is false only while CoordFormat is empty.
    /// </summary>
    public bool IsSet => GetType().GetProperties().All(p => string.IsNullOrWhiteSpace(this[p.Name]));
    public IEnumerable<string> PropertyFaults => GetType().GetProperties().Where(p => !string.IsNullOrWhiteSpace(this[p.Name])).Select(p => p.Name);
    public List<string> CoordFormats { get; } = ["Градусы", "Градусы и минуты", "Градусы, минуты и секунды"];
    public int? CoordFormatIndex {
        get => Config.CoordFormat;
        set {
            // CoordFormat is derived from the index, so its change is announced as well.
            UpdateSettings(c => c.CoordFormat = value);
            OnPropertyChanged();
            OnPropertyChanged(nameof(CoordFormat));
        }
    }
    /// <summary>
    /// Null, negative or ≥ 3 gives the empty string, which the validator reports; e.g. 1 gives
    /// "Градусы и минуты".
    /// </summary>
    public string CoordFormat => CoordFormatIndex is { } i and > -1 && i < CoordFormats.Count
        ? CoordFormats[i]
        : string.Empty;
    public bool? UseKmph {
        get => Config.UseKmph;
        set {
            UpdateSettings(c => c.UseKmph = value);
            OnPropertyChanged();
        }
    }
    public bool? ShowGLL {
        get => Config.ShowGLL;
        set {
            UpdateSettings(c => c.ShowGLL = value);
            OnPropertyChanged();
        }
    }
    public bool? ShowRMC {
        get => Config.ShowRMC;
        set {
            UpdateSettings(c => c.ShowRMC = value);
            OnPropertyChanged();
        }
    }
    public bool? ShowVTG {
        get => Config.ShowVTG;
        set {
            UpdateSettings(c => c.ShowVTG = value);
            OnPropertyChanged();
        }
    }
    public bool? ShowGGA {
        get => Config.ShowGGA;
        set {
            UpdateSettings(c => c.ShowGGA = value);
            OnPropertyChanged();
        }
    }
    public bool? ShowZDA {
        get => Config.ShowZDA;
        set {
            UpdateSettings(c => c.ShowZDA = value);
            OnPropertyChanged();
        }
    }
    public bool? ShowOthers {
        get => Config.ShowOthers;
        set {
            UpdateSettings(c => c.ShowOthers = value);
            OnPropertyChanged();
        }
    }
    public int CalculateDepth {
        // An unset depth reads as 100; the setter always stores a concrete value.
        get => Config.CalculateDepth ?? 100;
        set {
            UpdateSettings(c => c.CalculateDepth = value);
            OnPropertyChanged();
        }
    }
    public uint? LatitudeTrue {
        get => Config.CalculateItemTrue.Latitude;
        set {
            // When the callback applies it, the change goes through CalculateItemTrue's own setter
            // and raises that item's notifications besides this one.
            UpdateSettings(c => c.CalculateItemTrue.Latitude = value);
            OnPropertyChanged();
        }
    }
    public uint? LongitudeTrue {
        get => Config.CalculateItemTrue.Longitude;
        set {
            UpdateSettings(c => c.CalculateItemTrue.Longitude = value);
            OnPropertyChanged();
        }
    }
    public double? AltitudeTrue {
        get => Config.CalculateItemTrue.Altitude;
        set {
            UpdateSettings(c => c.CalculateItemTrue.Altitude = value);
            OnPropertyChanged();
        }
    }
    public float? SpeedTrue {
        get => Config.CalculateItemTrue.Speed;
        set {
            UpdateSettings(c => c.CalculateItemTrue.Speed = value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Re-raises IsSet so bindings re-run validation, e.g. after the config changed outside these
    /// setters.
    /// </summary>
    public void ForceCheck() => OnPropertyChanged(nameof(IsSet));

    #region INotifyPropertyChanged, IDataErrorInfo
    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string? name = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    /// <summary>
    /// Object-level error is always empty; errors are reported per property through the indexer.
    /// </summary>
    public string Error => string.Empty;
    public string this[string columnName] {
        get {
            // The CoordFormat message lists each allowed label quoted on its own line after a
            // leading line break; any other name yields empty, meaning valid.
            var error = columnName switch
            {
                nameof(CoordFormat)
                    when string.IsNullOrEmpty(CoordFormat)
                        => string.Format(Resources.FormatValidationOneOf,
                            Resources.FieldCoordFormat,
                            "\n" + string.Join('\n', CoordFormats.Select(v => $"\"{v}\""))),
                _ => string.Empty,
            };
            return error;
        }
    }
    #endregion
}
