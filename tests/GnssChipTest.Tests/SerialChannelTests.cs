using System.Runtime.InteropServices;
using System.Text;
using GnssChipConversation;
using GnssChipConversation.Exceptions;
using Microsoft.Win32.SafeHandles;
using Xunit;

namespace GnssChipTest.Tests;

/// <summary>
/// The channel on a Linux pseudo-terminal: the channel opens one end, the test holds the other.
/// </summary>
public class SerialChannelTests : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    [DllImport("libc", SetLastError = true)]
    private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);

    private readonly FileStream _master;
    private readonly SafeFileHandle _slave;
    private readonly string _slaveName;
    private readonly SerialChannel _channel = new();

    public SerialChannelTests()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Assert.Equal(0, openpty(out var master, out var slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
        _master = new FileStream(new SafeFileHandle(master, true), FileAccess.ReadWrite, 1);
        _slave = new SafeFileHandle(slave, true);
        _slaveName = new FileInfo($"/proc/self/fd/{slave}").LinkTarget!;
    }

    public void Dispose()
    {
        _channel.Disconnect();
        _master.Dispose();
        _slave.Dispose();
    }

    [Fact]
    public void ConnectExchangeDisconnect()
    {
        var connections = new List<bool>();
        var received = new StringBuilder();
        using var dataReceived = new ManualResetEventSlim();
        _channel.ConnectionChanged += (_, connected) => connections.Add(connected);
        _channel.DataReceived += (_, data) =>
        {
            lock (received)
                received.Append(data);
            dataReceived.Set();
        };

        _channel.Connect(_slaveName, "9600");
        Assert.Equal(new[] { true }, connections);
        Assert.True(_channel.IsConnected);

        _channel.WriteData("PMTK605");
        var written = new StringBuilder();
        var buffer = new byte[64];
        while (!written.ToString().EndsWith(Environment.NewLine))
        {
            var read = _master.ReadAsync(buffer).AsTask();
            Assert.True(read.Wait(Wait));
            written.Append(Encoding.ASCII.GetString(buffer, 0, read.Result));
        }
        Assert.Equal("PMTK605" + Environment.NewLine, written.ToString());

        _master.Write("$GPRMC"u8);
        _master.Flush();
        Assert.True(SpinWait.SpinUntil(() => { lock (received) return received.ToString() == "$GPRMC"; }, Wait));

        _channel.Disconnect();
        Assert.Equal(new[] { true, false }, connections);
        Assert.False(_channel.IsConnected);
    }

    [Fact]
    public void ConnectToMissingPortThrows() =>
        Assert.Throws<SerialChannelException>(() => _channel.Connect("/dev/no-such-port", "9600"));
}
