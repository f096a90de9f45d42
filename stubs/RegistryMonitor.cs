// Stand-in for the RegistryUtils registry monitor, outside code that no package registry serves.
// It polls the values of one registry key on a background thread and raises RegChanged when they
// change. The registry exists on Windows only.
using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace RegistryUtils;

[Flags]
internal enum RegChangeNotifyFilter
{
    Value = 4,
}

internal class RegistryMonitor
{
    private readonly RegistryHive _hive;
    private readonly string _key;
    private Thread _thread;

    public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; } = RegChangeNotifyFilter.Value;

    public bool IsMonitoring => _thread?.IsAlive ?? false;

    public event EventHandler RegChanged;

    public RegistryMonitor(RegistryHive hive, string key)
    {
        _hive = hive;
        _key = key;
    }

    public void Start()
    {
        if (IsMonitoring)
            return;
        _thread = new Thread(Monitor) { IsBackground = true };
        _thread.Start();
    }

    private void Monitor()
    {
        var last = ReadValues();
        while (true)
        {
            Thread.Sleep(500);
            var current = ReadValues();
            if (current == last)
                continue;
            last = current;
            RegChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The key's values as one text; a missing key reads as empty.
    /// </summary>
    private string ReadValues()
    {
        using var hive = RegistryKey.OpenBaseKey(_hive, RegistryView.Default);
        using var key = hive.OpenSubKey(_key);
        if (key is null || !RegChangeNotifyFilter.HasFlag(RegChangeNotifyFilter.Value))
            return string.Empty;
        return string.Join("\n", key.GetValueNames().Select(n => $"{n}={key.GetValue(n)}"));
    }
}
