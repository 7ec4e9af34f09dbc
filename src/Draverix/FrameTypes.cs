using System.Runtime.InteropServices;

// Frames and points of the packet formats, as the player and the live client hold them.
namespace Draverix
{
    /// <summary>
    /// One frame of XYZ points ready to draw. ts_us_start is in seconds from the file players, in
    /// microseconds from the converted-packet parsers.
    /// </summary>
    public struct inno_cframe_pcd
    {
        public uint frame_id;
        public uint item_number;
        public inno_point_pcd[] pcd_cpoints;
        public double ts_us_start;
        /// <summary>
        /// Sum of the packet sizes of the frame.
        /// </summary>
        public uint size;
        /// <summary>
        /// Sphere points and their count, as the bag reader leaves them.
        /// </summary>
        public inno_cpoint[] points;
        public long point_size;
        public string name;
    }

    /// <summary>
    /// One XYZ point with its attributes.
    /// </summary>
    public struct inno_point_pcd
    {
        public float x;
        public float y;
        public float z;
        public float radius;
        public ushort refl;
        public ushort intensity;
        public byte channel;
        public byte roi;
        public byte facet;
        public byte is_2nd_return;
        public byte multi_return;
        public byte confid_level;
        public byte flag;
        public byte elongation;
        public byte type;
        public double ts_us_start;
        public ushort scan_id;
        public ushort scan_idx;
        public ushort ring_id;
        public uint frame_id;
    }

    /// <summary>
    /// One sphere point as a type-1 packet record holds it, packed in this field order (35 bytes):
    /// radius in cm, angles in units of 0.000383495197 rad, flags bits 0-1 = channel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct inno_cpoint
    {
        public uint radius;
        public short h_angle;
        public short v_angle;
        public ushort refl;
        public ushort intensity;
        public byte flags;
        public byte in_roi;
        public byte facet;
        public byte is_2nd_return;
        public byte multi_return;
        public byte confid_level;
        public byte elongation;
        public uint ts_100us;
        public ushort scan_id;
        public ushort scan_idx;
        public double ts_us_start;
    }

    /// <summary>
    /// One frame of sphere points.
    /// </summary>
    public struct inno_cframe
    {
        public beltarix_cframe_header innocframeheaer;
        public inno_cpoint[] cpoints;
    }

    /// <summary>
    /// One frame of XYZ points read from an XYZ packet stream; the first item_number points are valid.
    /// </summary>
    public struct CframeXyz
    {
        public beltarix_cframe_header innocframeheaer;
        public beltarix_point[] points;
    }

    /// <summary>
    /// Frame header; times in microseconds.
    /// </summary>
    public struct beltarix_cframe_header
    {
        public byte version;
        public byte type;
        public byte source_id;
        public byte conf_level;
        public ushort flags;
        public ushort sub_idx;
        public ushort sub_seq;
        public uint checksum;
        public uint topic;
        public ulong idx;
        public double ts_us_start;
        public double ts_us_end;
        public uint item_number;
    }

    /// <summary>
    /// One XYZ point of a frame; ts_us_start in seconds.
    /// </summary>
    public struct beltarix_point
    {
        public float x;
        public float y;
        public float z;
        public float radius;
        public float distance_m;
        public uint ts_100us;
        public double ts_us_start;
        public ushort ts_10us;
        public ushort scan_id;
        public ushort line_id;
        public ushort refl;
        public ushort intensity;
        public ushort ring_id;
        public uint scan_idx;
        public byte flags;
        public byte channel;
        public byte facet;
        public byte is_2nd_return;
        public byte multi_return;
        public byte elongation;
        public byte in_roi;
        public byte type;
    }

    /// <summary>
    /// One point as decoded from an XYZ packet record.
    /// </summary>
    public struct BeltarixXyzPoint
    {
        public float x;
        public float y;
        public float z;
        public float radius;
        public ushort ts_10us;
        public ushort scan_id;
        public ushort refl;
        public ushort intensity;
        public ushort ring_id;
        public byte in_roi;
        public byte facet;
        public byte type;
        public byte elongation;
        public byte channel;
        public byte multi_return;
        public uint is_2nd_return;
        public uint scan_idx;
    }

    /// <summary>
    /// Frame of the 70-byte-header stream reader, with its status data.
    /// </summary>
    public struct Cframe
    {
        public uint idx;
        public double ts_us_start;
        public uint item_number;
        public cframe_sd cframe_sd;
    }

    /// <summary>
    /// Status data of a frame: temperature, timing, mirror state, error and alarm codes.
    /// </summary>
    public struct cframe_sd
    {
        public short thermometer;
        public uint calsys_time;
        public int scan_step;
        public int mirror_rotator_angle;
        public int mirror_mirror_angle;
        public int scan_speed;
        public int mirror_stability;
        public int error_code;
        public int alarm_code;
        public int lp_curve_side;
        public int lp_curve_dir;
    }
}
