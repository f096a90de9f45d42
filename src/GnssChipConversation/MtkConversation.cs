using GnssChipConversation.Exceptions;
using GnssChipConversation.Interfaces;
using GnssChipConversation.Model;
using GnssChipTest.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace GnssChipConversation;

/// <summary>
/// The MediaTek receiver, spoken to by its PMTK sentences. Sentences go to the source without '$'
/// and checksum; the source frames them and matches the answers.
/// </summary>
internal class MtkConversation : IGnssChipConversation
{
    /// <summary>
    /// PMTK001 flag of a command carried out; 0 invalid, 1 unsupported, 2 failed.
    /// </summary>
    private const string AckSuccess = "3";

    /// <summary>
    /// The positions of the PMTK314 period fields; the other fields are always 0.
    /// </summary>
    private static readonly Dictionary<string, int> SentenceFields = new()
    {
        { "GLL", 0 }, { "RMC", 1 }, { "VTG", 2 }, { "GGA", 3 }, { "GSA", 4 }, { "GSV", 5 }, { "ZDA", 17 },
    };
    private const int SentenceFieldsCount = 19;

    /// <summary>
    /// The PMTK353 system fields by position; the last two are always 0.
    /// </summary>
    private static readonly string[] SystemFields = { "GP", "GL", "GA" };

    /// <summary>
    /// "token" is the whole answer, "value" its result.
    /// </summary>
    private static readonly Regex FirmwareAnswer = new(@"^(?<token>PMTK705,(?<value>.*))$");

    private readonly IGnssChipConversationSource _source;

    public string HardwareTypeName => "Приёмник MTK";

    public Regex ConversationSentenceRegex { get; } = new(@"^\$(?<sentence>PMTK[^*]*)\*(?<checksum>[0-9A-F]{2})");

    public event EventHandler<ConversationEventArgs> ConversationEvent;

    public ICommand HotResetCommand { get; }
    public ICommand WarmResetCommand { get; }
    public ICommand ColdResetCommand { get; }
    public ICommand FullResetCommand { get; }
    public ICommand SetBaudRateCommand { get; }
    public ICommand SetSentencesCommand { get; }
    public ICommand SetSystemsCommand { get; }

    public MtkConversation(IGnssChipConversationSource source)
    {
        _source = source;
        _source.ConversationSourceEvent += _source_OnConversationSourceEvent;

        // The receiver does not acknowledge restarts and speed changes.
        HotResetCommand = new RelayCommand(_ => _source.SendSentence("PMTK101"));
        WarmResetCommand = new RelayCommand(_ => _source.SendSentence("PMTK102"));
        ColdResetCommand = new RelayCommand(_ => _source.SendSentence("PMTK103"));
        FullResetCommand = new RelayCommand(_ => _source.SendSentence("PMTK104"));
        SetBaudRateCommand = new RelayCommand(speed => _source.SendSentence($"PMTK251,{speed}"), speed => speed is not null);
        SetSentencesCommand = new RelayCommand(sentences => SetSentences(sentences as string ?? string.Empty));
        SetSystemsCommand = new RelayCommand(systems => SetSystems((string)systems), systems => systems is not null);
    }

    public void Detect() => _source.SendSentence("PMTK605", FirmwareAnswer);

    /// <summary>
    /// "RMC:1,GGA:1" sets the period of each named sentence; unnamed ones are switched off.
    /// </summary>
    private void SetSentences(string sentences)
    {
        var periods = Enumerable.Repeat("0", SentenceFieldsCount).ToArray();
        foreach (var pair in sentences.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split(':')))
        {
            if (SentenceFields.TryGetValue(pair[0], out var ix))
                periods[ix] = pair[1];
        }
        _source.SendSentence($"PMTK314,{string.Join(',', periods)}", AckAnswer(314));
    }

    /// <summary>
    /// "GP+GL" switches GPS and GLONASS on and the rest off.
    /// </summary>
    private void SetSystems(string systems)
    {
        var enabled = systems.Split('+');
        var flags = SystemFields.Select(s => enabled.Contains(s) ? "1" : "0").Append("0").Append("0");
        _source.SendSentence($"PMTK353,{string.Join(',', flags)}", AckAnswer(353));
    }

    private static Regex AckAnswer(int command) => new($@"^(?<token>PMTK001,{command},(?<value>\d))");

    private void _source_OnConversationSourceEvent(object sender, ConversationSourceEventArgs e)
    {
        if (e.IsSent)
        {
            ConversationEvent?.Invoke(this, new ConversationEventArgs("LineOut") { Value = e.Name });
            return;
        }
        // Answers come with the sentence context as the sender.
        if (sender is not SentenceContext || e.ValueToken is null)
            return;

        ConversationEvent?.Invoke(this, new ConversationEventArgs("LineIn") { Value = e.ValueToken });
        if (e.Name == "PMTK605")
            ConversationEvent?.Invoke(this, new ConversationEventArgs("Detect") { Value = true.ToString() });
        else if (e.Value != AckSuccess)
            throw new ConversationSetException(e.ValueToken);
    }
}
