using GnssChipConversation.Model;
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace GnssChipConversation.Interfaces;

internal interface IGnssChipConversation
{
    public string HardwareTypeName { get; }
    /// <summary>
    /// Matches the conversation's own lines; the groups "sentence" and "checksum" are read.
    /// </summary>
    public Regex ConversationSentenceRegex { get; }
    public void Detect();
    public event EventHandler<ConversationEventArgs> ConversationEvent;
    public ICommand HotResetCommand { get; }
    public ICommand WarmResetCommand { get; }
    public ICommand ColdResetCommand { get; }
    public ICommand FullResetCommand { get; }
    public ICommand SetBaudRateCommand { get; }
    public ICommand SetSentencesCommand { get; }
    public ICommand SetSystemsCommand { get; }
}
