/*
 * Exception types raised by the serial channel and the chip conversation layer. The four
 * conversation-specific exceptions derive from ConversationException, so one catch of the base
 * covers setting failures, timeouts, error replies and checksum mismatches. Each builds its text
 * from a Russian resource string, inserting the received value or command where the format has a
 * placeholder. The constructors taking SerializationInfo follow the standard exception
 * serialization pattern.
 */
using GnssChipConversation.Properties;

using System;
using System.Runtime.Serialization;

namespace GnssChipConversation.Exceptions;

internal class SerialChannelException : Exception
{
    public SerialChannelException() { }
    public SerialChannelException(string message) : base(message) { }
    public SerialChannelException(string message, Exception innerException) : base(message, innerException) { }
    protected SerialChannelException(SerializationInfo info, StreamingContext context) : base(info, context) { }
}

internal class ConversationException : Exception
{
    public ConversationException() { }
    public ConversationException(string message) : base(message) { }
    public ConversationException(string message, Exception innerException) : base(message, innerException) { }
    protected ConversationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
}

internal class ConversationSetException : ConversationException
{
    public ConversationSetException(string valueReceived) : base(string.Format(Resources.ConfigSetError, valueReceived))
    {
    }
    public ConversationSetException(string command, string valueReceived) : base(string.Format(Resources.ConfigNotSet, command, valueReceived))
    {
    }
}

internal class ConversationTimeoutException : ConversationException
{
    public ConversationTimeoutException() : base(Resources.ConfigTimeoutError)
    {
    }
}

internal class ConversationUnknownException : ConversationException
{
    public ConversationUnknownException(string command) : base(string.Format(Resources.ConfigUnknownError, command))
    {
    }
}

/// <summary>
/// GnssChipConnection throws this when the XOR checksum computed over a received sentence differs
/// from the hex checksum the sentence carries; it passes the whole raw line as the argument.
/// </summary>
internal class ConversationChecksumException : ConversationException
{
    public ConversationChecksumException(string command) : base(string.Format(Resources.CrcMismatchError, command))
    {
    }
}
