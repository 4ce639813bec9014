// Stands in for the Amplitude analytics SDK: records the user and the logged events in memory, sends nothing.
using System.Collections.Generic;

public class Amplitude
{
    static Amplitude instance;
    public static Amplitude Instance { get { return instance ?? (instance = new Amplitude()); } }

    public readonly List<(string name, IDictionary<string, object> properties)> Events = new List<(string, IDictionary<string, object>)>();
    public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();
    public string UserId { get; private set; }

    public void setUserId(string userId) { UserId = userId; }

    public void setUserProperties(IDictionary<string, object> properties)
    {
        foreach (var p in properties) UserProperties[p.Key] = p.Value;
    }

    public void logEvent(string name) { logEvent(name, null); }

    public void logEvent(string name, IDictionary<string, object> properties) { Events.Add((name, properties)); }
}
