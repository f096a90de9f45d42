using System;
using System.Collections.Generic;

namespace GnssChipTest.Extensions;

internal static class ExceptionExtensions
{
    /// <summary>
    /// A copy with the same messages, inner exceptions included, that carries no stack trace.
    /// </summary>
    public static Exception NoStackTrace(this Exception exception) =>
        new(exception.Message, exception.InnerException?.NoStackTrace());

    /// <summary>
    /// The messages of the exception and of its inner exceptions, one a line.
    /// </summary>
    public static string PrettifyMessages(this Exception exception)
    {
        var messages = new List<string>();
        for (var e = exception; e is not null; e = e.InnerException)
            messages.Add(e.Message);
        return string.Join(Environment.NewLine, messages);
    }
}
