using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Program-wide state and UI sinks: render/colour modes, point materials, notifications, the
/// selected-points text and the root password.
/// </summary>
public class Global : MonoBehaviour
{
    public static Global Instance;

    /// <summary>
    /// 0 reflectance, 1 intensity, 2 distance, 3 channel, 4 scanline, 5 index, 6 ROI, 7 facet,
    /// 8 sequence, 9 scanline sequence, 10 axis distance.
    /// </summary>
    public int RenderMode;
    /// <summary>
    /// 0..2 shader colouring, 3 type colours, 4 camera image.
    /// </summary>
    public int ColorMode;
    /// <summary>
    /// Scales the intensity of static (background) points.
    /// </summary>
    public float BackGroundColorIntensity = 1f;
    public bool ActiveDistanceScale;
    public bool HightlightMode = true;
    public bool IsOnlineData;
    public Gradient UniversalColorSpace = new Gradient();
    /// <summary>
    /// The point materials, the same objects as MeshesManager.pointsMaterial.
    /// </summary>
    public List<Material> PCMaterials = new List<Material>();

    public TMP_Text NotificationTitle;
    public TMP_Text NotificationMessage;
    public TMP_Text BoxSelectedData;
    public Michsky.UI.Shift.ModalWindowManager PasswordModal;

    private void Awake()
    {
        if (Instance == null) Instance = this;
        // Blue (low) through cyan, green and yellow to red (high).
        UniversalColorSpace.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.blue, 0f), new GradientColorKey(Color.cyan, 0.25f), new GradientColorKey(Color.green, 0.5f), new GradientColorKey(Color.yellow, 0.75f), new GradientColorKey(Color.red, 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
    }

    /// <summary>
    /// The root password lives in the password modal's input field, so clearing the field clears it.
    /// </summary>
    public string UserPW
    {
        get { return GlobalRef.Instance.PWInputField.text; }
        set { GlobalRef.Instance.PWInputField.text = value; }
    }

    /// <summary>
    /// Opens the password modal; its confirm button calls UDPClient.ConfirmEnterPassword.
    /// </summary>
    public void PW_GetUserPassword()
    {
        PasswordModal.ModalWindowIn();
    }

    /// <summary>
    /// Shows a notice already in the user's language.
    /// </summary>
    public void Notifications(string title, string message, bool show)
    {
        if (!show) return;
        NotificationTitle.text = title;
        NotificationMessage.text = message;
    }

    /// <summary>
    /// Shows the Chinese or the English notice, by MultiLanguage.CurrentLanguage.
    /// </summary>
    public void Notifications(string zhTitle, string zhMessage, string enTitle, string enMessage, bool show = true)
    {
        if (MultiLanguage.Instance.CurrentLanguage == MultiLanguage.PresetLanguage.Chinese)
            Notifications(zhTitle, zhMessage, show);
        else
            Notifications(enTitle, enMessage, show);
    }

    /// <summary>
    /// Shows the selected-points rows.
    /// </summary>
    public void BoxSelectedDataNew(string data)
    {
        BoxSelectedData.text = data;
    }

    /// <summary>
    /// Shows the rows of the synchronous selection (FindPointsInRect), as BoxSelectedDataNew does.
    /// </summary>
    public void BoxSelectedDataFontAreaChanges(string data)
    {
        BoxSelectedData.text = data;
    }

    /// <summary>
    /// Local playback and the live LiDAR share the meshes, so a live connection is closed first.
    /// </summary>
    public void LocalData_CloseOnlineBeforeLocalPlay()
    {
        if (UDPClient.Instance.canRecvMsg)
        {
            UDPClient.Instance.DisConnectLidarOpenLive();
        }
    }
}
