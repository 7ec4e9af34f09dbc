using System;
using System.IO;
using System.Linq;
using Crosstales.FB;
using Draverix;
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
    /// The selected file's folder, and its frame count, size and start time.
    /// </summary>
    public TMP_Text Tip_FilePath;
    public TMP_Text Tip_FileDetails;
    /// <summary>
    /// Play speed factor; 1 is the recorded pace.
    /// </summary>
    public float PlaySpeed = 1;
    /// <summary>
    /// Shown while an Apollo record set plays.
    /// </summary>
    public GameObject ApolloButton;
    /// <summary>
    /// The channels of the Apollo record being played.
    /// </summary>
    public TMP_Text Tip_ApolloChannels;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    /// <summary>
    /// Opens the file dialog for local point-cloud files (one, or a set of PCD / Apollo record files).
    /// </summary>
    public void SelectLocalFile()
    {
        CurrentFileUser = FileUser.LocalPointCloudFile;
        FileBrowser.Instance.OnOpenFilesComplete += OnOpenFilesComplete;
        FileBrowser.Instance.OpenFilesAsync("Open file", "", "", true,
            new ExtensionFilter("Point cloud", "pcap", "inno_pc", "inno_pc_xyz", "bag", "pcd", "csv", "*"));
    }

    /// <summary>
    /// The dialog's answer, shared with CamViewConfig's calibration files: for point-cloud files the
    /// chosen files become the selected file and its details are shown; a cancel or an unsupported
    /// file changes nothing.
    /// </summary>
    public void OnOpenFilesComplete(bool selected, string singleFile, string[] files)
    {
        FileBrowser.Instance.OnOpenFilesComplete -= OnOpenFilesComplete;
        if (!selected || CurrentFileUser != FileUser.LocalPointCloudFile)
        {
            return;
        }
        lordalio.LocalDataPlayer player = lordalio.LocalDataPlayer.Instance;
        string format = Path.GetExtension(singleFile).TrimStart('.');
        LocalFileMsg msg = player.GetLocalFileMsg(format, singleFile);
        if (msg.fullPath == null)
        {
            return;
        }
        // Several files play one after another: a PCD set one file per frame, else an Apollo record set.
        currentPlayingFilesType = files.Length < 2 ? PlayingFilesType.singleFile
            : format == "pcd" ? PlayingFilesType.multiPcd : PlayingFilesType.multiRecord;
        selectedPointCloudFileDetails = new PointCloudFileDetails
        {
            PointCloudFrameCount = currentPlayingFilesType == PlayingFilesType.multiPcd ? files.Length : msg.frames,
            PointCloudFileFullPath = files.Length < 2 ? singleFile : string.Concat(files.Select(f => Path.GetFileName(f) + ";")),
            PointCloudFilePath = Tip_FilePath
        };
        Tip_FilePath.text = Path.GetDirectoryName(singleFile);
        Tip_FileDetails.text = "frames: " + msg.frames + ", size: " + msg.size + " bytes, time: " + msg.timesStamp;
        player.FilePath = singleFile;
        // A record set plays from its first file.
        player.currentApolloFileIndex = 0;
        player.Slider_DataPlayer.mainSlider.maxValue = player.MaxFrameCount = selectedPointCloudFileDetails.PointCloudFrameCount;
        player.GetMaxFrameCount();
    }

    /// <summary>
    /// Back to the recorded pace.
    /// </summary>
    public void Player_ResetPlaySpeed()
    {
        PlaySpeed = 1;
    }

    /// <summary>
    /// Prepares the channel choice for a new Apollo record file: shows its point-cloud channels with
    /// their frame counts, the chosen one marked with '*', then its box channels.
    /// </summary>
    public void Apollo_InitializeUI()
    {
        lordalio.LocalDataPlayer player = lordalio.LocalDataPlayer.Instance;
        player.GetFileMsg_Apollo(player.FilePath);
        string list = "";
        for (int i = 0; i < player.msgChannelNameList.Count; i++)
        {
            list += (player.msgChannelNameList[i] == player.selectChannelName_PointCloud ? "*" : "") + player.msgChannelNameList[i] + " (" + player.apolloChannelFrameCountArr[i] + " frames); ";
        }
        Tip_ApolloChannels.text = list + string.Join("; ", player.msgChannelName_BoxList);
    }
}
