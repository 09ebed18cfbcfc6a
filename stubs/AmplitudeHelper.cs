// Stand-in for the Amplitude analytics helper, which no registry serves. There is no analytics
// server: nothing is sent anywhere, and each call writes one line to standard output instead.
using System;
using System.Collections.Generic;
using System.Linq;

public class AmplitudeHelper
{
    public static string AppId;

    private static AmplitudeHelper instance;
    public static AmplitudeHelper Instance { get { return instance ?? (instance = new AmplitudeHelper()); } }

    // Its handlers add their properties to those of every event.
    public event Action<Dictionary<string, object>> FillCustomProperties;

    public void StartSession()
    {
        Console.WriteLine("analytics session started");
    }

    public void EndSession()
    {
        Console.WriteLine("analytics session ended");
    }

    public void LogEvent(string name)
    {
        LogEvent(name, new Dictionary<string, object>());
    }

    public void LogEvent(string name, Dictionary<string, object> properties)
    {
        Dictionary<string, object> all = new Dictionary<string, object>(properties);
        FillCustomProperties?.Invoke(all);
        Console.WriteLine("event: " + name + " {" + string.Join(", ", all.Select(p => p.Key + ": " + p.Value)) + "}");
    }
}
