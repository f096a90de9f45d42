/*
 * Holds one reading (time, latitude, longitude, altitude, speed) and, when built with a reference
 * item, exposes each value's absolute difference from it. Setting a value notifies both the value
 * and its Delta property. A change on the reference is relayed as that property's name plus
 * "Delta", so rows refresh their differences whenever the reference is edited.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using GnssChipConversation.Misc;

namespace GnssChipTest.Model;

public class CalculateItem : INotifyPropertyChanged
{
    public CalculateItem() { }
    public CalculateItem(
        CalculateItem? calculateItemTrue,
        TimeOnly time,
        uint? latitude = null,
        uint? longitude = null,
        double? altitude = null,
        float? speed = null)
    {
        _calculateItemTrue = calculateItemTrue;
        Time = time;
        Latitude = latitude;
        Longitude = longitude;
        Altitude = altitude;
        Speed = speed;
        if (_calculateItemTrue is not null) {
            // The subscription makes the reference hold this item for as long as the reference
            // lives; e.g. a reference Latitude change raises LatitudeDelta here.
            _calculateItemTrue.PropertyChanged += (o, e) => OnPropertyChanged(e.PropertyName! + "Delta");
        }
    }

    private TimeOnly _time;
    [JsonIgnore]
    [DisplayName("Время")]
    public TimeOnly Time { get => _time; init => PropertyChanged.ChangeAndNotify(ref _time, value, () => Time); }
    private uint? _latitude;
    [DisplayName("Широта")]
    public uint? Latitude {
        get => _latitude;
        set {
            PropertyChanged.ChangeAndNotify(ref _latitude, value, () => Latitude);
            // Raised on every assignment because LatitudeDelta is computed and has no setter of
            // its own to notify.
            OnPropertyChanged(nameof(LatitudeDelta));
        }
    }
    private uint? _longitude;
    [DisplayName("Долгота")]
    public uint? Longitude {
        get => _longitude;
        set {
            PropertyChanged.ChangeAndNotify(ref _longitude, value, () => Longitude);
            OnPropertyChanged(nameof(LongitudeDelta));
        }
    }
    private double? _altitude;
    [DisplayName("Высота")]
    public double? Altitude {
        get => _altitude;
        set {
            PropertyChanged.ChangeAndNotify(ref _altitude, value, () => Altitude);
            OnPropertyChanged(nameof(AltitudeDelta));
        }
    }
    private float? _speed;
    [DisplayName("Скорость")]
    public float? Speed {
        get => _speed;
        set {
            PropertyChanged.ChangeAndNotify(ref _speed, value, () => Speed);
            OnPropertyChanged(nameof(SpeedDelta));
        }
    }

    [JsonIgnore]
    public uint? LatitudeDelta => Latitude is not null && _calculateItemTrue?.Latitude is not null ? (uint)Math.Abs((long)Latitude.Value - _calculateItemTrue.Latitude.Value) : null;
    [JsonIgnore]
    public uint? LongitudeDelta => Longitude is not null && _calculateItemTrue?.Longitude is not null ? (uint)Math.Abs((long)Longitude.Value - _calculateItemTrue.Longitude.Value) : null;
    [JsonIgnore]
    public double? AltitudeDelta => Altitude is not null && _calculateItemTrue?.Altitude is not null ? Math.Abs(Altitude.Value - _calculateItemTrue.Altitude.Value) : null;
    [JsonIgnore]
    public float? SpeedDelta => Speed is not null && _calculateItemTrue?.Speed is not null ? Math.Abs(Speed.Value - _calculateItemTrue.Speed.Value) : null;

    private CalculateItem? _calculateItemTrue;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? name = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public void SetValues(
        uint? latitude,
        uint? longitude,
        double? altitude,
        float? speed) {
        // Goes through the setters, so one call raises at least the four Delta notifications
        // besides the value ones.
        Latitude = latitude;
        Longitude = longitude;
        Altitude = altitude;
        Speed = speed;
    }

    /// <summary>
    /// Raises PropertyChanged for every public property, Delta ones included, to make bound views
    /// re-read everything.
    /// </summary>
    internal void UpdateViews() =>
        GetType().GetProperties().Select(p => p.Name).ToList().ForEach(OnPropertyChanged);
}
