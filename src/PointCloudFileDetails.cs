using TMPro;

/// <summary>
/// The selected local point-cloud file: its frame count, its full path (or the file names joined
/// by ';' with a trailing ';') and the text showing its folder.
/// </summary>
public class PointCloudFileDetails
{
    public int PointCloudFrameCount;
    public string PointCloudFileFullPath;
    public TMP_Text PointCloudFilePath;
}
