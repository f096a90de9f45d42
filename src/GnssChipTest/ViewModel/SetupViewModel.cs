/*
 * Backs the setup view by exposing the main view model's UnitState and ConfigWrapper, and closes
 * setup by clearing IsSetupState, which brings back the view that was active before. Validation
 * for bound fields goes through the IDataErrorInfo indexer, which asks ConfigWrapper for the named
 * column. With the parameterless constructor there is no main view model, so every exposed member
 * is null and the commands stay unset.
 */
using GnssChipConversation;
using GnssChipTest.Misc;
using GnssChipTest.Model;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Input;

namespace GnssChipTest.ViewModel
{
    [SupportedOSPlatform("Windows")]
    internal class SetupViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        private readonly MainWindowViewModel? _mainViewModel;
        
        /// <summary>
        /// Закрыть окно настроек и вернуть предыдущий вид
        /// </summary>
        public ICommand CloseSetupCommand { get; init; }

        /// <summary>
        /// Переключение протокола
        /// </summary>
        public ICommand ProtocolSwitchCommand { get; init; }
        
        public GnssChipState? UnitState => _mainViewModel?.UnitState;

        /// <summary>
        /// Обёртка настроек
        /// </summary>
        public GnssChipTestConfigWrapper? ConfigWrapper => _mainViewModel?.ConfigWrapper;

        #region Дизайнеру окна

        public SetupViewModel()
        {

        }

        #endregion
        
        public SetupViewModel(MainWindowViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            CloseSetupCommand = new RelayCommand((_) =>
                {
                    if (_mainViewModel != null)
                    {
                        _mainViewModel.IsSetupState = false;
                    }
                });

            if (UnitState != null)
            {
                // Во всех полях данные обрабатываем при ините
                UnitState.PropertyChanged += (_, _) =>
                    {
                    };
            }

        }

        /// <summary>
        /// No object-level error is reported; validation is per field only.
        /// </summary>
        public string Error => string.Empty;

        /// <summary>
        /// Returns an empty string when there is no wrapper or the wrapper gives null for the
        /// column.
        /// </summary>
        public string? this[string columnName] => ConfigWrapper?[columnName] ?? string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
