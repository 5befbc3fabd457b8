/*
 * Stand-in for the game's API, Vintagestory.API.Datastructures: tree attributes, whose paths can be
 * marked dirty and have modified listeners, and JsonObject over a Newtonsoft token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.Datastructures;

public interface IAttribute
{
}

public class TreeAttribute : IAttribute
{
    private readonly Dictionary<string, object> values = new();
    private readonly Dictionary<string, List<Action>> modifiedListeners = new();
    /// <summary>
    /// Paths marked dirty since the game last sent them to the client's copy.
    /// </summary>
    public readonly HashSet<string> DirtyPaths = new();

    public bool GetBool(string key, bool defaultValue = false) => values.TryGetValue(key, out var value) ? (bool)value : defaultValue;
    public void SetBool(string key, bool value) => values[key] = value;
    public float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out var value) ? (float)value : defaultValue;
    public void SetFloat(string key, float value) => values[key] = value;
    public TreeAttribute GetTreeAttribute(string key) => values.TryGetValue(key, out var value) ? value as TreeAttribute : null;
    public void SetAttribute(string key, IAttribute value) => values[key] = value;
    public void MarkPathDirty(string path) => DirtyPaths.Add(path);

    public void RegisterModifiedListener(string path, Action listener)
    {
        if (!modifiedListeners.TryGetValue(path, out var listeners)) modifiedListeners[path] = listeners = new();
        listeners.Add(listener);
    }

    public TreeAttribute Clone()
    {
        var clone = new TreeAttribute();
        foreach (var (key, value) in values) clone.values[key] = value is TreeAttribute tree ? tree.Clone() : value;
        return clone;
    }

    /// <summary>
    /// Takes the value at a path from another tree, as a client's copy receives it, and fires that
    /// path's modified listeners.
    /// </summary>
    public void Receive(TreeAttribute from, string path)
    {
        var value = from.values.GetValueOrDefault(path);
        values[path] = value is TreeAttribute tree ? tree.Clone() : value;
        foreach (var listener in modifiedListeners.GetValueOrDefault(path, new()).ToList()) listener();
    }
}

public class JsonObject
{
    private readonly JToken token;

    public JsonObject(JToken token)
    {
        this.token = token;
    }

    public bool Exists => token != null && token.Type != JTokenType.Null;
    public bool IsArray() => token is JArray;
    public T[] AsArray<T>() => (token as JArray)?.ToObject<T[]>();
    public string AsString() => token?.ToString();
}
