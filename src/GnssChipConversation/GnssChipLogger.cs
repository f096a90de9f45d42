/*
 * Writes a gzip-compressed text log of the traffic on a serial channel. Subscribing to the
 * channel's events drives the log's lifetime: a connection opens a new file, a disconnection
 * closes it, sent lines are written with a marker and received text is written as it comes.
 * AppendText adds a timestamp line after an hour without one or after five idle minutes. Opening a
 * file also removes old logs at most once a day. A nested singleton guard hooks process-wide
 * unhandled-exception and exit events so that the current logger can record them and close its
 * file.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using GnssChipConversation.Interfaces;
using GnssChipConversation.Misc;
using GnssChipTest.Extensions;

namespace GnssChipConversation;

internal class GnssChipLogger
{
    private const    string   LOG_PREFIX          = "gnss";
    private const    string   LOG_EXTENSION       = ".log.gz";
    private const    string   DATETIME_FORMAT     = "yy.MM.dd HH:mm:ss.fff ";
    private const    int      LOG_MAX_DAYS        = 7;
    /// <summary>
    /// Starts at MinValue so the first Open runs Clean; after that it is pushed one day ahead.
    /// </summary>
    private          DateTime _dateTimeNextCleanTimeStamp = DateTime.MinValue;
    /// <summary>
    /// The "logs" folder sits under the directory of the application base path, or under "." if
    /// GetDirectoryName returns null.
    /// </summary>
    private static readonly string LOG_FOLDER =
        Path.Combine(Path.GetDirectoryName(AppContext.BaseDirectory) ?? ".", "logs");
    private          ISerialChannel? _channel;
    /// <summary>
    /// Time of the last appended text or timestamp line; AppendText uses it to detect five idle
    /// minutes.
    /// </summary>
    private          DateTime _dateTimeLastLine;
    /// <summary>
    /// Time of the last timestamp line; AppendText uses it to force one at least hourly.
    /// </summary>
    private          DateTime _dateTimeLastTimeStamp;
    private          StreamWriter? _logWriter;

    public GnssChipLogger(ISerialChannel channel)
    {
        // The most recently constructed logger becomes the guard's Current, so it is the one that
        // records crashes and process exit.
        GnssChipLoggerGuard.getInstance().Current = this;
        Channel = channel;
    }

    public ISerialChannel? Channel
    {
        private get => _channel;
        set
        {
            // Assigning the same channel returns early, so the handlers are never subscribed twice
            // to one channel.
            if (_channel == value) return;
            if (_channel != null)
            {
                _channel.ConnectionChanged -= _channel_OnConnectionChanged;
                _channel.DataReceived      -= _channel_OnDataReceived;
                _channel.DataSent          -= _channel_OnDataSent;
            }

            _channel = value;
            if (_channel != null)
            {
                _channel.ConnectionChanged += _channel_OnConnectionChanged;
                _channel.DataReceived      += _channel_OnDataReceived;
                _channel.DataSent          += _channel_OnDataSent;
            }
        }
    }

    public void Write(params object[] args)
    {
        // Write, WriteLine and WriteTime go straight to the writer and skip AppendText, so they
        // neither insert timestamp lines nor reset its timers.
        _write(string.Concat(args));
    }

    public void WriteLine(params object[] args)
    {
        _write(string.Join("", args) + Environment.NewLine);
        // Each WriteLine is flushed, unlike Write.
        _logWriter?.Flush();
    }

    public async Task WriteLineAsync(params object[] args)
    {
        await _writeAsync(string.Join("", args) + Environment.NewLine);
        await (_logWriter?.FlushAsync() ?? Task.CompletedTask);
    }

    public void WriteTime(params object[] args)
    {
        // The leading "\r\n" puts the timestamp at the start of a new line, even if the previous
        // write ended mid-line.
        _write("\r\n" + DateTime.Now.ToString(DATETIME_FORMAT) + string.Concat(args));
    }

    public async Task WriteTimeAsync(params object[] args)
    {
        await _writeAsync("\r\n" + DateTime.Now.ToString(DATETIME_FORMAT) + string.Concat(args));
    }

    public void Flush()
    {
        _logWriter?.Flush();
    }

    public async Task FlushAsync()
    {
        await (_logWriter?.FlushAsync() ?? Task.CompletedTask);
    }

    public void AppendText(string text)
    {
        if (_logWriter is null) return;
        // For example, with the last line at 10:00 and the current time 10:06, the idle gap of 6
        // minutes exceeds 5 and a timestamp line is written first; that line resets both timers,
        // so the second check cannot fire after the first one.
        if ((DateTime.Now - _dateTimeLastTimeStamp).TotalMinutes > 60) OutWithCurrentTime();
        if ((DateTime.Now - _dateTimeLastLine).TotalMinutes > 5) OutWithCurrentTime();
        _dateTimeLastLine = DateTime.Now;
        _logWriter.Write(text);
    }

    public void AppendLine(string text)
    {
        AppendText(text + Environment.NewLine);
    }

    private void _write(string text)
    {
        _logWriter?.Write(text);
    }

    private async Task _writeAsync(string text)
    {
        await (_logWriter?.WriteAsync(text) ?? Task.CompletedTask);
    }

    private void _channel_OnConnectionChanged(object? sender, bool e)
    {
        // true opens a fresh log file and false closes the current one.
        if (e) Open();
        else Close();
    }

    private void _channel_OnDataSent(object? sender, string e)
    {
        // Sent data gets a marker and its own line break; received text is appended as is, with no
        // line break added.
        AppendLine("  >>>  " + e);
    }

    private void _channel_OnDataReceived(object? sender, string e)
    {
        AppendText(e);
    }

    private void Open()
    {
        // Clean runs before the previous writer is closed, so any cleanup errors go into that
        // older log if it is still open.
        Clean();
        if (_logWriter != null) Close();
        try
        {
            LOG_FOLDER.UseAsDirectory();
            var path = Path.Combine(LOG_FOLDER, $"{LOG_PREFIX}_{DateTime.Now:MMdd_HHmmss}");
            // If gnss_MMdd_HHmmss.log.gz already exists, the suffixes _00000, _00001, … are tried
            // in turn and the first free one is used.
            if (File.Exists(path + LOG_EXTENSION))
            {
                var c = 0;
                while (File.Exists(path + c.ToString("_00000") + LOG_EXTENSION)) c++;
                path += c.ToString("_00000");
            }

            path += LOG_EXTENSION;
            var fileStream = File.Create(path);
            var gzipStream = new GZipStream(fileStream, CompressionMode.Compress);
            // Closing this writer also closes the gzip stream and the file under it.
            _logWriter = new StreamWriter(gzipStream);
            OutWithCurrentTime("Начало записи журнала");
        }
        catch (Exception e)
        {
            // A failure is shown in a message box; if it comes before the writer is assigned,
            // _logWriter stays null and every logging call does nothing until the next Open.
            System.Windows.MessageBox.Show(e.Message);
        }
    }

    private void Close()
    {
        if (_logWriter is null) return;
        // The closing marker is written while the writer is still usable.
        OutWithCurrentTime("Конец записи журнала");
        try
        {
            _logWriter.Flush();
            _logWriter.Close();
        }
        finally
        {
            // The writer is cleared even if Flush or Close throws, so later writes do nothing
            // instead of using a broken stream.
            _logWriter = null;
        }
    }

    private void OutWithCurrentTime(string? info = null)
    {
        if (_logWriter is null) return;
        // Both timers restart, so AppendText's hourly and idle checks count from this line.
        _dateTimeLastLine = DateTime.Now;
        _dateTimeLastTimeStamp = _dateTimeLastLine;
        _logWriter.WriteLine(@"  ----- " + _dateTimeLastLine.ToString(DATETIME_FORMAT) + " -----  " + info);
        _logWriter.Flush();
    }

    private void Clean()
    {
        // Runs at most once per day.
        if (_dateTimeNextCleanTimeStamp > DateTime.Now) return;
        _dateTimeNextCleanTimeStamp = DateTime.Now.AddDays(1);
        try
        {
            LOG_FOLDER.UseAsDirectory();
            var dirInfo = new DirectoryInfo(LOG_FOLDER);
            var boundTime = DateTime.Now.AddDays(-LOG_MAX_DAYS);
            // Scans files in the log folder and in its first-level subfolders only; files last
            // written more than 7 days ago are deleted unless they are read-only.
            foreach (var fileInfo in dirInfo.GetFiles().Union(dirInfo.GetDirectories().SelectMany(d => d.GetFiles()))
                        .Where(f => f.LastWriteTime < boundTime && !f.Attributes.HasFlag(FileAttributes.ReadOnly)))
                try
                {
                    File.Delete(fileInfo.FullName);
                }
                catch (Exception e)
                {
                    // A failure on one file is logged and the loop goes on to the next file.
                    _logWriter?.WriteLine(@"Ошибка при очистке: файл " + fileInfo.Name + @": " +
                                          e.NoStackTrace().PrettifyMessages());
                }

            // Removes each subfolder that has no files anywhere beneath it, together with any
            // empty folders inside it.
            foreach (var subFolder in dirInfo.GetDirectories().Where(sdi =>
                         !Directory.EnumerateFiles(sdi.FullName, @"*", SearchOption.AllDirectories).Any()))
                try
                {
                    Directory.Delete(subFolder.FullName, true);
                }
                catch (Exception e)
                {
                    _logWriter?.WriteLine(@"Ошибка при очистке: папка " + subFolder.Name + @": " +
                                          e.NoStackTrace().PrettifyMessages());
                }
        }
        catch (Exception e)
        {
            _logWriter?.WriteLine(@"Ошибка при очистке: " + e.NoStackTrace().PrettifyMessages());
        }
    }

    /// <summary>
    /// Process-wide singleton that forwards unhandled exceptions and process exit to the logger set
    /// as Current.
    /// </summary>
    public class GnssChipLoggerGuard
    {
        private static GnssChipLoggerGuard? _instance;
        private GnssChipLoggerGuard() { }
        public GnssChipLogger? Current { private get; set; }

        public static GnssChipLoggerGuard getInstance()
        {
            // The event handlers are registered only on the first call, when the instance is
            // created.
            if (_instance != null) return _instance;
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                if (_instance?.Current is null) return;
                if (args?.ExceptionObject is not Exception exception) return;
                _instance.Current.OutWithCurrentTime(exception.PrettifyMessages());
                // A non-terminating exception is only logged; the file is closed only when the
                // runtime is about to terminate.
                if (args.IsTerminating) _instance.Current.Close();
            };
            AppDomain.CurrentDomain.ProcessExit += (_, _) =>
            {
                if (_instance?.Current is null) return;
                _instance.Current.OutWithCurrentTime("Завершение работы программы");
                _instance.Current.Close();
            };
            return _instance = new GnssChipLoggerGuard();
        }
    }
}
