/*
 * A named conversation event; GnssChipConnection handles the names LineOut, LineIn and Detect and
 * reads their Value.
 */
using System;

namespace GnssChipConversation.Model;

internal class ConversationEventArgs : EventArgs
{
    public string Name { get; set; }
    public string Value { get; set; }
    public bool IsFault { get; set; }

    public ConversationEventArgs(string name)
    {
        Name = name;
    }
}
