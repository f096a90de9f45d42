/*
 * Keeps a bindable list of serial port names in step with the system. A single lazily created
 * instance fills the list, then a registry monitor on the SERIALCOMM device map refreshes it on
 * the UI thread whenever the key changes. The monitor is restarted if it has stopped. Each refresh
 * diffs the current port names against the list and raises SerialRemoved or SerialInserted for
 * each changed name.
 */
using GnssChipTest.Extensions;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Versioning;

namespace GnssChipConversation.Misc;

[SupportedOSPlatform("Windows")]
internal class SerialEnumerator
{
    private static SerialEnumerator _instance;

    private readonly static RegistryUtils.RegistryMonitor _monitor =
        new(RegistryHive.LocalMachine, @"HARDWARE\DEVICEMAP\SERIALCOMM");

    public BindingList<string> SerialNames { get; } = new()
    {
        AllowEdit = true,
        AllowNew = true,
        AllowRemove = true,
        RaiseListChangedEvents = true
    };

    protected SerialEnumerator()
    {
        UpdateSerialNames();
        _monitor.RegChangeNotifyFilter = RegistryUtils.RegChangeNotifyFilter.Value;
        _monitor.RegChanged += (_, _) =>
        {
            ThreadExtensions.RunInUiThread(UpdateSerialNames);
            if (!_monitor.IsMonitoring)
            {
                _monitor.Start();
            }
        };
        _monitor.Start();
    }

    protected void UpdateSerialNames()
    {
        try
        {
            var names = SerialPort.GetPortNames();
            // ToList materialises each difference before the list is modified, because Except is
            // lazy and would otherwise enumerate SerialNames while it changes; for a list of COM1
            // and COM3 against ports COM3 and COM4, COM1 is removed and COM4 added.
            SerialNames.Except(names).ToList().ForEach(n =>
            {
                SerialNames.Remove(n);
                SerialRemoved?.Invoke(this, n);
            });
            names.Except(SerialNames).ToList().ForEach(n =>
            {
                SerialNames.Add(n);
                SerialInserted?.Invoke(this, n);
            });
        }
        catch (Exception e)
        {
            Trace.WriteLine(e.ToString());
        }
    }

    public event EventHandler<string> SerialRemoved;
    public event EventHandler<string> SerialInserted;
    public static SerialEnumerator Instance => _instance ??= new SerialEnumerator();
}
