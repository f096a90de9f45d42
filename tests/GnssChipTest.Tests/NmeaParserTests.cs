using CnssChipConversation;
using GnssChipConversation;
using GnssChipConversation.Exceptions;
using Xunit;

namespace GnssChipTest.Tests;

public class NmeaParserTests
{
    private const string Rmc = "$GPRMC,123519,A,5540.1234,N,03730.1234,E,022.4,084.4,230324,003.1,W*60";

    [Fact]
    public void SentencesLandInTheReceiverState()
    {
        var state = new GnssChipState();
        var rmc = Rmc.ParseNmea();
        state.UpdateState(rmc);
        state.UpdateState("$GPGGA,123520,5540.1234,N,03730.1234,E,1,08,0.9,545.4,M,46.9,M,,*4C".ParseNmea());

        // The provider matches answers against the span the checksum covers.
        Assert.Equal(Rmc[1..^3], rmc.Sentence);
        Assert.Equal(new DateTime(2024, 3, 23, 12, 35, 20), state.DateTime);
        Assert.Equal(334012340u, state.Latitude);
        Assert.Equal(225012340u, state.Longitude);
        Assert.Equal('N', state.LatitudeSign);
        Assert.Equal('E', state.LongitudeSign);
        Assert.Equal(22.4f, state.Speed);
        Assert.Equal(84.4f, state.Course);
        Assert.Equal('P', state.System);
        Assert.Equal(545.4, state.Altitude);
        Assert.Equal(8u, state.SatellitesUsed);
        Assert.True(state.Actuality);

        state.UpdateState("$GNGNS,123521,5540.1234,N,03730.1234,E,AN,12,0.8,150.5,10.0,,*77".ParseNmea());
        state.UpdateState("$GLGNS,123521,,,,,,05,,,,,*52".ParseNmea());

        Assert.Equal(12u, state.SatellitesUsed);
        Assert.Equal(150.5, state.Altitude);
        Assert.Equal(5u, state.SatellitesUsedGL);
        Assert.Null(state.SatellitesUsedGP);
        Assert.Equal(new TimeOnly(12, 35, 21), state.Time);

        // A new connection starts from an empty state, the receiver's names included.
        state.GpsChip = "MT3333";
        state.Reset();
        Assert.Null(state.GpsChip);
        Assert.Null(state.Latitude);
    }

    [Fact]
    public void ChecksumMismatchThrows() =>
        Assert.Throws<ConversationChecksumException>(() => Rmc.Replace("*60", "*61").ParseNmea());

    [Fact]
    public void OtherTalkerIsNotParsed() =>
        Assert.False("$BDRMC,123519,A,5540.1234,N,03730.1234,E,022.4,084.4,230324,003.1,W*71".ParseNmea().Success);

    [Fact]
    public void MalformedFieldThrowsTheWrappingException() =>
        Assert.Throws<AggregateException>(() => "$GPRMC,123519,A,5540.1234,N,03730.1234,E,022.4,084.4,2303,003.1,W*66".ParseNmea());
}
