/*
 * Init-only error payload; GnssChipConnection reads only Exception and ignores events where it is
 * null.
 */
using System;

namespace GnssChipConversation.Model;

internal class ErrorEventArgs : EventArgs
{
    public ErrorEventType ErrorEventType { get; init; }
    public SentenceContext SentenceContext { get; init; }
    public Exception Exception { get; init; }
}
