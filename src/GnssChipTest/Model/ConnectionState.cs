namespace GnssChipTest.Model;

internal enum ConnectionState
{
    /// <summary>
    /// No port and speed chosen yet.
    /// </summary>
    NotSelected,
    Disconnected,
    Connected,
}
