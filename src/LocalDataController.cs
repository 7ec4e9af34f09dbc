using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The local data player's UI: the selected file, the playing mode, the player buttons' sprites,
/// the progress and file-name tips and the play speed.
/// </summary>
public class LocalDataController : MonoBehaviour
{
    public static LocalDataController Instance;

    /// <summary>
    /// Who opened the shared file browser, so its answer goes to the right place.
    /// </summary>
    public enum FileUser
    {
        LocalPointCloudFile,
        CamInternalCalibration,
        CamExternalCalibration
    }

    public FileUser CurrentFileUser;
    public PlayingFilesType currentPlayingFilesType;
    /// <summary>
    /// The selected file; a frame count of 0 means none.
    /// </summary>
    public PointCloudFileDetails selectedPointCloudFileDetails = new PointCloudFileDetails();
    /// <summary>
    /// The play/pause button's image and its two sprites.
    /// </summary>
    public Image PlayPause;
    public Sprite Pause;
    public Sprite Play;
    /// <summary>
    /// "[ frame / count ]" text.
    /// </summary>
    public TMP_Text Tip_PlayProgress;
    public TMP_Text Tip_FileName_Player;
    /// <summary>
    /// Play speed factor; 1 is the recorded pace.
    /// </summary>
    public float PlaySpeed = 1;
    /// <summary>
    /// Shown while an Apollo record set plays.
    /// </summary>
    public GameObject ApolloButton;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// Back to the recorded pace.
    /// </summary>
    public void Player_ResetPlaySpeed()
    {
        PlaySpeed = 1;
    }

    /// <summary>
    /// Prepares the channel choice for a new Apollo record file.
    /// </summary>
    public void Apollo_InitializeUI()
    {
        throw new NotImplementedException("issue R");
    }
}
