using System.IO;
using System.Text.Json;

namespace GnssChipTest.Misc;

/// <summary>
/// Keeps the settings as JSON in a file beside the program.
/// </summary>
internal class PropertiesManager<T> where T : new()
{
    private static readonly JsonSerializerOptions _options = new() { WriteIndented = true };
    private readonly string _path;

    public PropertiesManager(string fileName)
    {
        _path = Path.Combine(AppContext.BaseDirectory, fileName);
    }

    /// <summary>
    /// The saved settings, or new ones when the file is missing or cannot be read.
    /// </summary>
    public T LoadSettings()
    {
        try
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(_path), _options) ?? new T();
        }
        catch
        {
            return new T();
        }
    }

    public void SaveSettings(T settings) => File.WriteAllText(_path, JsonSerializer.Serialize(settings, _options));
}
