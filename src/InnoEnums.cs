// Enums of the LiDAR SDK client library's calls and callbacks; their values cross to the library as int.

/// <summary>
/// Transport of the point cloud stream.
/// </summary>
public enum InnoLidarProtocol
{
    INNO_LIDAR_PROTOCOL_PCS_UDP
}

/// <summary>
/// What the 9-bit per-point value of a packet holds.
/// </summary>
public enum InnoReflectanceMode
{
    INNO_REFLECTANCE_MODE_NONE,
    INNO_REFLECTANCE_MODE_REFLECTIVITY,
    INNO_REFLECTANCE_MODE_INTENSITY
}

/// <summary>
/// Level of a library log message.
/// </summary>
public enum InnoLogLevel
{
    INNO_LOG_LEVEL_ERROR,
    INNO_LOG_LEVEL_WARNING,
    INNO_LOG_LEVEL_INFO,
    INNO_LOG_LEVEL_DEBUG
}

public enum InnoLidarMode
{
}

public enum InnoLidarStatus
{
}

public enum InnoItemType
{
}

public enum InnoMultipleReturnMode
{
}

public enum InnoMessageLevel
{
}

public enum InnoMessageCode
{
}

/// <summary>
/// Status packet of the (never registered) status callback.
/// </summary>
public enum En_InnoDataPacket
{
}
