// Stand-in for the native PDF engine GalleFen.dll: image areas of page content editing (ImageEdit, ImageClip and
// ImageReplace regions, image selection): placed image XObjects, images read from PNG/JPEG files or BGRA pixels.
#include "edit.h"
#include "image.h"
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <sstream>

Box edit_image_frame(const EditArea* a) { return edit_transform_box(a->m, {0, 0, 1, 1}); }
Box edit_image_shown(const EditArea* a) {
    return a->hasClip ? edit_box_intersect(edit_image_frame(a), a->clip) : edit_image_frame(a);
}

std::string edit_image_content(EditPage* ep, const EditArea* a) {
    std::ostringstream s;
    s << "q\n";
    if (a->hasClip)
        s << edit_num(a->clip.llx) << " " << edit_num(a->clip.lly) << " " << edit_num(a->clip.urx - a->clip.llx) << " "
          << edit_num(a->clip.ury - a->clip.lly) << " re W n\n";
    if (a->alpha < 1) s << edit_alpha_gs(ep->page, a->alpha) << " gs\n";
    for (double v : a->m) s << edit_num(v) << " ";
    s << "cm " << edit_xobject_name(ep->page, a->xobj) << " Do\nQ\n";
    return s.str();
}

// ---- images in: BGRA pixels (as the SDK hands them), PNG and JPEG files ----
static QPDFObjectHandle image_from_pixels(QPDF& q, const unsigned char* bgra, int w, int h) {
    return bgra && w > 0 && h > 0 ? image_from_bgra(q, bgra, w, h) : QPDFObjectHandle();
}

static void place_image(EditArea* a, QPDFObjectHandle img, CRect rect) {
    Box b = from_page_space(a->ep->page, rect);
    double m[6] = {b.urx - b.llx, 0, 0, b.ury - b.lly, b.llx, b.lly};
    std::copy(m, m + 6, a->m);
    a->xobj = img;
    a->hasClip = false;
}

static EditArea* new_image_area(EditPage* ep, QPDFObjectHandle img, CRect rect, BOOL32 addUndo) {
    if (!img.isStream()) return nullptr;
    edit_begin_change(ep, addUndo);
    EditArea* a = edit_new_area(ep, false);
    place_image(a, img, rect);
    ep->areas.push_back(a);
    edit_changed(ep);
    return a;
}

EXPORT EditArea* CreateNewImageArea(Page* p, EditPage* ep, CRect rect, const unsigned char* data, int w, int h, BOOL32 addUndo) {
    return new_image_area(ep, image_from_pixels(*ep->page.getOwningQPDF(), data, w, h), rect, addUndo);
}
EXPORT EditArea* CreateNewImageArea2(Page* p, EditPage* ep, CRect rect, const char16_t* path, const char16_t* smask, BOOL32 addUndo) {
    return new_image_area(ep, image_from_files(*ep->page.getOwningQPDF(), utf8(path), utf8(smask)), rect, addUndo);
}

static EditArea* replace_image(EditArea* a, QPDFObjectHandle img, CRect rect, BOOL32 addUndo) {
    if (!a || a->text || !img.isStream()) return nullptr;
    edit_begin_change(a->ep, addUndo);
    place_image(a, img, rect);
    edit_changed(a->ep);
    return a;
}
EXPORT EditArea* ReplaceImageArea(Page* p, EditPage* ep, EditArea* a, CRect rect, const unsigned char* data, int w, int h, BOOL32 addUndo) {
    return replace_image(a, image_from_pixels(*ep->page.getOwningQPDF(), data, w, h), rect, addUndo);
}
EXPORT EditArea* ReplaceImageArea2(Page* p, EditPage* ep, EditArea* a, CRect rect, const char16_t* path, const char16_t* smask, BOOL32 addUndo) {
    return replace_image(a, image_from_files(*ep->page.getOwningQPDF(), utf8(path), utf8(smask)), rect, addUndo);
}

// ---- placement: rotate, mirror, clip, move, opacity ----
static bool transform(EditArea* a, const double t[6], BOOL32 addUndo) {
    if (!a || a->text) return false;
    edit_begin_change(a->ep, addUndo);
    edit_mat_mul(a->m, t, a->m);
    if (a->hasClip) a->clip = edit_transform_box(t, a->clip);
    edit_changed(a->ep);
    return true;
}

// Angles are degrees, clockwise as the page is seen.
EXPORT int GetImageRotate(EditArea* a) {
    const double* m = a->m;
    double deg = (m[0] * m[3] - m[1] * m[2] >= 0 ? std::atan2(m[1], m[0]) : std::atan2(-m[2], m[3])) * 180 / M_PI;
    return ((int(std::lround(-deg)) % 360) + 360) % 360;
}
EXPORT bool RotateImage(EditArea* a, int angle, BOOL32 addUndo) {
    Box c = edit_image_shown(a);
    double cx = (c.llx + c.urx) / 2, cy = (c.lly + c.ury) / 2, r = -angle * M_PI / 180;
    double cs = std::cos(r), sn = std::sin(r);
    double t[6] = {cs, sn, -sn, cs, cx - cx * cs + cy * sn, cy - cx * sn - cy * cs};
    return transform(a, t, addUndo);
}
// Mirrors flip the image inside its own frame.
static bool mirror(EditArea* a, const double f[6], BOOL32 addUndo) {
    if (!a || a->text) return false;
    edit_begin_change(a->ep, addUndo);
    edit_mat_mul(f, a->m, a->m);
    edit_changed(a->ep);
    return true;
}
EXPORT bool HorizontalMirrorImage(EditArea* a, BOOL32 addUndo) {
    static const double f[6] = {-1, 0, 0, 1, 1, 0};
    return mirror(a, f, addUndo);
}
EXPORT bool VerticalMirrorImage(EditArea* a, BOOL32 addUndo) {
    static const double f[6] = {1, 0, 0, -1, 0, 1};
    return mirror(a, f, addUndo);
}

EXPORT bool GetClipRect(Page* p, EditArea* a, CRect* r) {
    if (!a || a->text) return false;
    *r = to_page_space(a->ep->page, edit_image_shown(a));
    return true;
}
EXPORT bool CutWithRect(Page* p, EditArea* a, CRect rect, BOOL32 addUndo) {
    if (!a || a->text) return false;
    Box cut = edit_box_intersect(edit_image_shown(a), from_page_space(a->ep->page, rect));
    if (cut.urx <= cut.llx || cut.ury <= cut.lly) return false;
    edit_begin_change(a->ep, addUndo);
    a->clip = cut;
    a->hasClip = true;
    edit_changed(a->ep);
    return true;
}
// The shown part of the image moves and scales onto the rect.
EXPORT bool SetClipRect(Page* p, EditArea* a, CRect rect, BOOL32 addUndo) {
    if (!a || a->text) return false;
    Box from = edit_image_shown(a), to = from_page_space(a->ep->page, rect);
    if (from.urx <= from.llx || from.ury <= from.lly) return false;
    double sx = (to.urx - to.llx) / (from.urx - from.llx), sy = (to.ury - to.lly) / (from.ury - from.lly);
    double t[6] = {sx, 0, 0, sy, to.llx - from.llx * sx, to.lly - from.lly * sy};
    return transform(a, t, addUndo);
}

EXPORT float GetImageTransparency(EditArea* a) { return a ? a->alpha : 0; }
EXPORT bool SetImageTransparency(EditArea* a, float alpha, BOOL32 addUndo) {
    if (!a || a->text) return false;
    edit_begin_change(a->ep, addUndo);
    a->alpha = std::max(0.f, std::min(1.f, alpha));
    edit_changed(a->ep);
    return true;
}

// ---- images out: the image's pixels as a 24-bit BMP file ----
static bool write_bmp(const std::string& path, const std::string& bgra, int w, int h, int outW, int outH) {
    size_t stride = (size_t(outW) * 3 + 3) & ~size_t(3);
    std::string file(54 + stride * outH, '\0');
    auto le32 = [&](size_t at, uint32_t v) { for (int i = 0; i < 4; ++i) file[at + i] = char(v >> (8 * i)); };
    file[0] = 'B'; file[1] = 'M';
    le32(2, uint32_t(file.size())); le32(10, 54); le32(14, 40); le32(18, outW); le32(22, outH);
    file[26] = 1; file[28] = 24;
    le32(34, uint32_t(stride * outH)); le32(38, 2835); le32(42, 2835);
    for (int y = 0; y < outH; ++y)
        for (int x = 0; x < outW; ++x) {
            size_t src = (size_t(y) * h / outH * w + size_t(x) * w / outW) * 4;
            size_t dst = 54 + size_t(outH - 1 - y) * stride + size_t(x) * 3;
            for (int c = 0; c < 3; ++c) file[dst + c] = bgra[src + c];
        }
    FILE* f = fopen(path.c_str(), "wb");
    if (!f) return false;
    bool ok = fwrite(file.data(), 1, file.size(), f) == file.size();
    return fclose(f) == 0 && ok;
}

static bool extract(EditArea* a, const char16_t* path, float width, float height) {
    int w, h;
    std::string bgra;
    if (!a || a->text || !image_pixels(a->xobj, w, h, bgra)) return false;
    return write_bmp(utf8(path), bgra, w, h, width >= 1 ? int(width) : w, height >= 1 ? int(height) : h);
}
EXPORT bool ExtractImageArea(EditArea* a, const char16_t* path) { return extract(a, path, 0, 0); }
EXPORT bool ExtractThumbImage(EditArea* a, const char16_t* path, float width, float height) { return extract(a, path, width, height); }
