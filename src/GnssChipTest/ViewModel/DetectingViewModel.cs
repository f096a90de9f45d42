/*
 * Provides the detecting message for the selected serial port and raises it again whenever the
 * main view model reports a new SelectedSerial.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GnssChipTest.Properties;

namespace GnssChipTest.ViewModel
{
    internal class DetectingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null after the parameterless constructor; DetectingMessage then shows &lt;NONE&gt;.
        /// </summary>
        private readonly MainWindowViewModel _mainViewModel;

        public DetectingViewModel() { }

        public DetectingViewModel(MainWindowViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;

            if (_mainViewModel is not null)
            {
                _mainViewModel.PropertyChanged += (o, e) =>
                {
                    // Only SelectedSerial changes are forwarded; other changes to the main model
                    // leave the message alone.
                    if (e.PropertyName == nameof(_mainViewModel.SelectedSerial))
                        OnPropertyChanged(nameof(DetectingMessage));
                };
            }
        }

        /// <summary>
        /// The resource format receives the port name, or &lt;NONE&gt;, as its single argument.
        /// </summary>
        public string DetectingMessage => string.Format(Resources.FormatDetecting, _mainViewModel?.SelectedSerial ?? "<NONE>");

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, newValue))
                return false;

            field = newValue;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        #endregion
    }
}
