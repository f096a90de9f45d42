using GnssChipTest.Misc;
using GnssChipTest.Model;
using GnssChipTest.Properties;
using Xunit;

namespace GnssChipTest.Tests;

public class SettingsTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"gnss_chip_test_{Guid.NewGuid():N}.json");
    private readonly PropertiesManager<GnssChipTestConfig> _manager;
    private readonly GnssChipTestConfigWrapper _wrapper;

    /// <summary>
    /// Joined as MainWindowViewModel.UpdateSettings joins them: change the config, then save it.
    /// </summary>
    public SettingsTests()
    {
        _manager = new PropertiesManager<GnssChipTestConfig>(_path);
        var config = _manager.LoadSettings().ApplyDefaults();
        _wrapper = new GnssChipTestConfigWrapper(config, action =>
        {
            action(config);
            _manager.SaveSettings(config);
        });
    }

    public void Dispose() => File.Delete(_path);

    [Fact]
    public void ChangeThroughTheWrapperIsSavedAndLoaded()
    {
        _wrapper.CoordFormatIndex = 2;
        _wrapper.UseKmph = true;
        _wrapper.ShowGGA = false;
        _wrapper.CalculateDepth = 50;
        _wrapper.LatitudeTrue = 330_000_000;

        var loaded = _manager.LoadSettings();
        Assert.Equal(2, loaded.CoordFormat);
        Assert.True(loaded.UseKmph);
        Assert.False(loaded.ShowGGA);
        Assert.True(loaded.ShowGLL);
        Assert.Equal(50, loaded.CalculateDepth);
        Assert.Equal(330_000_000u, loaded.CalculateItemTrue.Latitude);
    }

    [Fact]
    public void MissingFileGivesTheDefaults()
    {
        Assert.False(File.Exists(_path));
        Assert.Null(_wrapper.CoordFormatIndex);
        Assert.True(_wrapper.ShowOthers);
        Assert.Equal(100, _wrapper.CalculateDepth);
    }

    [Fact]
    public void CoordFormatIsUnsetUntilAValidIndex()
    {
        Assert.False(_wrapper.IsSet);
        Assert.Equal(new[] { nameof(GnssChipTestConfigWrapper.CoordFormat) }, _wrapper.PropertyFaults);
        Assert.Contains(Resources.FieldCoordFormat, _wrapper[nameof(GnssChipTestConfigWrapper.CoordFormat)]);

        _wrapper.CoordFormatIndex = _wrapper.CoordFormats.Count;
        Assert.False(_wrapper.IsSet);

        _wrapper.CoordFormatIndex = 0;
        Assert.True(_wrapper.IsSet);
        Assert.Empty(_wrapper.PropertyFaults);
    }
}
