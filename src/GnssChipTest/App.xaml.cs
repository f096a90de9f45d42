/*
 * Allows one running copy per install folder: the first instance creates and owns a mutex named
 * after the base directory with backslashes and colons removed, and a second instance shuts down.
 */
using System;


using System.Threading;
using System.Windows;

namespace GnssChipTest;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    private static Mutex _mutex = null;
    protected override void OnStartup(StartupEventArgs e)
    {
        _mutex = new Mutex(true, AppDomain.CurrentDomain.BaseDirectory.Replace("\\", "").Replace(":", ""), out bool ret);
        if (!ret)
        {
            Application.Current.Shutdown();
        }
        base.OnStartup(e);
    }
}
