/*
 * Turns the text stream of a serial channel into lines, routes each line, and works out which chip
 * dialect the receiver speaks. A line matching the current conversation's own pattern is
 * checksum-checked and passed to the conversation provider. Any other line is parsed as NMEA,
 * offered to the provider, and otherwise applied to the shared GnssChipState. Detection probes the
 * conversations in list order, and each one reports back through its Detect event. A failure or a
 * caught error moves detection to the next conversation, until one is confirmed or the list runs
 * out.
 */
using CnssChipConversation;
using GnssChipConversation.Exceptions;
using GnssChipConversation.Interfaces;
using GnssChipConversation.Model;
using GnssChipTest.Extensions;
using GnssChipTest.Interfaces;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;

namespace GnssChipConversation;

internal class GnssChipConnection : IGnssChipConnection, INotifyPropertyChanged
{
    private const string UnknownHardwareType = "Типа приёмника не определён";
    private const string StateDetecting = "Определение типа приёмника";
    private readonly List<IGnssChipConversation> _conversations;
    private readonly GnssChipState _state;
    private readonly ConversationProvider _conversationProvider;

    /// <summary>
    /// Probe cursor: -2 means no detection is running, so TryNextHardwareType ignores calls; -1
    /// means detection was just reset and index 0 is probed next; 0 or more is the conversation
    /// being probed, and it stays current once confirmed.
    /// </summary>
    private int _ixCurrentConversation = -2;
    /// <summary>
    /// Index of the confirmed conversation; -1 means none is confirmed, and Conversation returns
    /// null for any value outside the list.
    /// </summary>
    private int _ixConversation = -1;

    private IGnssChipConversation CurrentConversation
    {
        get
        {
            if (_ixCurrentConversation < 0 || _ixCurrentConversation >= _conversations.Count)
            {
                return null;
            }

            return _conversations[_ixCurrentConversation];
        }
    }

    private ISerialChannel _channel;
    public ISerialChannel Channel
    {
        private get => _channel;
        // Handlers are detached from the old channel before they are attached to the new one, so
        // events from a replaced channel stop arriving here; the provider is handed the same
        // channel.
        set
        {
            if (_channel == value)
            {
                return;
            }
            if (_channel != null)
            {
                _channel.ConnectionChanged -= _channel_OnConnectionChanged;
                _channel.DataReceived -= _channel_OnDataReceived;
                _channel.DataSent -= _channel_OnDataSent;
            }
            _channel = value;
            if (_channel != null)
            {
                _channel.ConnectionChanged += _channel_OnConnectionChanged;
                _channel.DataReceived += _channel_OnDataReceived;
                _channel.DataSent += _channel_OnDataSent;
            }
            _conversationProvider.Channel = _channel;
        }
    }

    public IGnssChipConversation Conversation
    { 
        get
        {
            if (_ixConversation < 0 || _ixConversation >= _conversations.Count)
            {
                return null;
            }

            return _conversations[_ixConversation];
        } 
    }
    private int ConversationIndex
    {
        get => _ixConversation;
        // A real change updates HardwareType and raises PropertyChanged for Conversation, the
        // public view of this index.
        set
        {
            if (_ixConversation == value)
            {
                return;
            }
            _ixConversation = value;
            if (Conversation != null)
            {
                _state.HardwareType = Conversation.HardwareTypeName;
            }
            else
            {
                _state.HardwareType = UnknownHardwareType;
            }
            OnPropertyChanged(nameof(Conversation));
        }
    }
    public GnssChipState UnitState => _state;

    private string _stringReadAcc = string.Empty;
    /// <summary>
    /// Splits a firmware string into numeric type, revision and version plus an optional
    /// letter-or-digit suffix; for example "1.2.3 X1" gives type 1, revision 2, version 3 and spec
    /// X1.
    /// </summary>
    private readonly Regex _regexFirmware = new(@"(?<type>\d+)\.(?<revision>\d+)\.(?<version>\d+)( (?<spec>[\p{L}\p{N}]+))?");

    public event EventHandler<string> ErrorOccured;
    public event EventHandler<IGnssChipConnection.NmeaEventArgs> NmeaSentenceCaught;

    public GnssChipConnection(GnssChipState state, ConversationProvider conversationProvider, ISerialChannel channel)
    {
        _state = state;
        _conversationProvider = conversationProvider;
        _conversationProvider.ErrorCaught += (_, e) => _conversationProvider_OnErrorCaught(e);

        _conversations = new List<IGnssChipConversation>
        {
            new MtkConversation(_conversationProvider),
        };

        foreach (var cv in _conversations)
        {
            cv.ConversationEvent += _conversation_OnConversationEvent;
        }

        // Set through the property after the conversation list is built, so the channel events get
        // subscribed and the provider receives the channel.
        Channel = channel;
    }

    ITerminal _terminal;

    internal void WithTerminal(ITerminal terminal)
    {
        _terminal = terminal;
    }

    private void _channel_OnConnectionChanged(object sender, bool connected)
    {
        Connected = connected;
        _state.Reset();
        _terminal?.Clear();
    }
    private void _channel_OnDataReceived(object sender, string data)
    {
        // Text arrives in arbitrary chunks, so it is accumulated and only complete lines are
        // processed; a trailing partial line waits for the next chunk.
        _stringReadAcc += data;

        int ixFirstLineEnd;
        // For the buffer "A\r\nB\r\nC", line "A" is processed and the remainder loses its CR, then
        // its LF; "B" follows, and "C" stays buffered because no terminator follows it.
        while ((ixFirstLineEnd = _stringReadAcc.IndexOfAny(new[] { '\r', '\n' })) != -1)
        {
            string line = _stringReadAcc[0..ixFirstLineEnd];

            var lineClean = line.Replace("\r", "").Replace("\n", "");
            if (lineClean != null && !string.IsNullOrWhiteSpace(lineClean))
            {
                Trace.WriteLine($"{nameof(_channel_OnDataReceived),-25}| >>>  | {lineClean}");
            }

            Match matchString;

            try
            {
                // While CurrentConversation is null, every line takes the NMEA branch.
                matchString = CurrentConversation?.ConversationSentenceRegex.Match(line);
                if (matchString != null && matchString.Success)
                {
                    // The sum is the XOR of all characters in the sentence group, compared with
                    // the checksum group read as hex; for sentence "AB", 0x41 ^ 0x42 = 0x03, so
                    // checksum "03" passes. An empty sentence makes Aggregate throw and a non-hex
                    // checksum makes Convert throw, and both end in the catch below.
                    var sum = matchString.Groups["sentence"].Value.Select(c => (int)c).Aggregate((chk, c) => chk ^ c);
                    if (sum != Convert.ToInt32(matchString.Groups["checksum"].Value, 16))
                    {
                        throw new ConversationChecksumException(line);
                    }
                    _conversationProvider.LineReceived(matchString.Groups["sentence"].Value);
                }
                else
                {
                    var nmeaSentence = NmeaParser.ParseNmea(line);

                    if (nmeaSentence != null && nmeaSentence.Success)
                    {
                        // DetectHardwareType writes a non-empty type at once, so only the first
                        // valid sentence seen with no type recorded starts detection.
                        if (string.IsNullOrWhiteSpace(_state.HardwareType))
                        {
                            DetectHardwareType();
                        }
                        // The provider gets the first claim on the sentence, and only an unclaimed
                        // sentence updates the receiver state; NmeaSentenceCaught fires for every
                        // parsed sentence either way.
                        if (!_conversationProvider.LineReceived(nmeaSentence.Sentence))
                        {
                            _state.UpdateState(nmeaSentence);
                        }

                        NmeaSentenceCaught?.Invoke(this, new IGnssChipConnection.NmeaEventArgs(nmeaSentence, line));
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown, so one bad line cannot stop the loop; the handler
                // decides whether the exception counts as a failed probe or a reported error.
                _conversationProvider_OnErrorCaught(new ErrorEventArgs { Exception = e });
            }

            // Removes the processed line, then any CRs and at most one LF, so CR, LF and CRLF
            // endings each close exactly one line.
            _stringReadAcc = _stringReadAcc[ixFirstLineEnd..].TrimStart('\r');
            if (_stringReadAcc.Length > 0 && _stringReadAcc[0] == '\n')
            {
                _stringReadAcc = _stringReadAcc[1..];
            }
        }
    }
    private void _channel_OnDataSent(object sender, string data)
    {
        Trace.WriteLine($"{nameof(_channel_OnDataSent),-25}|  <<< | {data.Replace("\r", "").Replace("\n", "")}");
    }
    public void DetectHardwareType()
    {
        // Order matters: resetting the confirmed index can set HardwareType to the unknown text,
        // so the detecting text is written after it.
        ConversationIndex = -1;
        _ixCurrentConversation = -1;
        _state.HardwareType = StateDetecting;

        TryNextHardwareType();
    }

    private void TryNextHardwareType()
    {
        if (_ixCurrentConversation < -1)
        {
            return;
        }
        // With the single conversation in the list, -1 becomes 0 and that conversation is probed;
        // if it fails, 0 becomes 1, past the end, so the cursor returns to -2 and the type is
        // marked unknown.
        if (++_ixCurrentConversation < _conversations.Count)
        {
            CurrentConversation?.Detect();
        }
        else
        {
            _ixCurrentConversation = -2;
            _state.HardwareType = UnknownHardwareType;
        }
    }

    private static string ParseString(string input)
    {
        var provider = new Microsoft.CSharp.CSharpCodeProvider();

        var parameters = new CompilerParameters
        {
            GenerateExecutable = false,
            GenerateInMemory = true
        };
        var src =
            $@"
        namespace Tmp
        {{
            public class TmpClass
            {{
                public static string GetValue()
                {{
                    return ""{input}"";
                }}
            }}
        }}";

        var result = provider.CompileAssemblyFromSource(parameters, new[] { src });
        if (result.Errors.HasErrors)
        {
            _ = MessageBox.Show(
                string.Format(Properties.Resources.ErrorParseStringCompile, input, result.Errors.Cast<CompilerError>().First(e => !e.IsWarning).ErrorText),
                "Ошибка разбора строки");
            return string.Empty;
        }
        return result.CompiledAssembly.GetType("Tmp.TmpClass")?.GetMethod("GetValue")?.Invoke(null, null) as string;
    }

    public bool Connected { get; private set; }

    public void Disconnect()
    {
        _channel?.Disconnect();
    }

    private void _conversation_OnConversationEvent(object sender, ConversationEventArgs e)
    {
        // Events from any conversation other than the one being probed or used are dropped.
        if (CurrentConversation == null || sender != CurrentConversation)
        {
            return;
        }

        switch (e.Name)
        {
            case "LineOut":
                if (!string.IsNullOrWhiteSpace( e.Value))
                {
                    _terminal?.LogLine(e.Value, true);
                }
                break;
            case "LineIn":
                if (!string.IsNullOrWhiteSpace(e.Value))
                {
                    _terminal?.LogLine(e.Value, false);
                }
                break;
            case "Detect":
                // Success is signalled by the Value "True", the string form of true; anything
                // else, null included, counts as a failed probe.
                if (e.Value == true.ToString())
                {
                    ConversationIndex = _ixCurrentConversation; // Направление успешно определено, фиксируем найденный тип
                }
                else
                {
                    TryNextHardwareType();  // Пытаемся определить другое направление
                }
                break;
        }
    }

    /// <summary>
    /// During detection an error only means the probed type did not answer, so the next type is
    /// tried and the error is not reported. Once a type is found, errors are reported.
    /// </summary>
    private void _conversationProvider_OnErrorCaught(ErrorEventArgs error)
    {
        // Once detection has run out, the cursor is -2 and CurrentConversation is null, so errors
        // are reported again although no type is confirmed; an error carrying no Exception is
        // dropped.
        if (CurrentConversation != null && Conversation == null)
        {
            TryNextHardwareType();  // Пытаемся определить другое направление 
            return;
        }
        else
        {
            if (error.Exception != null)
            {
                ErrorOccured?.Invoke(this, error.Exception.NoStackTrace().PrettifyMessages());
            }
        }
    }
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
