/// <summary>
/// What the player plays: one file, several PCD files one per frame, or an Apollo record set.
/// </summary>
public enum PlayingFilesType
{
    singleFile,
    multiPcd,
    multiRecord
}
