using UnityEngine;

/// <summary>
/// The local data converter's UI: the bag topic selector and the corrupt-packet notice.
/// </summary>
public class LocalDataConverterUIController : MonoSingleton<LocalDataConverterUIController>
{
    public GameObject bagTopicSelector;

    /// <summary>
    /// Tells that the data packets at a frame are damaged.
    /// </summary>
    public void Error_BeltarixDatePacke_Tip(int frame)
    {
        Global.Instance.Notifications("警告：", "第" + frame + "帧数据包错误", "Attention:", "Data packet error at frame " + frame, true);
    }
}
