/*
 * Backs the main display. It exposes receiver commands, NMEA sentence periods and satellite system
 * choices, and hosts the terminal and calculation view models. The seven command properties start
 * as a command that never runs and are rebound from the connection's current conversation each
 * time its Conversation property changes. Toggling any sentence or system entry raises the joined
 * strings SelectedSentences and SelectedSystems again. IsCalculating switches which of the
 * calculation and terminal panes is shown.
 */
using GnssChipConversation;
using GnssChipConversation.Interfaces;
using GnssChipConversation.Misc;
using GnssChipTest.Misc;
using GnssChipTest.Model;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace GnssChipTest.ViewModel
{
    internal class DisplayViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Null only after the parameterless constructor; the properties that read it then yield
        /// null or an empty list.
        /// </summary>
        private readonly MainWindowViewModel _mainViewModel;

        /// <summary>
        /// Stands for a command while there is no conversation: it never executes.
        /// </summary>
        private static readonly ICommand DisabledCommand = new RelayCommand(_ => { }, _ => false);

        #endregion

        #region Properties

        /// <summary>
        /// OnConnectionPropertyChanged assigns only a conversation command or DisabledCommand here,
        /// never null.
        /// </summary>
        public ICommand? HotResetCommand
        {
            get => _hotResetCommand;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _hotResetCommand, value, () => HotResetCommand);
            }
        }
        private ICommand _hotResetCommand = DisabledCommand;

        public ICommand? WarmResetCommand
        {
            get => _warmResetCommand;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _warmResetCommand, value, () => WarmResetCommand);
            }
        }
        private ICommand _warmResetCommand = DisabledCommand;

        public ICommand? ColdResetCommand
        {
            get => _coldResetCommand;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _coldResetCommand, value, () => ColdResetCommand);
            }
        }
        private ICommand _coldResetCommand = DisabledCommand;

        public ICommand? FullResetCommand
        {
            get => _fullResetCommand;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _fullResetCommand, value, () => FullResetCommand);
            }
        }
        private ICommand _fullResetCommand = DisabledCommand;

        public ICommand? SetBaudRateCommand
        {
            get => _setBaudRateCommand;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _setBaudRateCommand, value, () => SetBaudRateCommand);
            }
        }
        private ICommand _setBaudRateCommand = DisabledCommand;

        public ICommand? SetSentencesCommand
        {
            get => _setSentencesCommand;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _setSentencesCommand, value, () => SetSentencesCommand);
            }
        }
        private ICommand _setSentencesCommand = DisabledCommand;

        public ICommand? SetSystemsCommand
        {
            get => _setSystemsCommand;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _setSystemsCommand, value, () => SetSystemsCommand);
            }
        }
        private ICommand _setSystemsCommand = DisabledCommand;

        private string? _selectedSpeed;
        public string? SelectedSpeed
        {
            get => _selectedSpeed;
            set => PropertyChanged.ChangeAndNotify(ref _selectedSpeed, value, () => SelectedSpeed);
        }

        /// <summary>
        /// Without a main model, a new empty list is returned on each read.
        /// </summary>
        public BindingList<string?> SerialSpeeds => _mainViewModel?.SerialSpeeds ?? new BindingList<string?>();

        /// <summary>
        /// Example: the default periods give "RMC:1,VTG:1,GGA:1,GSA:1,GSV:1". Entries with a period
        /// of zero or less are left out, and the result is an empty string when none is positive.
        /// </summary>
        public string? SelectedSentences => string.Join(',', _sentences
            .Where(k => k.Period > 0)
            .Select(k => $"{k.Mean}:{k.Period}"));

        /// <summary>
        /// The constructor subscribes to each entry present at construction time.
        /// </summary>
        private readonly BindingList<Sentence> _sentences = new BindingList<Sentence>()
        {
            new Sentence("GLL", 0),
            new Sentence("RMC", 1), // GPRMC - обязательное
            new Sentence("VTG", 1), // GPVTG - для определения скорости
            new Sentence("GGA", 1), // GPGGA - обязательное (высота)
            new Sentence("GSA", 1), // GPGSA - для определения режима
            new Sentence("GSV", 1), // GPGSV - отображение спутников
            new Sentence("ZDA", 0)
        };

        public BindingList<Sentence> Sentences => _sentences;

        /// <summary>
        /// Returns null, not an empty string, when no system is enabled; otherwise it joins the
        /// enabled codes with '+', so GP and GL on gives "GP+GL".
        /// </summary>
        public string? SelectedSystems
        {
            get
            {
                if (!_systems.Any(k => k.IsEnabled ?? false))
                {
                    return null;
                }
                return string.Join('+', _systems
                .Where(k => k.IsEnabled ?? false)
                .Select(k => k.Code));
            }
        }

        /// <summary>
        /// IsEnabled starts as null for every entry, so SelectedSystems is null until one is
        /// switched on.
        /// </summary>
        private readonly BindingList<System> _systems = new BindingList<System>()
        {
            new System("GP", "GPS"),
            new System("GL", "Глонасс"),
            new System("GA", "Galileo"),
        };

        public BindingList<System> Systems => _systems;

        public GnssChipState? UnitState => _mainViewModel?.UnitState;

        public GnssChipTestConfigWrapper? ConfigWrapper => _mainViewModel?.ConfigWrapper;

        public TerminalViewModel TerminalViewModel { get; init; }

        public CalculateViewModel CalculateViewModel { get; init; }

        private bool _isCalculating;
        /// <summary>
        /// ShowCalculating and ShowTerminal are derived from this value, so its setter raises both.
        /// </summary>
        public bool IsCalculating
        {
            get => _isCalculating;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _isCalculating, value, () => IsCalculating);
                OnPropertyChanged(nameof(ShowCalculating));
                OnPropertyChanged(nameof(ShowTerminal));
            }
        }

        public bool ShowCalculating => IsCalculating;

        public bool ShowTerminal => !IsCalculating;

        #endregion

        #region Constructors

        /// <summary>
        /// Design-time constructor: no connection is subscribed, the commands stay disabled and no
        /// sentence or system handlers are attached.
        /// </summary>
        public DisplayViewModel() 
        {
            TerminalViewModel = new TerminalViewModel();
            CalculateViewModel = new CalculateViewModel();
        }

        /// <summary>
        /// The main model is dereferenced directly, so it must not be null; both child view models
        /// get the same main model and follow the same connection.
        /// </summary>
        public DisplayViewModel(MainWindowViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            TerminalViewModel = new TerminalViewModel(mainViewModel);
            CalculateViewModel = new CalculateViewModel(mainViewModel);

            // The commands stay disabled until the connection raises a Conversation change; a
            // conversation that already exists at this point is not bound here.
            mainViewModel.GnssChipConnection.PropertyChanged += OnConnectionPropertyChanged;

            // Оповещаем об изменении выбранных сообщений
            foreach (Sentence sentence in Sentences)
            {
                // Any property change on a sentence, not only Period, raises SelectedSentences.
                sentence.PropertyChanged += (o, e) =>
                {
                    OnPropertyChanged(nameof(SelectedSentences));
                };
            }

            // Оповещаем об изменении выбранных систем
            foreach (System system in Systems)
            {
                system.PropertyChanged += (o, e) =>
                {
                    OnPropertyChanged(nameof(SelectedSystems));
                };
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the sender is not the main model's current
        /// connection; only Conversation changes lead to rebinding.
        /// </summary>
        private void OnConnectionPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender != _mainViewModel.GnssChipConnection)
            {
                throw new InvalidOperationException("DBG: MainViewModelChanged");
            }
            if (e.PropertyName != nameof(IGnssChipConnection.Conversation))
            {
                return;
            }
            // Привязка команд к текущей конверсации
            // Without a conversation the commands are disabled again.
            HotResetCommand = _mainViewModel.GnssChipConnection.Conversation?.HotResetCommand ?? DisabledCommand;
            WarmResetCommand = _mainViewModel.GnssChipConnection.Conversation?.WarmResetCommand ?? DisabledCommand;
            ColdResetCommand = _mainViewModel.GnssChipConnection.Conversation?.ColdResetCommand ?? DisabledCommand;
            FullResetCommand = _mainViewModel.GnssChipConnection.Conversation?.FullResetCommand ?? DisabledCommand;
            SetBaudRateCommand = _mainViewModel.GnssChipConnection.Conversation?.SetBaudRateCommand ?? DisabledCommand;
            SetSentencesCommand = _mainViewModel.GnssChipConnection.Conversation?.SetSentencesCommand ?? DisabledCommand;
            SetSystemsCommand = _mainViewModel.GnssChipConnection.Conversation?.SetSystemsCommand ?? DisabledCommand;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Uses object.Equals, so an equal value leaves the field untouched and raises nothing.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, newValue))
            {
                return false;
            }
            field = newValue;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
        #endregion

        /// <summary>
        /// One NMEA sentence type and its output period; SelectedSentences includes the type only
        /// when Period is above zero.
        /// </summary>
        public class Sentence : INotifyPropertyChanged
        {
            public string Mean { get; init; }

            private int _period;
            public int Period
            {
                get => _period;
                set 
                {
                    PropertyChanged.ChangeAndNotify(ref _period, value, () => Period);
                }
            }

            public Sentence(string mean, int period)
            {
                Mean = mean;
                Period = period;
            }

            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion
        }

        /// <summary>
        /// One satellite system choice. SelectedSystems joins Code, and FullName is for display:
        /// Code GP with Name GPS gives "GP" : GPS.
        /// </summary>
        public class System : INotifyPropertyChanged
        {
            public string Code { get; init; }
            public string Name { get; init; }

            public string FullName => $"\"{Code}\" : {Name}";

            private bool? _enabled;
            /// <summary>
            /// Three-state value: both null and false count as not selected.
            /// </summary>
            public bool? IsEnabled
            {
                get => _enabled;
                set 
                {
                    PropertyChanged.ChangeAndNotify(ref _enabled, value, () => IsEnabled);
                }
            }

            public System(string code, string name)
            {
                Code = code;
                Name = name;
            }

            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion
        }
    }
}
