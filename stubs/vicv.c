/*
 * Stand-in for the native vision library VICV.dll, which can't be had here. It keeps what ViCV and
 * ViCVCT send, copies images, cuts each camera's tile and lays it into the module mosaic. It has no
 * lens model and inspects nothing: the inspection results it hands back are those given to it
 * through StandInResult. stubs.targets builds it as an ELF file under the name VICV.dll.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned char byte;

struct camera {
    int set[21][32];            /* flags 1..20 as ViCV packs them */
    byte *image;                /* flag 100: W x H x Ch */
    byte *corrected;            /* Process 0: WO x HO x Ch */
    byte *tile;                 /* the last mosaic step's tile */
    int corrected_bytes, tile_bytes;
    int tl[2], br[2];
};

static struct camera cams[4];

/* The module mosaic: three strips stacked, 3 bytes a pixel, rows padded to four bytes. */
static byte *mosaic;
static int total_w, strip_h[3], dy_half, ct_step;

/* Inspection results given through StandInResult, by GetDataCT flag. */
static struct { byte *data; int bytes; } results[301];

static int values_sent(int flag)
{
    if (flag == 3)
        return 32;
    if (flag >= 6 && flag <= 10)
        return 16;
    return flag == 1 || flag == 2 || flag == 4 || flag == 5 || flag == 20 ? 8 : 0;
}

static int stride(void)
{
    return (total_w * 3 + 3) & ~3;
}

static int strip_top(int strip)
{
    int top = 0;
    for (int k = 0; k < strip; k++)
        top += strip_h[k];
    return top;
}

static int set_data(int i, int flag, void *data)
{
    struct camera *cam = &cams[i];
    int *wh = cam->set[1];

    if (flag == 100) {
        cam->image = realloc(cam->image, (size_t)wh[0] * wh[1] * wh[2]);
        memcpy(cam->image, data, (size_t)wh[0] * wh[1] * wh[2]);
        return 0;
    }
    int n = values_sent(flag);
    if (n == 0)
        return -1;
    memcpy(cam->set[flag], data, n * sizeof(int));
    fprintf(stderr, "VICV stand-in: camera %d flag %d:", i, flag);
    for (int k = 0; k < n; k++) {
        if (flag == 9 || flag == 10 || flag == 20)
            fprintf(stderr, " %g", ((float *)data)[k]);
        else
            fprintf(stderr, " %d", ((int *)data)[k]);
    }
    fprintf(stderr, "\n");
    return 0;
}

static void barrel_correction(struct camera *cam)
{
    int w = cam->set[1][0], h = cam->set[1][1], ch = cam->set[1][2];
    int wo = cam->set[1][4], ho = cam->set[1][5];

    cam->corrected_bytes = wo * ho * ch;
    free(cam->corrected);
    cam->corrected = calloc(cam->corrected_bytes, 1);
    for (int y = 0; cam->image && y < h && y < ho; y++)
        memcpy(cam->corrected + (size_t)y * wo * ch, cam->image + (size_t)y * w * ch, (size_t)(w < wo ? w : wo) * ch);
}

static int clip(int v, int size)
{
    return v < 0 ? 0 : v >= size ? size - 1 : v;
}

static int mosaic_step(int i, int step)
{
    struct camera *cam = &cams[i];
    int ch = cam->set[1][2], wo = cam->set[1][4], ho = cam->set[1][5];
    int *box = cam->set[3];

    if (step < 0 || step > 2 || ch < 1)
        return -1;
    cam->tl[0] = box[0]; cam->tl[1] = box[1]; cam->br[0] = box[2]; cam->br[1] = box[3];
    for (int b = 1; b < 3; b++) {
        if (box[4 * b] < cam->tl[0]) cam->tl[0] = box[4 * b];
        if (box[4 * b + 1] < cam->tl[1]) cam->tl[1] = box[4 * b + 1];
        if (box[4 * b + 2] > cam->br[0]) cam->br[0] = box[4 * b + 2];
        if (box[4 * b + 3] > cam->br[1]) cam->br[1] = box[4 * b + 3];
    }
    cam->tl[0] = clip(cam->tl[0], wo); cam->br[0] = clip(cam->br[0], wo);
    cam->tl[1] = clip(cam->tl[1], ho); cam->br[1] = clip(cam->br[1], ho);

    int tw = cam->set[6][0], th = cam->set[6][1 + step];
    cam->tile_bytes = tw * th * ch;
    free(cam->tile);
    cam->tile = calloc(cam->tile_bytes, 1);
    for (int y = 0; y < th; y++)
        for (int x = 0; x < tw; x++) {
            int sx = cam->tl[0] + x, sy = cam->tl[1] + y;
            if (cam->corrected && sx < wo && sy < ho)
                memcpy(cam->tile + ((size_t)y * tw + x) * ch, cam->corrected + ((size_t)sy * wo + sx) * ch, ch);
        }

    /* Cameras 3, 2, 1, 0 from the left, as ParametersDistances.TotalW adds its columns. */
    int left = 0, top = strip_top(step);
    for (int k = i + 1; k < 4; k++)
        left += cams[k].set[6][0];
    for (int y = 0; mosaic && y < th && y < strip_h[step]; y++)
        for (int x = 0; x < tw && left + x < total_w; x++) {
            byte *src = cam->tile + ((size_t)y * tw + x) * ch;
            byte *dst = mosaic + (size_t)(top + y) * stride() + (left + x) * 3;
            for (int c = 0; c < 3; c++)
                dst[c] = src[c < ch ? c : ch - 1];
        }
    return 0;
}

static int process(int i, int flag, void *data)
{
    if (flag == 0) {
        barrel_correction(&cams[i]);
        return 0;
    }
    return flag == 100 + i ? mosaic_step(i, ((int *)data)[0]) : -1;
}

static int get_data(int i, int flag, void *data)
{
    struct camera *cam = &cams[i];

    if (flag == 0 && cam->corrected)
        memcpy(data, cam->corrected, cam->corrected_bytes);
    else if (flag == 10 && cam->tile)
        memcpy(data, cam->tile, cam->tile_bytes);
    else if (flag == 50) {
        int tlbr[4] = { cam->tl[0], cam->tl[1], cam->br[0], cam->br[1] };
        memcpy(data, tlbr, sizeof tlbr);
    } else if (flag != 0 && flag != 10)
        return -1;
    return 0;
}

#define CAMERA(i) \
    int SetDataC##i(int flag, void *data) { return set_data(i, flag, data); } \
    int GetDataC##i(int flag, void *data) { return get_data(i, flag, data); } \
    int ProcessC##i(int flag, void *data) { return process(i, flag, data); }
CAMERA(0)
CAMERA(1)
CAMERA(2)
CAMERA(3)

int SetDataCT(int flag, void *data)
{
    int *d = data;

    if (flag != 1)
        return -1;
    total_w = d[0]; strip_h[0] = d[1]; strip_h[1] = d[2]; strip_h[2] = d[3]; dy_half = d[4];
    free(mosaic);
    mosaic = calloc((size_t)stride() * strip_top(3), 1);
    return 0;
}

int ProcessCT(int flag, void *data)
{
    if (flag != 0)
        return -1;
    ct_step = ((int *)data)[0];
    return 0;
}

static int is_result(int flag)
{
    return flag == 10 || flag == 20 || flag == 200 || flag == 210 || flag == 220 || flag == 300;
}

int GetDataCT(int flag, void *data)
{
    if (is_result(flag)) {
        memcpy(data, results[flag].data, results[flag].bytes);
        return 0;
    }
    int strip = flag == 100 ? ct_step : flag - 150;
    if (strip < 0 || strip > 2 || !mosaic)
        return -1;
    int above = flag == 100 || strip == 0 ? 0 : dy_half;
    memcpy(data, mosaic + (size_t)(strip_top(strip) - above) * stride(), (size_t)(strip_h[strip] + above) * stride());
    return 0;
}

/* Gives the result that GetDataCT hands back for flag. Where none was given, GetDataCT writes
   nothing and the caller's new buffer keeps its zeros. */
int StandInResult(int flag, const void *data, int bytes)
{
    if (!is_result(flag))
        return -1;
    results[flag].data = realloc(results[flag].data, bytes);
    results[flag].bytes = bytes;
    memcpy(results[flag].data, data, bytes);
    return 0;
}
