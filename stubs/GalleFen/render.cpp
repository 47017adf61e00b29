// Stand-in for the native PDF engine GalleFen.dll: page rendering. A renderer is not rebuilt: the caller's
// 32-bit buffer (BGRA in memory, as Format32bppArgb) gets the page's background colour (0xAARRGGBB) at the size asked.
#include "common.h"
#include <algorithm>
#include <cmath>

static void fill_background(uint32_t* bmp, long pixels, uint32_t bgColor) {
    if (bmp) std::fill(bmp, bmp + pixels, bgColor);
}

EXPORT void RenderPageBitmap(Page* p, int x, int y, int width, int height, uint32_t bgColor, uint32_t* bmp, int flag,
                             BOOL32 form) {
    if (width > 0 && height > 0) fill_background(bmp, long(width) * height, bgColor);
}

// rect: the area to draw, in pixels of the page shown at `scale`
EXPORT void RenderPageBitmapWithMatrix(Page* p, float scale, CRect rect, uint32_t bgColor, uint32_t* bmp, int flag,
                                       BOOL32 form) {
    // the caller sizes its buffer with the truncated width and height
    long width = long(std::fabs(rect.right - rect.left) + 1e-3), height = long(std::fabs(rect.bottom - rect.top) + 1e-3);
    fill_background(bmp, width * height, bgColor);
}
