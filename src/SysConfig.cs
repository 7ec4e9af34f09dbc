using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// The program's settings. Awake loads them from Config.json in StreamingAssets; RewriteConfig writes
/// them back. The camera values are kept as the strings the UI shows.
/// </summary>
public class SysConfig : MonoBehaviour
{
    public static SysConfig Instance;

    /// <summary>
    /// Point capacity of one frame; every per-frame point buffer is this long.
    /// </summary>
    public int MAXPOINTS = 250000;
    /// <summary>
    /// Standalone build: the camera fusion configurator is enabled.
    /// </summary>
    public bool IsStandalone = true;

    public string SDK = "";
    public string WebCamLink = "";
    public string WebCamPosition = "";
    public string WebCamRotation = "";
    public string WebCamFOV = "";
    public string WebCamWH = "";
    public string DelaySync = "";
    public string LiDARFrameRate = "";
    public string FiltrationFlyBack = "";
    public string CamFrameSkipValue = "";

    private string configPath;

    void Awake()
    {
        if (Instance == null) Instance = this;
        configPath = Path.Combine(Application.streamingAssetsPath, "Config.json");
        if (!File.Exists(configPath))
            return;

        JsonData data = JsonMapper.ToObject(File.ReadAllText(configPath));
        SDK = Read(data, "SDK", SDK);
        WebCamLink = Read(data, "WebCamLink", WebCamLink);
        WebCamPosition = Read(data, "WebCamPosition", WebCamPosition);
        WebCamRotation = Read(data, "WebCamRotation", WebCamRotation);
        WebCamFOV = Read(data, "WebCamFOV", WebCamFOV);
        WebCamWH = Read(data, "WebCamWH", WebCamWH);
        DelaySync = Read(data, "DelaySync", DelaySync);
        LiDARFrameRate = Read(data, "LiDARFrameRate", LiDARFrameRate);
        FiltrationFlyBack = Read(data, "FiltrationFlyBack", FiltrationFlyBack);
        CamFrameSkipValue = Read(data, "CamFrameSkipValue", CamFrameSkipValue);
    }

    /// <summary>
    /// The value of a key as text; a missing key keeps the current value.
    /// </summary>
    string Read(JsonData data, string key, string value)
    {
        return data.ContainsKey(key) ? data[key].ToString() : value;
    }

    /// <summary>
    /// Writes every setting to Config.json.
    /// </summary>
    public void RewriteConfig()
    {
        JsonData data = new JsonData();
        data["SDK"] = SDK;
        data["WebCamLink"] = WebCamLink;
        data["WebCamPosition"] = WebCamPosition;
        data["WebCamRotation"] = WebCamRotation;
        data["WebCamFOV"] = WebCamFOV;
        data["WebCamWH"] = WebCamWH;
        data["DelaySync"] = DelaySync;
        data["LiDARFrameRate"] = LiDARFrameRate;
        data["FiltrationFlyBack"] = FiltrationFlyBack;
        data["CamFrameSkipValue"] = CamFrameSkipValue;

        JsonWriter writer = new JsonWriter();
        writer.PrettyPrint = true;
        data.ToJson(writer);
        File.WriteAllText(configPath, writer.ToString());
    }
}
