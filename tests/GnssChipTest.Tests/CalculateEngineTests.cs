using System.ComponentModel;
using GnssChipTest.Model;
using Xunit;

namespace GnssChipTest.Tests;

public class CalculateEngineTests
{
    /// <summary>
    /// At 55° (Krasovsky ellipsoid) one arc second of latitude is 30.924 m, of longitude 17.776 m.
    /// </summary>
    private const double MetresPerSecondB = 30.924;
    private const double MetresPerSecondL = 17.776;

    [Fact]
    public void FiguresAgainstTheReference()
    {
        // 55° and 37°; a unit is a hundred-thousandth of an arc minute, so 100 units are 0.6".
        var reference = new CalculateItem { Latitude = 330_000_000, Longitude = 222_000_000, Altitude = 100, Speed = 1f };
        var items = new BindingList<CalculateItem>
        {
            new(reference, new TimeOnly(12, 0, 0), 330_000_100, 222_000_000, 101, 1.5f),
            new(reference, new TimeOnly(12, 0, 1), 330_000_300, 222_000_200, 97),
        };
        var engine = new CalculateEngine(items, reference);

        Assert.Equal(1.2, engine.dB, 9);
        Assert.Equal(0.6, engine.dL, 9);
        Assert.Equal(2, engine.dH, 9);
        Assert.Equal(1.2 * MetresPerSecondB, engine.dBm, 2);
        Assert.Equal(0.6 * MetresPerSecondL, engine.dLm, 2);
        Assert.Equal(0.6 * MetresPerSecondB * Math.Sqrt(2), engine.sBm, 2);
        Assert.Equal(0.6 * MetresPerSecondL * Math.Sqrt(2), engine.sLm, 2);
        Assert.Equal(Math.Sqrt(2), engine.sH, 9);
        Assert.Equal(2 + Math.Sqrt(2), engine.pH, 9);

        // The second reading has no speed: it is left out, and one speed gives no deviation.
        Assert.Equal(0.5, engine.dV, 9);
        Assert.True(double.IsNaN(engine.sV));
        Assert.True(double.IsNaN(engine.pV));
    }
}
