/*
 * Keeps a reference to the main window view model for the startup view; the parameterless
 * constructor leaves that reference null.
 */
using GnssChipConversation;
using GnssChipConversation.Interfaces;
using GnssChipTest.Misc;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows;
using Timer = System.Timers.Timer;

namespace GnssChipTest.ViewModel
{
    [SupportedOSPlatform("Windows")]
    internal class StartupViewModel
    {
        private readonly MainWindowViewModel? _mainViewModel;

        public StartupViewModel()
        {
        }

        public StartupViewModel(MainWindowViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
        }
    }
}
