/*
 * Gathers receiver readings into a list of time-stamped items and shows the statistics computed
 * over them. Each NMEA sentence carrying a Time value is handled on the UI thread: the item for
 * that second is found or, while collecting, added, and any latitude, longitude, altitude or speed
 * in the sentence is written into it. CalculateEngine works over the same list and reference item,
 * and every change it reports is reformatted into the result strings. Edits to the reference item
 * are copied into the config, and collecting stops once the item count reaches the configured
 * depth.
 */
using CnssChipConversation;
using GnssChipConversation;
using GnssChipConversation.Interfaces;
using GnssChipConversation.Misc;
using GnssChipTest.Extensions;
using GnssChipTest.Misc;
using GnssChipTest.Model;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using static GnssChipConversation.Interfaces.IGnssChipConnection;

namespace GnssChipTest.ViewModel
{
    internal class CalculateViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Null when the parameterless constructor is used or a null main model is passed; the
        /// properties that read it then yield null.
        /// </summary>
        private readonly MainWindowViewModel? _mainViewModel;
        /// <summary>
        /// Built over this class's own CalculateItems and CalculateItemTrue, so items added or
        /// changed here are what it works on.
        /// </summary>
        private readonly CalculateEngine _calculateEngine;

        #endregion

        #region Properties

        public GnssChipTestConfigWrapper? ConfigWrapper => _mainViewModel?.ConfigWrapper;

        /// <summary>
        /// Items are added only by SetCalculateItemValues and removed only by ResetCommand, with at
        /// most one item per distinct Time value.
        /// </summary>
        public BindingList<CalculateItem> CalculateItems { get; init; } = new BindingList<CalculateItem>();

        /// <summary>
        /// Every collected item is created with this reference; its changes are mirrored into the
        /// config by a handler set up in the constructor.
        /// </summary>
        public CalculateItem CalculateItemTrue { get; init; } = new CalculateItem();

        public int CalculateItemsCount => CalculateItems.Count;

        /// <summary>
        /// Greater-or-equal, so a depth lowered below the count also ends the collection. With no
        /// config the right side is null, so it is never true.
        /// </summary>
        public bool IsReady => CalculateItemsCount >= ConfigWrapper?.CalculateDepth;

        /// <summary>
        /// True when any of the three final result strings has visible text; it has no field, so
        /// each of their setters raises it.
        /// </summary>
        public bool HasResults => !string.IsNullOrWhiteSpace(_planResults)
            || !string.IsNullOrWhiteSpace(_altitudeResults) 
            || !string.IsNullOrWhiteSpace(_speedResults);

        private bool _isRunning = false;
        /// <summary>
        /// This class only sets it to false, when IsReady becomes true; while it is false,
        /// sentences for new seconds are ignored, but items that already exist still get updated.
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _isRunning, value, () => IsRunning);
                // InfoMessage depends on IsRunning, so it is raised as well.
                OnPropertyChanged(nameof(InfoMessage));
            }
        }

        /// <summary>
        /// The intermediate texts are rebuilt by the engine handler in the constructor and emptied
        /// by ResetCommand.
        /// </summary>
        private string _latitudeInterResults = string.Empty;
        public string LatitudeInterResults
        {
            get => _latitudeInterResults;
            set => SetProperty(ref _latitudeInterResults, value);
        }

        private string _longitudeInterResults = string.Empty;
        public string LongitudeInterResults
        {
            get => _longitudeInterResults;
            set => SetProperty(ref _longitudeInterResults, value);
        }

        private string _altitudeInterResults = string.Empty;
        public string AltitudeInterResults
        {
            get => _altitudeInterResults;
            set => SetProperty(ref _altitudeInterResults, value);
        }

        private string _speedInterResults = string.Empty;
        public string SpeedInterResults
        {
            get => _speedInterResults;
            set => SetProperty(ref _speedInterResults, value);
        }

        /// <summary>
        /// SetProperty raises PlanResults only on an actual change, but HasResults is raised on
        /// every assignment.
        /// </summary>
        private string _planResults = string.Empty;
        public string PlanResults
        {
            get => _planResults;
            set
            {
                SetProperty(ref _planResults, value);
                OnPropertyChanged(nameof(HasResults));
            }
        }

        private string _altitudeResults = string.Empty;
        public string AltitudeResults
        {
            get => _altitudeResults;
            set
            {
                SetProperty(ref _altitudeResults, value);
                OnPropertyChanged(nameof(HasResults));
            }
        }

        private string? _speedResults = string.Empty;
        public string? SpeedResults
        {
            get => _speedResults;
            set
            {
                SetProperty(ref _speedResults, value);
                OnPropertyChanged(nameof(HasResults));
            }
        }

        /// <summary>
        /// Clears the items and every result text on the UI thread; it can run only when collection
        /// is finished or paused.
        /// </summary>
        public ICommand ResetCommand { get; }
        
        public ICommand CopyRealToTrueCommand { get; }
        
        public ICommand PopulateFirstTrueCommand { get; }

        /// <summary>
        /// Finished wins over running, and running wins over paused. Example: with a depth of 50,
        /// 12 items and collection running, it reads "Собрано 12 из 50"; without a config the shown
        /// depth falls back to 100.
        /// </summary>
        public string InfoMessage
        {
            get => IsReady ? "Сбор данных завершён"
                : IsRunning ? $"Собрано {CalculateItemsCount} из {ConfigWrapper?.CalculateDepth ?? 100}"
                : "Сбор данных приостановлен";
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Design-time constructor: no config, no connection and no commands, so the command
        /// properties stay null.
        /// </summary>
        public CalculateViewModel()
        {
            _calculateEngine = new CalculateEngine(CalculateItems, CalculateItemTrue);
        }
        /// <summary>
        /// Reference values are loaded from the config before the PropertyChanged handler on
        /// CalculateItemTrue is attached, so that first load does not go through the write-back
        /// handler.
        /// </summary>
        public CalculateViewModel(MainWindowViewModel mainViewModel)
        {
            _calculateEngine = new CalculateEngine(CalculateItems, CalculateItemTrue);

            // With a null main model only the engine exists; no events are subscribed, no commands
            // are created and no reference values are loaded.
            if (mainViewModel is null)
                return;

            _mainViewModel = mainViewModel;
            // The handler moves to the UI thread before touching CalculateItems, which the view is
            // bound to.
            _mainViewModel.GnssChipConnection.NmeaSentenceCaught += GnssChipConnection_NmeaSentenceCaught;

            // Обновляем отображение измерений при изменении конфигурации
            _mainViewModel.ConfigWrapper.PropertyChanged += (o, e) =>
            {
                // Any config property change, whatever its name, makes every item refresh its
                // views.
                ThreadExtensions.RunInUiThread(() =>
                {
                    foreach (var calculateItem in CalculateItems)
                    {
                        calculateItem.UpdateViews();
                    }
                });
            };

            // Заполняем эталонные значения из конфигурации
            CalculateItemTrue.SetValues(ConfigWrapper?.LatitudeTrue, ConfigWrapper?.LongitudeTrue, ConfigWrapper?.AltitudeTrue, ConfigWrapper?.SpeedTrue);
            // Example: a change to Latitude looks up LatitudeTrue on the config and stores
            // CalculateItemTrue.Latitude there; a name with no matching "True" property is ignored
            // because info is null.
            CalculateItemTrue.PropertyChanged += (o, e) =>
            {
                // A null name means the whole object changed; there is no single config property
                // to copy then, so it is skipped.
                if (e.PropertyName is null)
                    return;

                // Переносим изменённое эталонное значение в одноимённое свойство конфигурации
                PropertyInfo? info = ConfigWrapper?.GetType().GetProperty(e.PropertyName + "True");
                info?.SetValue(ConfigWrapper, CalculateItemTrue.GetType().GetProperty(e.PropertyName)?.GetValue(o));
            };

            // Count-based properties have no setters, so every add, removal or clear of the list
            // raises them again.
            CalculateItems.ListChanged += (o, e) =>
            {
                OnPropertyChanged(nameof(IsReady));
                OnPropertyChanged(nameof(CalculateItemsCount));
                OnPropertyChanged(nameof(InfoMessage));
            };

            // Every engine property change rebuilds all seven strings from the engine's current
            // values, whichever value changed; differences get five decimals, the σ values and the
            // Π values ten.
            _calculateEngine.PropertyChanged += (o, e) =>
            {
                LatitudeInterResults = $"dB = {_calculateEngine.dB:0.00000}\"{Environment.NewLine}"
                    + $"dB(м) = {_calculateEngine.dBm:0.00000} м.{Environment.NewLine}"
                    + $"σB(м) = {_calculateEngine.sBm:0.0000000000} м.";

                LongitudeInterResults = $"dL = {_calculateEngine.dL:0.00000}\"{Environment.NewLine}"
                    + $"dL(м) = {_calculateEngine.dLm:0.00000} м.{Environment.NewLine}"
                    + $"σL(м) = {_calculateEngine.sLm:0.0000000000} м.";

                AltitudeInterResults = $"dH(м) = {_calculateEngine.dH:0.00000} м.{Environment.NewLine}"
                    + $"σH(м) = {_calculateEngine.sH:0.0000000000} м.";

                SpeedInterResults = $"dV = {_calculateEngine.dV:0.00000}{Environment.NewLine}"
                    + $"σH(м) = {_calculateEngine.sV:0.0000000000}";

                PlanResults = $"Π(план) = ±{_calculateEngine.pC:0.0000000000} м.";

                AltitudeResults = $"ΠH = ±{_calculateEngine.pH:0.0000000000} м.";

                SpeedResults = $"ΠV = ±{_calculateEngine.pV:0.0000000000}";
            };

            // CanExecute allows a reset only once collection is finished or while it is paused, so
            // a running collection cannot be cleared partway through.
            ResetCommand = new RelayCommand(_ => ThreadExtensions.RunInUiThread(() =>
            {
                CalculateItems.Clear();
                LatitudeInterResults = string.Empty;
                PlanResults = string.Empty;
                LongitudeInterResults = string.Empty;
                AltitudeInterResults = string.Empty;
                AltitudeResults = string.Empty;
                SpeedInterResults = string.Empty;
                SpeedResults = string.Empty;
            }), _ => IsReady || !IsRunning);

            // The reference takes the receiver's current values, or those of the first collected
            // item; its PropertyChanged above writes them into the config.
            CopyRealToTrueCommand = new RelayCommand(_ => CalculateItemTrue.SetValues(
                _mainViewModel.UnitState.Latitude,
                _mainViewModel.UnitState.Longitude,
                _mainViewModel.UnitState.Altitude,
                _mainViewModel.UnitState.Speed));
            // Enabled only when the list has at least one item, so CalculateItems[0] exists when
            // it runs; it copies the first collected reading into the reference.
            PopulateFirstTrueCommand = new RelayCommand(_ => CalculateItemTrue.SetValues(
                CalculateItems[0].Latitude,
                CalculateItems[0].Longitude,
                CalculateItems[0].Altitude,
                CalculateItems[0].Speed), _ => CalculateItems.Count > 0);
        }

        #endregion

        #region Events-Handlers

        /// <summary>
        /// Sentences without a Time value, or whose Time is not a TimeOnly, are dropped before any
        /// UI work; the rest go to the UI thread with the time already extracted.
        /// </summary>
        private void GnssChipConnection_NmeaSentenceCaught(object? sender, IGnssChipConnection.NmeaEventArgs e)
        {
            if (e.ParseResult?.Properties?.TryGetValue("Time", out object? timeVal) != true || timeVal is not TimeOnly time)
                return;

            ThreadExtensions.RunInUiThread(() =>
            {
                SetCalculateItemValues(time, e.ParseResult?.Properties);
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Several sentences for the same second fill one item. Example: a sentence for 12:00:01
        /// creates the item with latitude and longitude, and a later one with the same time adds
        /// altitude. A value is taken only when it is present with the exact expected type: uint
        /// for latitude and longitude, double for altitude and float for speed.
        /// </summary>
        private void SetCalculateItemValues(TimeOnly time, System.Collections.Generic.Dictionary<string, object>? properties)
        {
            // Визуально производится добавление посекундных измерений
            CalculateItem? calculateItem = CalculateItems.FirstOrDefault(ci => ci.Time == time);
            
            // An existing item is updated even when collection is stopped; only creating a new one
            // needs IsRunning.
            if (calculateItem is null)
            {
                if (!IsRunning) // Остановлен или завершён
                    return;

                calculateItem = new CalculateItem(CalculateItemTrue, time);
                CalculateItems.Add(calculateItem);
            }

            if (properties.TryGetValue("Latitude", out object? latitudeVal) && latitudeVal is uint latitude)
                calculateItem.Latitude = latitude;

            if (properties.TryGetValue("Longitude", out object? longitudeVal) && longitudeVal is uint longitude)
                calculateItem.Longitude = longitude;

            if (properties.TryGetValue("Altitude", out object? altitudeVal) && altitudeVal is double altitude)
                calculateItem.Altitude = altitude;

            if (properties.TryGetValue("Speed", out object? speedVal) && speedVal is float speed)
                calculateItem.Speed = speed;

            // Example: with a depth of 10, the tenth distinct second makes IsReady true and sets
            // IsRunning to false, so later new seconds are ignored.
            OnPropertyChanged(nameof(IsReady));
            if (IsReady)
            {
                IsRunning = false;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Compares with object.Equals, so assigning a string with the same text raises nothing and
        /// returns false.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string? propertyName = null)
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }

        #endregion
    }
}
