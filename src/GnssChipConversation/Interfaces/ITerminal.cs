namespace GnssChipTest.Interfaces;

/// <summary>
/// The terminal that shows the lines the program sends and receives outside NMEA.
/// </summary>
internal interface ITerminal
{
    /// <param name="direction">false - received, true - sent</param>
    public void LogLine(string line, bool direction);
    public void Clear();
}
