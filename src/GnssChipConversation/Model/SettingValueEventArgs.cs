/*
 * Pairs a setting name with its value as text; the constructor sets both, and both stay writable.
 */
using System;

namespace GnssChipConversation.Model;

internal class SettingValueEventArgs : EventArgs
{
    public string Name { get; set; }
    public string Value { get; set; }

    public SettingValueEventArgs(string name, string value)
    {
        Name = name;
        Value = value;
    }
}
