/*
 * Payload of ConversationSourceEvent; the constructor sets only Name, and the other properties,
 * assigned afterwards, default to null, false or zero.
 */
using System;

namespace GnssChipConversation.Model;

internal class ConversationSourceEventArgs : EventArgs
{
    public string Name { get; set; }
    public string Value { get; set; }
    public string ValueToken { get; set; }
    public bool IsCompleted { get; set; }
    public bool IsSent { get; set; }
    public bool IsNew { get; set; }
    public int QueueLength { get; set; }

    public ConversationSourceEventArgs(string name)
    {
        Name = name;
    }
}
