using CnssChipConversation;
using GnssChipConversation.Interfaces;
using GnssChipConversation.Misc;
using GnssChipTest.Extensions;
using GnssChipTest.Interfaces;
using GnssChipTest.Misc;
using GnssChipTest.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Input;
using Timer = System.Timers.Timer;

namespace GnssChipTest.ViewModel
{
    /// <summary>
    /// Модель отображения первоначального терминала
    /// </summary>
    [SupportedOSPlatform("Windows")]
    internal class TerminalViewModel : INotifyPropertyChanged, ITerminal
    {
        /// <summary>
        /// Tag for lines made by the program itself; these bypass every sentence filter.
        /// </summary>
        private const string SPECIAL = "SPECIAL";
        private readonly MainWindowViewModel? _mainViewModel;
        public BindingList<Line> Lines { get; } = new();
        private readonly List<Line> _linesBuffer = new();
        private bool _isPaused;
        private Dictionary<string, string>? _selectedSentenceValues;
        private string? _selectedSentence;

        #region Дизайнеру окна

        public TerminalViewModel()
        {
        }

        #endregion
        
        public TerminalViewModel(MainWindowViewModel? mainViewModel)
        {
            if (mainViewModel is null)
            {
                // Designer case: no subscriptions are made and ClearCommand stays null.
                return;
            }
            _mainViewModel = mainViewModel;
            _mainViewModel.GnssChipConnection.NmeaSentenceCaught += (o, e) =>
                {
                    ThreadExtensions.RunInUiThread(() =>
                        {
                            LogLine(e.ParseResult.Mean ?? string.Empty, e.Line);
                        });
                };
            // The terminal is registered with the connection so that sent and program lines also
            // reach it through ITerminal.LogLine.
            _mainViewModel.GnssChipConnection.WithTerminal(this);
            ClearCommand = new RelayCommand(_ =>
                {
                    ThreadExtensions.RunInUiThread(() =>
                        {
                            // The pause buffer is cleared as well, so lines held back during a
                            // pause do not come back after a clear.
                            _linesBuffer.Clear();
                            Lines.Clear();
                        });
                });
        }

        /// <summary>
        /// Логирование текстовой строки в терминал
        /// </summary>
        /// <param name="mean">Смысл (тег) NMEA-сообщения</param>
        /// <param name="sentence">Строка</param>
        /// <param name="direction">
        /// Направление строки:
        /// false - метод вызван объектом распознования строк из карты,
        /// true - метод вызван в результате перемещения строки в ПЕЙ
        /// </param>
        private void LogLine(string mean, string sentence, bool direction = false)
        {
            // Определяем вид фильтра и задействуем его, если нужно
            if ((mean switch
                {
                    SPECIAL => true,
                    "GLL" => ConfigWrapper?.ShowGLL,
                    "RMC" => ConfigWrapper?.ShowRMC,
                    "VTG" => ConfigWrapper?.ShowVTG,
                    "GGA" => ConfigWrapper?.ShowGGA,
                    "ZDA" => ConfigWrapper?.ShowZDA,
                    _ => ConfigWrapper?.ShowOthers,
                }) != true)
            {
                // Фильтр запрещает показывать строку с таким смыслом
                return;
            }

            var isSpecial = mean == SPECIAL;
            
            // Newest lines go first. While paused, lines are held in _linesBuffer so the visible
            // list stays still.
            if (!IsPaused)
            {
                // Вставляем новую строку в начало
                Lines.Insert(0, new Line(sentence, isSpecial, direction));

                // Обрезаем список
                while (Lines.Count > 1000)
                {
                    // The visible list is capped at 1000 lines by dropping the oldest from the
                    // end; the pause buffer has no cap.
                    Lines.RemoveAt(1000);
                }
            }
            else
            {
                // Вставляем новую строку в начало
                _linesBuffer.Insert(0, new Line(sentence, isSpecial, direction));
            }
        }

        #region Свойства ViewModel и связанные методы

        public GnssChipTestConfigWrapper? ConfigWrapper => _mainViewModel?.ConfigWrapper;

        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                // Nothing happens unless the value actually changes, so setting false twice does
                // not insert the buffer twice.
                if (!PropertyChanged.ChangeAndNotify(ref _isPaused, value, () => IsPaused))
                {
                    return;
                }

                if (_isPaused)
                {
                    return;
                }

                // Вложим сохранённое в буфер в основной список и сбросим буфер
                // The list keeps its cap of 1000 lines, as in LogLine.
                Lines.InsertRange(0, _linesBuffer.Take(1000));
                _linesBuffer.Clear();
                while (Lines.Count > 1000)
                {
                    Lines.RemoveAt(1000);
                }
            }
        }

        public ICommand ClearCommand { get; }

        /// <summary>
        /// Значения выделенного NMEA-предложения
        /// </summary>
        public Dictionary<string, string>? SelectedSentenceValues
        {
            get => _selectedSentenceValues;
            set => PropertyChanged.ChangeAndNotify(ref _selectedSentenceValues, value, () => SelectedSentenceValues);
        }

        /// <summary>
        /// Выделенное NMEA-предложение
        /// </summary>
        public string? SelectedSentence
        {
            get => _selectedSentence;
            set
            {
                PropertyChanged.ChangeAndNotify(ref _selectedSentence, value, () => SelectedSentence);
                // Any reselection parses the sentence again; null, unparsable or property-less
                // sentences clear the value table.
                SelectedSentenceValues = SelectedSentence is { } sentence
                        && NmeaParser.ParseNmea(sentence) is { } parseResult
                        && parseResult.Properties is not null
                        ? parseResult.Properties.ToDictionary(k => k.Key, v => (string)(v.Value?.ToString() ?? string.Empty))
                        : null;
            }
        }

        #endregion

        #region Реализация INotifyPropertyChanged

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Реализация ITerminal

        public void LogLine(string line, bool direction)
        {
            // May be called from non-UI threads, so the UI thread is used before touching the
            // bound list.
            ThreadExtensions.RunInUiThread(() =>
                {
                    LogLine(SPECIAL, line, direction);
                });
        }

        public void Clear()
        {
            ClearCommand?.Execute(null);
        }

        #endregion

        /// <summary>
        /// Информация об одной строке терминала
        /// </summary>
        /// <param name="Value">Строка для отображения</param>
        /// <param name="IsSpecial">
        /// false - строка от приёмника;
        /// true - строка создана программой
        /// </param>
        /// <param name="Direction">
        /// Направление строки:
        /// false - строка получена,
        /// true - строка отправлена
        /// </param>
        public record Line(string Value, bool IsSpecial, bool Direction = false)
        {
            /// <summary>
            /// Вычисляемый параметр, который может меняться для сортировки строк в виде
            /// -1 - обычная строка отправленная
            /// 0 - специальная строка
            /// 1 - обычная строка полученная
            /// Строки с направлением получения всегда непрерывны с предыдущими и следующими строками.
            /// Также и строки с направлением отправки, но они всегда связанные - значения которые
            /// они подтверждают или проверяют.
            /// </summary>
            public int Speciality => IsSpecial ? 0 : Direction ? -1 : 1;
        }
    }
}
