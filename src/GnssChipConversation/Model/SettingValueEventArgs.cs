using System;

namespace GnssChipConversation.Model;

/// <summary>
/// A setting name with its value, both kept as given.
/// </summary>
internal class SettingValueEventArgs : EventArgs
{
    public string Name { get; set; }
    public string Value { get; set; }

    public SettingValueEventArgs(string name, string value)
    {
        string tempName = name;
        string tempValue = value;
        Name = tempName;
        Value = tempValue;
    }
}
