/*
 * Parses NMEA sentences from a GNSS receiver into named values. ParseNmea matches a line against a
 * regex and checks its XOR checksum. It then hands the comma-split arguments to the parser
 * registered for the sentence type in _parsers. Each parser returns a dictionary whose values may
 * be null, and coordinates come back as integers in units of 1/100000 of an arc minute.
 * Unregistered sentence types give null Properties, and field errors inside a parser are rethrown
 * as AggregateException.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Linq;
using GnssChipConversation.Exceptions;
using System.Dynamic;

namespace CnssChipConversation
{
    /// <summary>
    /// Stateless; all shared data is the read-only parser table, number format and regex below.
    /// </summary>
    internal static class NmeaParser
    {
        /// <summary>
        /// Keyed by the three-letter sentence type; each parser takes the positional argument array
        /// and the talker character.
        /// </summary>
        private static readonly Dictionary<string, Func<string[], char, Dictionary<string, dynamic>>> _parsers = new()
        {
            { "RMC", _rmc_parser },
            { "GGA", _gga_parser },
            { "GNS", _gns_parser }
        };

        /// <summary>
        /// Forces '.' as the decimal separator so speed, HDOP and altitude parse the same under any
        /// current culture.
        /// </summary>
        private static readonly NumberFormatInfo _numberFormatInfo = new()
        {
            NumberDecimalSeparator = "."
        };

        /// <summary>
        /// The 'line' group covers everything between '$' and '*', which is exactly what the
        /// checksum covers; the pattern is not anchored at the end, so a trailing CR/LF after the
        /// checksum is ignored.
        /// </summary>
        private static readonly Regex _regexNMEA = new(@"^\$(?<line>G(?<talker_id>[PLNA])(?<mean>[A-Z]{3}),(?<args>(.*?)))\*(?<checksum>[0-9A-F]{2})");

        /// <summary>
        /// RMC: args[0] is hhmmss time (fractional seconds are dropped), args[8] is ddmmyy, and the
        /// year is taken as 2000 plus yy.
        /// </summary>
        private static Dictionary<string, dynamic> _rmc_parser(string[] args, char talkerId)
        {
            try
            {
                //$GPRMC,t.tts,A,bbbb.bbbb,с,lllll.llll,d,v.v,ttt.t,ddmmyy,x.x,m,C*pp
                if (!string.IsNullOrEmpty(args[0]))
                {
                    // Latitude "5530.1234" (ddmm.mmmm, length 9) gives (55*60+30)*100000 + 1234*10
                    // = 333012340; with five fraction digits the multiplier is 10^0. Longitude
                    // uses dddmm and one extra index.
                    return new Dictionary<string, dynamic>
                    {
                        { "Date", new DateOnly(2000 + Convert.ToInt32(args[8].Substring(4, 2)), Convert.ToInt32(args[8].Substring(2, 2)), Convert.ToInt32(args[8].Substring(0, 2))) },
                        { "Time", new TimeOnly(Convert.ToInt32(args[0].Substring(0, 2)), Convert.ToInt32(args[0].Substring(2, 2)), Convert.ToInt32(args[0].Substring(4, 2))) },
                        { "Actuality", args[1] == "A" },
                        { "LatitudeSign", string.IsNullOrEmpty(args[3]) ? null : args[3][0] },
                        { "LongitudeSign", string.IsNullOrEmpty(args[5]) ? null : args[5][0] },
                        { "Latitude", args[2].Length >= 9 ? (
                            Convert.ToUInt32(args[2].Substring(0, 2)) * 60 + Convert.ToUInt32(args[2].Substring(2, 2)))*100000 +
                            Convert.ToUInt32(args[2].Substring(5, args[2].Length - 5), _numberFormatInfo) * (uint)Math.Pow(10, 10 - args[2].Length) : null },
                        { "Longitude", args[4].Length >= 10 ? (
                            Convert.ToUInt32(args[4].Substring(0, 3)) * 60 + Convert.ToUInt32(args[4].Substring(3, 2)))*100000 +
                            Convert.ToUInt32(args[4].Substring(6, args[4].Length - 6), _numberFormatInfo) * (uint)Math.Pow(10, 11 - args[4].Length) : null },
                        { "Speed", string.IsNullOrEmpty(args[6]) ? null : (float)Convert.ToDouble(args[6], _numberFormatInfo) },
                        { "Course", string.IsNullOrEmpty(args[7]) ? null : (float)Convert.ToDouble(args[7], _numberFormatInfo) },
                    };
                }
                // A sentence with an empty time field yields an empty dictionary rather than null,
                // so the caller can tell a recognised but empty sentence from an unknown type.
                return new Dictionary<string, dynamic>();
            }
            catch (Exception ex)
            {
                // Any index, substring or conversion failure, such as a short argument list, ends
                // up here and is wrapped with the original exception as inner.
                throw new AggregateException("Нарушен формат сообщения", ex);
            }
        }

        /// <summary>
        /// GGA: args[5] is the fix quality; only the literal "0" marks the position as not actual,
        /// so an empty quality field counts as actual.
        /// </summary>
        private static Dictionary<string, dynamic> _gga_parser(string[] args, char talkerId)
        {
            try
            {
                //$GPGGA,t.tts,bbbb.bbbb,с,lllll.llll,d,q,nn,d.d,g.g,M,h.h,M,s.s,iiii*pp
                if (!string.IsNullOrEmpty(args[0]))
                {
                    // Field positions are shifted by one relative to RMC because GGA has no status
                    // field after the time.
                    return new Dictionary<string, dynamic>
                    {
                        { "Time", new TimeOnly(Convert.ToInt32(args[0].Substring(0, 2)), Convert.ToInt32(args[0].Substring(2, 2)), Convert.ToInt32(args[0].Substring(4, 2))) },
                        { "Actuality", args[5] != "0" },
                        { "LatitudeSign", string.IsNullOrEmpty(args[2]) ? null : args[2][0] },
                        { "LongitudeSign", string.IsNullOrEmpty(args[4]) ? null : args[4][0] },
                        { "Latitude", args[1].Length >= 9 ? (
                            Convert.ToUInt32(args[1].Substring(0, 2)) * 60 + Convert.ToUInt32(args[1].Substring(2, 2)))*100000 +
                            Convert.ToUInt32(args[1].Substring(5, args[1].Length - 5), _numberFormatInfo) * (uint)Math.Pow(10, 10 - args[1].Length) : null },
                        { "Longitude", args[3].Length >= 10 ? (
                            Convert.ToUInt32(args[3].Substring(0, 3)) * 60 + Convert.ToUInt32(args[3].Substring(3, 2)))*100000 +
                            Convert.ToUInt32(args[3].Substring(6, args[3].Length - 6), _numberFormatInfo) * (uint)Math.Pow(10, 11 - args[3].Length) : null },
                        { "SatellitesUsed", string.IsNullOrEmpty(args[6]) ? null : Convert.ToUInt32(args[6]) },
                        { "HDOP", string.IsNullOrEmpty(args[7]) ? null : (float)Convert.ToDouble(args[7], _numberFormatInfo) },
                        { "Altitude", string.IsNullOrEmpty(args[8]) ? null : Convert.ToDouble(args[8], _numberFormatInfo) },
                        { "AltitudeUnit", string.IsNullOrEmpty(args[9]) ? null : args[9][0] },
                    };
                }
                return new Dictionary<string, dynamic>();
            }
            catch (Exception ex)
            {
                throw new AggregateException("Нарушен формат сообщения", ex);
            }
        }

        /// <summary>
        /// GNS: a sentence with latitude, longitude, their hemisphere letters and the mode field
        /// all empty (args[1..6] covers indices 1 to 5) is treated as a per-constellation satellite
        /// count instead of a fix.
        /// </summary>
        private static Dictionary<string, dynamic> _gns_parser(string[] args, char talkerId)
        {
            try
            {
                //$GNGNS,t.tts,bbbb.bbbb,с,lllll.llll,d,RRR,b.b,a.a,z.z,a.a,x.x*pp
                if (!args[1..6].All(string.IsNullOrEmpty))
                {
                    // The mode field holds one letter per constellation; an 'A' or 'D' anywhere in
                    // it marks the fix as actual. SatellitesUsedGP/GL/GA are null here, while the
                    // else branch sets one such key.
                    return new Dictionary<string, dynamic>
                    {
                        { "Time", new TimeOnly(Convert.ToInt32(args[0].Substring(0, 2)), Convert.ToInt32(args[0].Substring(2, 2)), Convert.ToInt32(args[0].Substring(4, 2))) },
                        { "Actuality", args[5].Contains('A') || args[5].Contains('D') },
                        { "LatitudeSign", string.IsNullOrEmpty(args[2]) ? null : args[2][0] },
                        { "LongitudeSign", string.IsNullOrEmpty(args[4]) ? null : args[4][0] },
                        { "Latitude", args[1].Length >= 9 ? (
                            Convert.ToUInt32(args[1].Substring(0, 2)) * 60 + Convert.ToUInt32(args[1].Substring(2, 2)))*100000 +
                            Convert.ToUInt32(args[1].Substring(5, args[1].Length - 5), _numberFormatInfo) * (uint)Math.Pow(10, 10 - args[1].Length) : null },
                        { "Longitude", args[3].Length >= 10 ? (
                            Convert.ToUInt32(args[3].Substring(0, 3)) * 60 + Convert.ToUInt32(args[3].Substring(3, 2)))*100000 +
                            Convert.ToUInt32(args[3].Substring(6, args[3].Length - 6), _numberFormatInfo) * (uint)Math.Pow(10, 11 - args[3].Length) : null },
                        { "SatellitesUsed", string.IsNullOrEmpty(args[6]) ? null : Convert.ToUInt32(args[6]) },
                        { "SatellitesUsedGP", null },
                        { "SatellitesUsedGL", null },
                        { "SatellitesUsedGA", null },
                        { "HDOP", string.IsNullOrEmpty(args[7]) ? null : (float)Convert.ToDouble(args[7], _numberFormatInfo) },
                        { "Altitude", string.IsNullOrEmpty(args[8]) ? null : Convert.ToDouble(args[8], _numberFormatInfo) },
                        { "AltitudeUnit", 'M' },
                    };
                }
                else
                {
                    // The key is built from the talker character, e.g. talker 'L' gives
                    // "SatellitesUsedGL"; an empty count field fails Convert.ToUInt32 and is
                    // wrapped below.
                    return new Dictionary<string, dynamic>
                    {
                        { "Time", new TimeOnly(Convert.ToInt32(args[0].Substring(0, 2)), Convert.ToInt32(args[0].Substring(2, 2)), Convert.ToInt32(args[0].Substring(4, 2))) },
                        { $"SatellitesUsedG{talkerId}", Convert.ToUInt32(args[6]) }
                    };
                }
            }
            catch (Exception ex)
            {
                // Same wrapping as the other parsers, so callers catch a single exception type for
                // malformed fields.
                throw new AggregateException("Нарушен формат сообщения", ex);
            }
        }

        /// <summary>
        /// String.Split keeps empty fields, so argument indices stay positional even when values
        /// are missing; unregistered types give null.
        /// </summary>
        private static Dictionary<string, dynamic> Parse(string mean, string args, char talkerId) =>
            _parsers.TryGetValue(mean, out var parser) ? parser(args.Split(','), talkerId) : null;

        /// <summary>
        /// Only 'P', 'L' and 'N' have names; 'A', which the regex also accepts, falls through to
        /// the default label.
        /// </summary>
        public static string GetTalkerName(char talkerId) => talkerId == 'P'
                ? "GPS"
                : talkerId == 'L'
                    ? "Глонасс"
                    : talkerId == 'N'
                        ? "Совмещённая"
                        : "Не определена";

        /// <summary>
        /// Extension on string. A line that does not match returns Success false, but a matching
        /// line with a wrong checksum throws.
        /// </summary>
        public static ParseResult ParseNmea(this string line)
        {

            var message = _regexNMEA.Match(line);

            // Returning a result instead of throwing lets callers skip non-NMEA text on the stream
            // cheaply.
            if (message == null || !message.Success) return new ParseResult(Success: false);

            // XOR of every character in the 'line' group; the group always starts with 'G', so
            // Aggregate never sees an empty sequence. E.g. characters 0x47, 0x50 XOR to 0x17,
            // compared with the hex pair after '*'.
            if (message.Groups["line"].Value.Select(c => (int)c).Aggregate((chk, c) => chk ^ c) !=
                Convert.ToInt32(message.Groups["checksum"].Value, 16)) throw new ConversationChecksumException(line);

            // Success is true even when Properties is null because no parser is registered for
            // Mean.
            return new(
                Success: true,
                TalkerId: message.Groups["talker_id"].Value[0],
                Mean: message.Groups["mean"].Value,
                Args: message.Groups["args"].Value,
                Sentence: message.Groups["line"].Value,
                Properties: Parse(message.Groups["mean"].Value, message.Groups["args"].Value, message.Groups["talker_id"].Value[0])
                );
        }
    }

    /// <summary>
    /// All-default values describe a failed match; every other member is filled only on success.
    /// </summary>
    public record ParseResult(bool Success = false, char? TalkerId = null, string Mean = null, string Args = null, string Sentence = null, Dictionary<string, dynamic> Properties = null)
    {
    };
}
