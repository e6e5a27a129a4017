// Stand-in for BepInEx's logging (BepInEx.Logging): a log source that writes "[Level: Source] message" lines to the console.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public string SourceName { get; }

    // Raised with every line any source writes, so a host or test can capture the log.
    public static event Action<string> LineWritten;

    public void LogDebug(object data) => Write("Debug", data);
    public void LogInfo(object data) => Write("Info", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error", data);

    private void Write(string level, object data)
    {
        string line = $"[{level}: {SourceName}] {data}";
        Console.Out.WriteLine(line);
        LineWritten?.Invoke(line);
    }
}
