/*
 * Drives the main window: it owns one serial channel, the logger and conversation provider built
 * on it, and the chip connection, and maps a view state to one of four views with a window title.
 * Channel connection changes feed ConnectionState, which recomputes CurrentState. Hardware type
 * changes in UnitState move between Detecting, Display and NotConnected, and IsSetupState lays the
 * setup view over the current one without losing it. Port and speed selection, restored from saved
 * settings at startup, makes connecting possible, and additions or removals in the port list can
 * connect or disconnect automatically. Settings are loaded lazily from a JSON file and saved on
 * each UpdateSettings call, with failures shown through LastErrorMessage.
 */
using GnssChipConversation;
using GnssChipConversation.Interfaces;
using GnssChipConversation.Misc;
using GnssChipTest.Extensions;
using GnssChipTest.Misc;
using GnssChipTest.Model;
using GnssChipTest.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

namespace GnssChipTest.ViewModel
{
    [SupportedOSPlatform("Windows")]
    internal class MainWindowViewModel : INotifyPropertyChanged
    {
        private string _lastErrorMessage = string.Empty;
        /// <summary>
        /// Starts at the enum's default value and stays there until both a port and a speed are
        /// chosen; in that state the connect command does nothing.
        /// </summary>
        private ConnectionState _connectionState;
        private string _selectedSerial = string.Empty;
        private string _selectedSpeed = string.Empty;
        /// <summary>
        /// The underlying view state, kept apart from IsSetupState so the setup view can be opened
        /// and closed without losing it.
        /// </summary>
        private ViewState _currentState;
        private bool _isSetupState;
        private GnssChipTestConfig _config;
        private GnssChipTestConfigWrapper _configWrapper;
        /// <summary>
        /// Config is read from this file on first access, completed with defaults and cached;
        /// UpdateSettings writes the whole object back to it.
        /// </summary>
        private readonly PropertiesManager<GnssChipTestConfig> _propertiesManager = new("gnss_chip_test.json");
        private readonly ISerialChannel _channel;
        private readonly GnssChipLogger _logger;
        private readonly ConversationProvider _conversationProvider;

        /// <summary>
        /// Filled at the end of the constructor with one entry per ViewState value, so CurrentView
        /// and CurrentTitle find every state once construction is done.
        /// </summary>
        private readonly Dictionary<ViewState, (string, UserControl)> _views; // Possible views and their titles

        public ICommand ConnectCommand { get; init; }
        public ICommand SettingsCommand { get; init; }
        public ICommand CloseErrorCommand { get; init; }

        public ConnectionState ConnectionState
        {
            get => _connectionState;
            set
            {
                if (_connectionState == value)
                {
                    return; // Для подавления повторного срабатывания событий
                }

                // Сохраняем состояние
                _connectionState = value;
                OnPropertyChanged(nameof(ConnectionState));

                // Пересчитываем текущее состояние
                CurrentState = _connectionState == ConnectionState.Disconnected
                    ? ViewState.NotConnected
                    : ViewState.Detecting;

                // Only a successful connection stores the port and speed, so the constructor later
                // restores a pair that actually connected.
                if (_connectionState == ConnectionState.Connected)
                {
                    // Попробуем сохранить последнее соединение, если оно успешно
                    UpdateSettings((c) =>
                    {
                        c.LastSerialUsed = SelectedSerial;
                        c.LastSpeedUsed = SelectedSpeed;
                    });
                }
            }
        }

        [SupportedOSPlatform("Windows")]
        public static BindingList<string> SerialNames => SerialEnumerator.Instance.SerialNames;
        /// <summary>
        /// Speeds are kept as strings and passed unchanged to the channel's Connect together with
        /// the port name.
        /// </summary>
        public BindingList<string> SerialSpeeds { get; } = new()
                                                               {
                                                                   "2400",
                                                                   "4800",
                                                                   "9600",
                                                                   "19200",
                                                                   "28800",
                                                                   "38400",
                                                                   "57600",
                                                                   "115200",
                                                               };

        public string SelectedSerial
        {
            get => _selectedSerial;
            set
            {
                if (_selectedSerial == value)
                {
                    return; // Для подавления повторного срабатывания событий
                }

                _selectedSerial = value;
                OnPropertyChanged(nameof(SelectedSerial));
                CheckConnectionAvailability();
            }
        }

        public string SelectedSpeed
        {
            get => _selectedSpeed;
            set
            {
                if (_selectedSpeed == value)
                {
                    return; // Для подавления повторного срабатывания событий
                }

                _selectedSpeed = value;
                OnPropertyChanged(nameof(SelectedSpeed));
                CheckConnectionAvailability();
            }
        }

        /// <summary>
        /// Runs after each port or speed change. Once both are non-blank it sets ConnectionState to
        /// Disconnected, which shows the NotConnected view and lets ConnectExecuted open the
        /// channel. Example: choosing a port first leaves the default state; choosing 9600 next
        /// switches to Disconnected.
        /// </summary>
        private void CheckConnectionAvailability()
        {
            if (!string.IsNullOrWhiteSpace(_selectedSerial) && !string.IsNullOrWhiteSpace(_selectedSpeed))
            {
                ConnectionState = ConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Throws only if CurrentState has no entry in _views.
        /// </summary>
        public UserControl CurrentView => _views.TryGetValue(CurrentState, out var view)
                                              ? view.Item2
                                              : throw new InvalidOperationException();

        /// <summary>
        /// In the Display state the title is the detected hardware type when one is known;
        /// otherwise it is the resource title stored for the state.
        /// </summary>
        public string CurrentTitle => _views.TryGetValue(CurrentState, out var view)
                                          ? (CurrentState is ViewState.Display && !string.IsNullOrWhiteSpace(UnitState.HardwareType)
                                                 ? UnitState.HardwareType
                                                 : view.Item1)
                                          : throw new InvalidOperationException();

        public string LastErrorMessage
        {
            get => _lastErrorMessage;
            set
            {
                _lastErrorMessage = value;
                OnPropertyChanged(nameof(LastErrorMessage));
            }
        }

        /// <summary>
        /// Текущее отображаемое состояние. !Не разворачивать и разворачивать
        /// обратно без использования <see cref="IsSetupState"/>!
        /// </summary>
        internal ViewState CurrentState
        {
            // While setup is active the getter reports Setup, whatever state is stored.
            get => IsSetupState ? ViewState.Setup : _currentState;
            set
            {
                // Every state change clears any error currently shown.
                LastErrorMessage = string.Empty;
                // Setup is never stored, so closing setup returns to the last real state; setup is
                // entered only through IsSetupState.
                if (value != ViewState.Setup)
                {
                    _currentState = value;
                }

                OnPropertyChanged(nameof(CurrentState));
                // CurrentView and CurrentTitle are derived from CurrentState, so they are
                // announced together with it.
                OnPropertyChanged(nameof(CurrentView));
                OnPropertyChanged(nameof(CurrentTitle));
            }
        }

        /// <summary>
        /// Настройка программы
        /// </summary>
        internal bool IsSetupState
        {
            get => _isSetupState;
            set
            {
                _isSetupState = value;
                if (value)
                {
                    // Это должно перерисовать всё
                    ConfigWrapper.ForceCheck();
                }

                OnPropertyChanged(nameof(IsSetupState));
                OnPropertyChanged(nameof(CurrentState));
                OnPropertyChanged(nameof(CurrentView));
                OnPropertyChanged(nameof(CurrentTitle));

                UnitState.UpdateViews();
            }
        }

        /// <summary>
        /// Непосредственное соединение с пей
        /// </summary>
        public GnssChipConnection GnssChipConnection { get; init; }

        /// <summary>
        /// Параметры пользователя
        /// </summary>
        public GnssChipTestConfig Config => _config ??= _propertiesManager.LoadSettings().ApplyDefaults();

        /// <summary>
        /// Created on first use around Config, with UpdateSettings passed in; that method applies
        /// an action to Config and saves it.
        /// </summary>
        public GnssChipTestConfigWrapper ConfigWrapper =>
            _configWrapper ??= new GnssChipTestConfigWrapper(Config, UpdateSettings);

        public static string MainTitle
        {
            get
            {
                var ver = FileVersionInfo.GetVersionInfo(Environment.GetCommandLineArgs()[0]);
                return ver is null || string.IsNullOrWhiteSpace(ver.ProductName)
                           ? Properties.Resources.MainTitle
                           : $"{ver.ProductName} - {ver.FileDescription}. Версия: {ver.ProductMajorPart}.{ver.ProductMinorPart} ({ver.FileMajorPart}.{ver.FileMinorPart}.{ver.FileBuildPart}.{ver.FilePrivatePart})";
            }
        }

        public GnssChipState UnitState { get; } = new();

        [SupportedOSPlatform("Windows")]
        public MainWindowViewModel()
        {
            // Регистрация кодовых таблиц для корректной работы с кодировками программно
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // One channel instance is shared by the logger, the conversation provider and the chip
            // connection, and this class connects and disconnects through it.
            _channel = new SerialChannel();
            _logger = new GnssChipLogger(_channel);
            _conversationProvider = new ConversationProvider(_channel);
            GnssChipConnection = new GnssChipConnection(UnitState, _conversationProvider, _channel);

            // The channel reports connection as a bool: true maps to Connected and false to
            // Disconnected, which drives the view state through the ConnectionState setter.
            _channel.ConnectionChanged += (_, cs) =>
                {
                    ConnectionState = cs ? ConnectionState.Connected : ConnectionState.Disconnected;
                };

            UnitState.PropertyChanged += _unitState_PropertyChanged;

            GnssChipConnection.ErrorOccured += _connection_ErrorOccured;
            // ConnectExecuted picks between connecting and disconnecting from the current
            // ConnectionState.
            ConnectCommand = new RelayCommand(_ => { ConnectExecuted(); });
            SettingsCommand = new RelayCommand(_ =>
                {
                    // Toggles the setup overlay on and off.
                    IsSetupState = !IsSetupState;
                });
            CloseErrorCommand = new RelayCommand(_ =>
                {
                    LastErrorMessage = string.Empty;
                });

            // Если были сохранены настройки последнего подключения, то выставим их тут
            if (Config.LastSerialUsed is { } ls)
            {
                // Any exception while restoring the saved port is swallowed so construction
                // continues.
                try
                {
                    // Сначала серийник, чтобы сработало событие и по порту атоматически установилась скорость
                    SelectedSerial = ls;
                }
                catch
                {
                    // ignored
                }
            }
            // The speed is restored after the port; once both are non-blank,
            // CheckConnectionAvailability moves the state to Disconnected.
            if (Config.LastSpeedUsed is { } lsp)
            {
                try
                {
                    SelectedSpeed = lsp;
                }
                catch
                {
                    // ignored
                }
            }

            // Подпишемся на событие пропадания порта, чтобы переключить сотояние и отключиться
            SerialNames.ListChanged += SerialNames_ListChanged;

            // Whenever IsSet changes, the handler shows or clears a message about missing
            // settings.
            ConfigWrapper.PropertyChanged += _configWrapper_PropertyChanged;

            // Сформируем возможные виды и подходящие заголовки окна
            _views = new Dictionary<ViewState, (string, UserControl)>
                     {
                         {
                             ViewState.NotConnected,
                             (
                                 Properties.Resources.TitleNotConnected,
                                 new StartupView { DataContext = new StartupViewModel(this) })
                         },
                         {
                             ViewState.Detecting,
                             (
                                 Properties.Resources.TitleDetecting,
                                 new DetectingView { DataContext = new DetectingViewModel(this) }
                             )
                         },
                         {
                             ViewState.Display,
                             (
                                 Properties.Resources.TitleDisplay,
                                 new DisplayView { DataContext = new DisplayViewModel(this) })
                         },
                         {
                             ViewState.Setup,
                             (
                                 Properties.Resources.TitleSetup,
                                 new SetupView { DataContext = new SetupViewModel(this) })
                         },
                     };

            // Если настройки отсутствуют, то включим режим первоначальной настройки
            if (!ConfigWrapper.IsSet)
            {
                IsSetupState = true;
            }
        }

        private void _configWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSet changes matter. The message lists each faulty property by its resource
            // "Field" plus the name, or by the raw name if no such resource exists, quoted and
            // comma-separated; for example, faults X and Y without resources give "X", "Y".
            if (e.PropertyName == nameof(GnssChipTestConfigWrapper.IsSet))
            {
                LastErrorMessage = ConfigWrapper.IsSet
                                       ? string.Empty
                                       : string.Format(Properties.Resources.FormatPropsUnset,
                                                       string.Join(
                                                           ", ",
                                                           ConfigWrapper.PropertyFaults.Select(p =>
                                                                   $"\"{Properties.Resources.ResourceManager.GetString("Field" + p) ?? p}\"")));
            }
        }

        #region Реакция на действия в UI

        [SupportedOSPlatform("Windows")]
        private void ConnectExecuted()
        {
            try
            {
                switch (ConnectionState)
                {
                    // The enum's default value means no port and speed pair is complete yet, so
                    // nothing is done; Disconnected opens the channel, and any other state closes
                    // it.
                    case default(ConnectionState):
                        break;
                    case ConnectionState.Disconnected:
                        _channel.Connect(SelectedSerial, SelectedSpeed);
                        break;
                    default:
                        _channel.Disconnect();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Connect or disconnect failures are shown as a message without a stack trace
                // instead of being thrown.
                LastErrorMessage = ex.NoStackTrace().PrettifyMessages();
            }
        }

        #region События модели

        private void _unitState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A non-blank hardware type shows Display; a cleared one falls back to Detecting while
            // the channel is connected, and to NotConnected otherwise.
            if (e.PropertyName == nameof(GnssChipState.HardwareType))
            {
                // Тип оборудования установлен
                CurrentState = !string.IsNullOrWhiteSpace(UnitState.HardwareType)
                                   ? ViewState.Display
                                   : (_channel?.IsConnected ?? false ? ViewState.Detecting : ViewState.NotConnected);
            }
        }

        #endregion

        /// <summary>
        /// Обработка ошибок соединения с микросхемой
        /// </summary>
        private void _connection_ErrorOccured(object sender, string e)
        {
            // Checks the stored state, not CurrentState, so errors during detection still
            // disconnect while the setup view is shown.
            if (_currentState is ViewState.Detecting)
            {
                // Если вдруг пошли ошибки при запросе типа приёмника, то отключимся
                _channel.Disconnect();
            }

            // Set after the disconnect, because a state change through CurrentState clears
            // LastErrorMessage.
            LastErrorMessage = e;
        }

        /// <summary>
        /// Обработка добавления или удаления портов
        /// </summary>
        [SupportedOSPlatform("Windows")]
        private void SerialNames_ListChanged(object sender, ListChangedEventArgs e)
        {
            // A new port is only picked up while NotConnected. Selecting it runs
            // CheckConnectionAvailability, and ConnectExecuted connects only if a speed is also
            // chosen; with a blank speed the state stays at its default value and nothing happens.
            if (CurrentState is ViewState.NotConnected && e.ListChangedType == ListChangedType.ItemAdded)
            {
                // Автоматически подключимся к добавленному порту - как будто бы пользователь его выбрал
                try
                {
                    SelectedSerial = SerialNames[e.NewIndex];
                    ConnectExecuted();
                }
                catch
                {
                    // ignored
                }
            }
            else if (CurrentState is not ViewState.NotConnected && e.ListChangedType == ListChangedType.ItemDeleted)
            {
                // Надо проверить, что удалился порт, с которым выполняется подключение
                if (!SerialNames.Contains(SelectedSerial))
                {
                    // Выполняется подключение с удалённым портом - отключим всё
                    _channel.Disconnect();
                }
            }
        }

        #endregion

        /// <summary>
        /// Обновить и сохранить настройки
        /// </summary>
        /// <param name="action">Действие, которое нужно выполнить с настройками</param>
        internal void UpdateSettings(Action<GnssChipTestConfig> action)
        {
            try
            {
                // Changes are applied to the cached Config instance and the whole object is saved;
                // exceptions from the action or from saving become an error message instead of
                // propagating.
                var c = Config;
                action.Invoke(c);
                _propertiesManager.SaveSettings(c);
            }
            catch (Exception e)
            {
                LastErrorMessage =
                    string.Format(Properties.Resources.FormatSettingsSaveError, e.NoStackTrace().PrettifyMessages());
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Only NotConnected, Detecting and Display are stored in _currentState; Setup is reported
        /// only while IsSetupState is true.
        /// </summary>
        public enum ViewState
        {
            NotConnected,
            Detecting,
            Display,
            Setup,
        }
    }
}
