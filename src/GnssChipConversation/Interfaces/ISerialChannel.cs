using System;

namespace GnssChipConversation.Interfaces;

internal interface ISerialChannel
{
    public bool IsLocked { get; }
    public bool IsConnected { get; }
    public event EventHandler<bool> ConnectionChanged;
    public event EventHandler<string> DataReceived;
    public event EventHandler<string> DataSent;
    public void Connect(string serialName, string serialSpeed);
    public void Disconnect();
    public void WriteData(string text);
}
