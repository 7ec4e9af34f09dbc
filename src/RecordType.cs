/// <summary>
/// File format of a live recording; the name is also the file extension.
/// </summary>
public enum RecordType
{
    pcd,
    pcd_binary,
    csv,
    inno_pc,
    inno_pc_xyz
}
