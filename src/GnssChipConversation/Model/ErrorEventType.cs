namespace GnssChipConversation.Model;

/// <summary>
/// Timeout: no answer after every trial; Violation: the link failed while resending.
/// </summary>
internal enum ErrorEventType
{
    Timeout,
    Violation,
}
