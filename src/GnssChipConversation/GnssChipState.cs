/*
 * Keeps the receiver's latest reported state as bindable properties; each setter goes through
 * ChangeAndNotify on the PropertyChanged event. UpdateState copies parsed values onto properties
 * whose names match the parse result's keys, using reflection. Reset clears them, and UpdateViews
 * raises a change notification for every property. DateTime is the only stored time: Time and Date
 * read from it and write back to it. While Actuality is false, ActualityTime counts how long that
 * state has lasted.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using GnssChipConversation.Misc;

namespace GnssChipConversation;

internal class GnssChipState : INotifyPropertyChanged
{
    /// <summary>
    /// The fixed step that the DateTime setter adds to ActualityTime.
    /// </summary>
    private readonly TimeSpan   _second = new(0, 0, 1);
    private          uint?      _hardwareRevision;
    private          string     _hardwareType      = string.Empty;
    private          uint?      _firmwareVersion;
    private          bool?      _actuality;
    private          float?     _course;
    /// <summary>
    /// Latitude and longitude are kept unsigned, with their hemisphere held apart in LatitudeSign
    /// and LongitudeSign.
    /// </summary>
    private          uint?      _latitude, _longitude;
    private          double?    _altitude;
    private          float?     _speed;
    private          char?      _system, _latitudeSign, _longitudeSign, _altitudeUnit;
    private          DateTime? _time;
    private          string?    _gpsChip, _gpsChipVersion;
    private          uint?      _satellitesUsed;
    private          uint?      _satellitesUsedGP;

    public uint? FirmwareVersion
    {
        get => _firmwareVersion;
        set => PropertyChanged.ChangeAndNotify(ref _firmwareVersion, value, () => FirmwareVersion);
    }

    public uint? HardwareRevision
    {
        get => _hardwareRevision;
        set => PropertyChanged.ChangeAndNotify(ref _hardwareRevision, value, () => HardwareRevision);
    }

    public string HardwareType
    {
        get => _hardwareType;
        set => PropertyChanged.ChangeAndNotify(ref _hardwareType, value, () => HardwareType);
    }

    public float? Course
    {
        get => _course;
        set => PropertyChanged.ChangeAndNotify(ref _course, value, () => Course);
    }

    public float? Speed
    {
        get => _speed;
        set => PropertyChanged.ChangeAndNotify(ref _speed, value, () => Speed);
    }

    public char? System
    {
        get => _system;
        set => PropertyChanged.ChangeAndNotify(ref _system, value, () => System);
    }

    public double? Altitude
    {
        get => _altitude;
        set => PropertyChanged.ChangeAndNotify(ref _altitude, value, () => Altitude);
    }

    public uint? Latitude
    {
        get => _latitude;
        set => PropertyChanged.ChangeAndNotify(ref _latitude, value, () => Latitude);
    }

    public uint? Longitude
    {
        get => _longitude;
        set => PropertyChanged.ChangeAndNotify(ref _longitude, value, () => Longitude);
    }

    public char? LatitudeSign
    {
        get => _latitudeSign;
        set => PropertyChanged.ChangeAndNotify(ref _latitudeSign, value, () => LatitudeSign);
    }

    public char? LongitudeSign
    {
        get => _longitudeSign;
        set => PropertyChanged.ChangeAndNotify(ref _longitudeSign, value, () => LongitudeSign);
    }

    public char? AltitudeUnit
    {
        get => _altitudeUnit;
        set => PropertyChanged.ChangeAndNotify(ref _altitudeUnit, value, () => AltitudeUnit);
    }

    public string? GpsChip
    {
        get => _gpsChip;
        set => PropertyChanged.ChangeAndNotify(ref _gpsChip, value, () => GpsChip);
    }

    public string? GpsChipVersion
    {
        get => _gpsChipVersion;
        set => PropertyChanged.ChangeAndNotify(ref _gpsChipVersion, value, () => GpsChipVersion);
    }

    public uint? SatellitesUsed
    {
        get => _satellitesUsed;
        set => PropertyChanged.ChangeAndNotify(ref _satellitesUsed, value, () => SatellitesUsed);
    }

    public uint? SatellitesUsedGP
    {
        get => _satellitesUsedGP;
        set => PropertyChanged.ChangeAndNotify(ref _satellitesUsedGP, value, () => SatellitesUsedGP);
    }

    private uint? _satellitesUsedGL;
    public  uint? SatellitesUsedGL
    {
        get => _satellitesUsedGL;
        set => PropertyChanged.ChangeAndNotify(ref _satellitesUsedGL, value, () => SatellitesUsedGL);
    }

    private uint? _satellitesUsedGA;
    public  uint? SatellitesUsedGA
    {
        get => _satellitesUsedGA;
        set => PropertyChanged.ChangeAndNotify(ref _satellitesUsedGA, value, () => SatellitesUsedGA);
    }

    private TimeSpan? _actualityTime;
    public  TimeSpan? ActualityTime
    {
        get => _actualityTime;
        set => PropertyChanged.ChangeAndNotify(ref _actualityTime, value, () => ActualityTime);
    }

    public bool? Actuality
    {
        get => _actuality;
        set
        {
            // Only a change to false, from true or null, restarts the counter at zero; setting
            // false again keeps the running count.
            if (value == false && _actuality != false) ActualityTime = TimeSpan.Zero;
            PropertyChanged.ChangeAndNotify(ref _actuality, value, () => Actuality);
        }
    }

    public DateTime? DateTime
    {
        get => _time;
        set
        {
            // Each new, different timestamp while Actuality is false adds exactly one second,
            // whatever the real gap. For example, 12:00:00 then 12:00:05 takes ActualityTime from
            // 0 s to 1 s. Setting the same value or null adds nothing.
            if (value != null && _time != null && value != _time && ActualityTime != null && Actuality == false)
                ActualityTime += _second;
            PropertyChanged.ChangeAndNotify(ref _time, value, () => DateTime);
            // Time and Date are derived from _time, so their listeners are notified here as well.
            OnPropertyChanged(nameof(Time));
            OnPropertyChanged(nameof(Date));
        }
    }

    public  TimeOnly? Time
    {
        get
        {
            if (_time is null) return default;
            return TimeOnly.FromDateTime((DateTime)_time);
        }
        // Uses the stored date; if there is none, DateTime becomes null. A null time stands for
        // midnight.
        set => DateTime = Date?.ToDateTime(value ?? TimeOnly.MinValue);
    }

    public DateOnly? Date
    {
        get
        {
            if (_time is null) return default;
            return DateOnly.FromDateTime((DateTime)_time);
        }
        // Keeps the stored time of day, or midnight if none is set; a null date clears DateTime.
        set => DateTime = value?.ToDateTime(Time ?? TimeOnly.MinValue);
    }

    internal void Reset()
    {
        // HardwareType is a non-nullable string, so it is cleared by hand; the loop clears the
        // other writable strings and Nullable<T> properties.
        HardwareType = string.Empty;
        // This also nulls DateTime, Time, Date and ActualityTime. Setting Actuality to null this
        // way does not reset ActualityTime, since that happens only on false.
        foreach (var property in GetType().GetProperties()
                    .Where(p => p.CanWrite && (Nullable.GetUnderlyingType(p.PropertyType) != null || p.PropertyType == typeof(string)) &&
                                p.Name != nameof(HardwareType)))
            property.SetValue(this, null);
    }

    public void UpdateViews()
    {
        // Notifies every public property, including the derived Time and Date, so bindings re-read
        // the whole state.
        foreach (var property in GetType().GetProperties()) OnPropertyChanged(property.Name);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public void UpdateState(CnssChipConversation.ParseResult parseResult)
    {
        // Failed parses and parses without properties leave the state untouched.
        if (!parseResult.Success) return;

        if (parseResult.Properties is null) return;
        // Properties whose names match no key keep their values, and keys that match no property
        // are ignored. Each value must be assignable to the matched property's type, or SetValue
        // throws.
        foreach (var item in GetType().GetProperties().Join(parseResult.Properties, p => p.Name, d => d.Key,
                     (p, d) => new { Property = p, Value = d.Value }))
            item.Property.SetValue(this, item.Value);
        // System is set from the talker id only for RMC sentences, after the other properties have
        // been copied.
        if (parseResult.Mean == "RMC") System = parseResult.TalkerId;
    }
}
