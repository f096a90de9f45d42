using CnssChipConversation;
using System;

namespace GnssChipConversation.Interfaces;

internal interface IGnssChipConnection
{
    public IGnssChipConversation Conversation { get; }

    /// <summary>
    /// A decoded NMEA sentence with the line it was read from.
    /// </summary>
    public class NmeaEventArgs : EventArgs
    {
        public ParseResult ParseResult { get; }
        public string Line { get; }

        public NmeaEventArgs(ParseResult parseResult, string line)
        {
            ParseResult = parseResult;
            Line = line;
        }
    }
}
