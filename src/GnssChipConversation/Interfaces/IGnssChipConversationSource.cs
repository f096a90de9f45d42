/*
 * Contract for a sentence source bound to a serial channel. RawReceived and LineReceived have
 * default bodies that return false, so an implementer overrides only the inputs it handles.
 */
using GnssChipConversation.Model;
using System;
using System.Text.RegularExpressions;

namespace GnssChipConversation.Interfaces;

internal interface IGnssChipConversationSource
{
    public ISerialChannel Channel { set; }
    public void SendSentence(string sentence, params Regex[] answers);
    public bool RawReceived(byte[] bytes)
    {
        return false;
    }
    public bool LineReceived(string line)
    {
        return false;
    }
    public event EventHandler<ErrorEventArgs> ErrorCaught;
    public event EventHandler<ConversationSourceEventArgs> ConversationSourceEvent;
}
