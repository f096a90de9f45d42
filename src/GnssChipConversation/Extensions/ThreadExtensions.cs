using System;
using System.Windows;

namespace GnssChipTest.Extensions;

internal static class ThreadExtensions
{
    /// <summary>
    /// Runs the action on the application's dispatcher: at once when already on it or when there
    /// is no application, otherwise queued, so a serial port thread never waits for the UI.
    /// </summary>
    public static void RunInUiThread(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess())
            action();
        else
            dispatcher.BeginInvoke(action);
    }
}
