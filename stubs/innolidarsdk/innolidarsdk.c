/* Stand-in for the LiDAR SDK client library (innolidarsdkclient) and for the LiDAR itself,
 * written from its callers in src/ (UDPClient, LocalDataPlayer.PacketFrames).
 *
 * The device: inno_lidar_start plays the packets of a recorded .inno_pc or .inno_pc_xyz file
 * named by the environment variable INNO_LIDAR_REPLAY_FILE through the data callback, frame
 * after frame at about ten frames a second, looping (frame ids keep rising across loops).
 *
 * Packets (little-endian): magic 0x176A @0, size @10 (u32, header included), time stamp @16 (f64 us),
 * frame id @26 (u64), item type @38, item count @39 (24 bits), item size @42 (u16), flags @48
 * (bit 1: reflectance, else intensity). The header is 70 bytes; recorded type 1 / 4 packets carry
 * only its first 54 bytes. Sphere items (types 1/5/7/9/11) are packed inno_cpoint records (35 bytes):
 *   0 u32 radius (cm)  4 s16 h_angle  6 s16 v_angle  8 u16 refl  10 u16 intensity  12 u8 flags
 *   13 u8 in_roi  14 u8 facet  15 u8 is_2nd_return  16 u8 multi_return  17 u8 confid_level
 *   18 u8 elongation  19 u32 ts_100us  23 u16 scan_id  25 u16 scan_idx  27 f64 ts_us_start
 * (angles in units of 0.000383495197 rad). XYZ items are the 30-byte (types 6/8/10/12) and
 * 26-byte (type 4) points that the C# decoders read.
 */
#include <math.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdatomic.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define REPLAY_ENV "INNO_LIDAR_REPLAY_FILE"
#define MAX_PACKET 65535
#define MAX_LIDARS 8
#define FRAME_NS 100000000L          /* ten frames a second */
#define ANGLE_UNIT 0.000383495197    /* radians per angle unit */
#define SPHERE_ITEM 35               /* packed inno_cpoint */

/* Log levels passed to the log callback (InnoLogLevel: error, warning, info, debug). */
enum { LOG_ERROR, LOG_WARNING, LOG_INFO };

typedef void (*data_callback)(int handle, void *ctx, const void *packet);
typedef int (*message_callback)(int handle, void *ctx, uint32_t from_remote, int level, int code, const char *msg);
typedef void (*log_callback)(void *ctx, int level, const char *header1, const char *header2, const char *msg);

struct lidar
{
    int used;
    int handle;
    int udp_port;
    int sock;
    data_callback on_data;
    message_callback on_message;
    void *ctx;
    atomic_int running;
    int has_thread;
    pthread_t thread;
};

static struct lidar lidars[MAX_LIDARS];
static log_callback log_cb;
static void *log_ctx;

static void lidar_log(int level, const char *where, const char *fmt, ...)
{
    char msg[512];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(msg, sizeof msg, fmt, ap);
    va_end(ap);
    if (log_cb)
        log_cb(log_ctx, level, "innolidarsdk", where, msg);
}

static uint16_t rd16(const uint8_t *p, int off) { uint16_t v; memcpy(&v, p + off, 2); return v; }
static uint32_t rd32(const uint8_t *p, int off) { uint32_t v; memcpy(&v, p + off, 4); return v; }
static uint64_t rd64(const uint8_t *p, int off) { uint64_t v; memcpy(&v, p + off, 8); return v; }
static void wr16(uint8_t *p, int off, uint16_t v) { memcpy(p + off, &v, 2); }
static void wr32(uint8_t *p, int off, uint32_t v) { memcpy(p + off, &v, 4); }
static void wr64(uint8_t *p, int off, uint64_t v) { memcpy(p + off, &v, 8); }
static uint32_t item_count(const uint8_t *p) { return p[39] | p[40] << 8 | (uint32_t)p[41] << 16; }

static void set_item_count(uint8_t *p, uint32_t n)
{
    p[39] = n & 0xFF;
    p[40] = (n >> 8) & 0xFF;
    p[41] = (n >> 16) & 0xFF;
}

/* Header length of a valid packet (70, or 54 for the short recorded header); 0 when invalid. */
static int header_length(const uint8_t *p)
{
    uint32_t size = rd32(p, 10);
    uint64_t body = (uint64_t)item_count(p) * rd16(p, 42);
    if (rd16(p, 0) != 0x176A || item_count(p) == 0 || size > MAX_PACKET)
        return 0;
    return size == 70 + body ? 70 : size == 54 + body ? 54 : 0;
}

static struct lidar *find(int handle)
{
    return handle >= 1 && handle <= MAX_LIDARS && lidars[handle - 1].used ? &lidars[handle - 1] : NULL;
}

/* One sphere item to one XYZ point: 26 bytes for type 4, else 30 bytes. */
static void sphere_point(const uint8_t *s, uint8_t *d, int type4, int reflectance)
{
    int16_t h, v;
    memcpy(&h, s + 4, 2);
    memcpy(&v, s + 6, 2);
    uint16_t refl = rd16(s, 8), intensity = rd16(s, 10), scan_id = rd16(s, 23), scan_idx = rd16(s, 25);
    uint8_t channel = s[12] & 3, roi = s[13] & 3, facet = s[14] & 7, second = s[15] & 1, multi = s[16] & 1;
    uint8_t elongation = s[18];
    uint32_t ts_10us = rd32(s, 19) * 10u;
    float r = rd32(s, 0) / 100.0f;
    float t = r * (float)cos(v * ANGLE_UNIT);
    float xyzr[4] = { r * (float)sin(v * ANGLE_UNIT), t * (float)sin(h * ANGLE_UNIT), t * (float)cos(h * ANGLE_UNIT), r };
    memcpy(d, xyzr, 16);
    wr16(d, 16, ts_10us > 0xFFFF ? 0xFFFF : ts_10us);
    if (type4)
    {
        uint32_t value = reflectance ? refl : intensity;
        if (value > 0x1FF)
            value = 0x1FF;
        wr16(d, 18, (scan_id & 0x1FF) | roi << 9 | facet << 11);
        wr32(d, 20, second | (uint32_t)(scan_idx & 0x3FFF) << 1 | value << 15 | (uint32_t)(elongation & 0xF) << 26 | (uint32_t)channel << 30);
        wr16(d, 24, 0);
    }
    else
    {
        wr16(d, 18, (scan_id & 0x3FF) | roi << 10 | facet << 12 | multi << 15);
        wr16(d, 20, scan_idx & 0x3FFF);
        wr16(d, 22, refl);
        wr16(d, 24, intensity);
        d[26] = (elongation & 0x7F) | second << 7;
        d[27] = channel;
        wr16(d, 28, 0);
    }
}

/* Sphere packet (1/5/7/9/11) to the XYZ packet of the next type (1 gives 4); an XYZ packet
 * (4/6/8/10/12) is copied through. The output always has the 70-byte header. With append the
 * points are added to the XYZ packet already in dest. On failure a fresh dest gets no magic. */
int32_t inno_lidar_convert_to_xyz_pointcloud(const uint8_t *src, uint8_t *dest, int dest_size, int32_t append)
{
    int hdr = header_length(src);
    uint8_t type = src[38];
    int sphere = type == 1 || type == 5 || type == 7 || type == 9 || type == 11;
    int xyz = type == 4 || type == 6 || type == 8 || type == 10 || type == 12;
    uint32_t n = item_count(src);
    int in_item = rd16(src, 42);
    uint8_t out_type = type == 1 ? 4 : sphere ? type + 1 : type;
    int out_item = xyz ? in_item : out_type == 4 ? 26 : 30;
    uint32_t have = 0;
    if (hdr == 0 || !(sphere || xyz) || (sphere && in_item < SPHERE_ITEM))
        goto fail;
    if (append && rd16(dest, 0) == 0x176A && dest[38] == out_type && rd16(dest, 42) == out_item && header_length(dest) == 70)
        have = item_count(dest);
    if (70 + (uint64_t)(have + n) * out_item > (uint64_t)dest_size || 70 + (uint64_t)(have + n) * out_item > MAX_PACKET)
        goto fail;
    if (have == 0)
    {
        memcpy(dest, src, hdr);
        memset(dest + hdr, 0, 70 - hdr);
        dest[38] = out_type;
        wr16(dest, 42, out_item);
    }
    set_item_count(dest, have + n);
    wr32(dest, 10, 70 + (have + n) * out_item);
    uint8_t *out = dest + 70 + have * out_item;
    if (xyz)
        memcpy(out, src + hdr, (size_t)n * in_item);
    else
        for (uint32_t i = 0; i < n; i++)
            sphere_point(src + hdr + (size_t)i * in_item, out + (size_t)i * out_item, out_type == 4, src[48] & 2);
    return 1;
fail:
    if (!append)
        memset(dest, 0, dest_size < 70 ? dest_size : 70);
    return 0;
}

/* Reads the next packet of a recording into p, with the 70-byte header the device sends;
 * 0 at the end of the file or at a bad packet. */
static int read_packet(FILE *f, uint8_t *p)
{
    if (fread(p, 1, 44, f) != 44)
        return 0;
    uint32_t size = rd32(p, 10);
    if (rd16(p, 0) != 0x176A || size < 44 || size > MAX_PACKET || fread(p + 44, 1, size - 44, f) != size - 44)
        return 0;
    if (header_length(p) == 54)
    {
        memmove(p + 70, p + 54, size - 54);
        memset(p + 54, 0, 16);
        wr32(p, 10, size + 16);
    }
    return 1;
}

/* The device: plays the recording frame by frame until stopped. */
static void *replay(void *arg)
{
    struct lidar *l = arg;
    const char *path = getenv(REPLAY_ENV);
    FILE *f = path ? fopen(path, "rb") : NULL;
    uint8_t pkt[MAX_PACKET + 16];
    uint64_t offset = 0, last = 0;
    int started = 0, in_pass = 0, rewound = 0;
    struct timespec due, now;
    if (!f)
    {
        lidar_log(LOG_ERROR, "replay", "cannot open the recording %s=%s", REPLAY_ENV, path ? path : "(unset)");
        return NULL;
    }
    lidar_log(LOG_INFO, "replay", "playing %s", path);
    clock_gettime(CLOCK_MONOTONIC, &due);
    while (atomic_load(&l->running))
    {
        if (!read_packet(f, pkt))
        {
            if (in_pass == 0)
            {
                lidar_log(LOG_ERROR, "replay", "no packets in %s", path);
                break;
            }
            rewind(f);
            in_pass = 0;
            rewound = 1;
            continue;
        }
        uint64_t id = rd64(pkt, 26);
        if (rewound)
            offset = last + 1 - id;
        rewound = 0;
        id += offset;
        wr64(pkt, 26, id);
        if (started && id != last)
        {
            /* next frame: wait for its time */
            due.tv_nsec += FRAME_NS;
            if (due.tv_nsec >= 1000000000L)
            {
                due.tv_sec++;
                due.tv_nsec -= 1000000000L;
            }
            clock_gettime(CLOCK_MONOTONIC, &now);
            if (now.tv_sec > due.tv_sec || (now.tv_sec == due.tv_sec && now.tv_nsec > due.tv_nsec))
                due = now;
            clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &due, NULL);
            if (!atomic_load(&l->running))
                break;
        }
        started = 1;
        last = id;
        in_pass++;
        if (l->on_data)
            l->on_data(l->handle, l->ctx, pkt);
    }
    fclose(f);
    return NULL;
}

const char *inno_api_version(void)
{
    return "1.0.0-replay";
}

int32_t inno_lidar_open_live(const char *name, const char *lidar_ip, uint16_t port, int32_t protocol, int32_t udp_port)
{
    for (int i = 0; i < MAX_LIDARS; i++)
    {
        if (!lidars[i].used)
        {
            memset(&lidars[i], 0, sizeof lidars[i]);
            lidars[i].used = 1;
            lidars[i].handle = i + 1;
            lidars[i].udp_port = udp_port;
            lidars[i].sock = -1;
            lidar_log(LOG_INFO, "open_live", "%s %s:%u protocol %d udp port %d", name, lidar_ip, port, protocol, udp_port);
            return i + 1;
        }
    }
    lidar_log(LOG_ERROR, "open_live", "too many lidars open");
    return -1;
}

/* The model answers when the device (the recording) can be reached. */
int32_t inno_lidar_get_model(int32_t handle, char *buffer, int32_t buffer_len)
{
    const char *path = getenv(REPLAY_ENV);
    if (!find(handle) || !path || access(path, R_OK) != 0)
        return -1;
    snprintf(buffer, buffer_len, "%s", "REPLAY");
    return 0;
}

void inno_lidar_log_callback(log_callback callback, void *ctx)
{
    log_cb = callback;
    log_ctx = ctx;
}

int32_t inno_lidar_set_callbacks(int32_t handle, message_callback message, data_callback data, void *status, void *host_time, void *ctx)
{
    struct lidar *l = find(handle);
    if (!l)
        return -1;
    l->on_message = message;
    l->on_data = data;
    l->ctx = ctx;
    return 0;
}

int32_t inno_lidar_set_config_name_value(int32_t handle, const char *name, const char *value)
{
    return find(handle) ? 0 : -1;
}

/* Takes the UDP port as a receiving client does, then starts the device. */
int32_t inno_lidar_start(int32_t handle)
{
    struct lidar *l = find(handle);
    struct sockaddr_in addr = { 0 };
    if (!l || l->has_thread)
        return -1;
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)l->udp_port);
    l->sock = socket(AF_INET, SOCK_DGRAM, 0);
    if (l->sock < 0 || bind(l->sock, (struct sockaddr *)&addr, sizeof addr) != 0)
    {
        lidar_log(LOG_ERROR, "start", "bind_udp_port_ failed, port is %d", l->udp_port);
        if (l->sock >= 0)
            close(l->sock);
        l->sock = -1;
        return -1;
    }
    atomic_store(&l->running, 1);
    if (pthread_create(&l->thread, NULL, replay, l) != 0)
    {
        atomic_store(&l->running, 0);
        return -1;
    }
    l->has_thread = 1;
    return 0;
}

/* Ends the device; no data callback after it returns. */
int32_t inno_lidar_stop(int32_t handle)
{
    struct lidar *l = find(handle);
    if (!l)
        return -1;
    atomic_store(&l->running, 0);
    if (l->has_thread)
        pthread_join(l->thread, NULL);
    l->has_thread = 0;
    if (l->sock >= 0)
        close(l->sock);
    l->sock = -1;
    return 0;
}

int32_t inno_lidar_close(int32_t handle)
{
    if (inno_lidar_stop(handle) != 0)
        return -1;
    lidars[handle - 1].used = 0;
    return 0;
}
