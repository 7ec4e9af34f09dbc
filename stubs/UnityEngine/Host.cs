// Stands in for Unity's host services: Time (real clock), Screen (fixed 1920x1080), Application
// (paths set by the start program), PlayerPrefs (a JSON file), Debug (standard output), Ping (answers
// for this machine's own addresses only), TextEditor and GUIUtility (copy buffer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Seconds since the first frame, fixed for the whole frame.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad => time;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Application
    {
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
        public static string streamingAssetsPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
        public static string productName { get; set; } = AppDomain.CurrentDomain.FriendlyName;

        /// <summary>
        /// Asks the host loop to end (PlayerLoopStandIn.QuitRequested).
        /// </summary>
        public static void Quit() { PlayerLoopStandIn.QuitRequested = true; }

        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }

    /// <summary>
    /// Preferences kept in StreamingAssets/PlayerPrefs.txt, beside the settings (JSON, values tagged
    /// f:/s:); every Set writes the file.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.streamingAssetsPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Prefs
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    prefs = File.Exists(loadedFrom) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom)) : new Dictionary<string, string>();
                }
                return prefs;
            }
        }

        static string Get(string key, string tag) => Prefs.TryGetValue(key, out string v) && v.StartsWith(tag) ? v.Substring(2) : null;
        static void Set(string key, string value) { Prefs[key] = value; Save(); }

        public static float GetFloat(string key, float defaultValue = 0f) { string v = Get(key, "f:"); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
        public static string GetString(string key, string defaultValue = "") => Get(key, "s:") ?? defaultValue;
        public static void SetFloat(string key, float value) => Set(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s:" + value);
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }
    }

    /// <summary>
    /// Log lines on standard output; errors are prefixed.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        public static void LogError(object message) => Console.WriteLine("Error: " + (message ?? "Null"));
        public static void LogException(Exception exception) => LogError(exception);
    }

    /// <summary>
    /// A ping that is answered at once when the address is this machine's (loopback or a local
    /// interface address, where the stand-in device lives); any other address never answers.
    /// </summary>
    public sealed class Ping
    {
        public bool isDone { get; }

        public Ping(string address)
        {
            isDone = IPAddress.TryParse(address, out IPAddress a) && (IPAddress.IsLoopback(a) ||
                NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(u => u.Address.Equals(a)));
        }

        public void DestroyPing() { }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        public string text = "";
        string selection = "";

        public void OnFocus() { }
        public void SelectAll() { selection = text; }
        public void Copy() { GUIUtility.systemCopyBuffer = selection; }
    }
}
