// Stand-in for the native PDF engine GalleFen.dll: image areas of page content editing (ImageEdit, ImageClip and
// ImageReplace regions, image selection): placed image XObjects, images read from PNG/JPEG files or BGRA pixels.
#include "edit.h"
#include <qpdf/Pl_Flate.hh>
#include <qpdf/Pl_String.hh>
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
static std::string read_file(const std::string& path) {
    std::string data;
    FILE* f = fopen(path.c_str(), "rb");
    if (!f) return data;
    char buf[65536];
    for (size_t n; (n = fread(buf, 1, sizeof buf, f)) > 0;) data.append(buf, n);
    fclose(f);
    return data;
}

static QPDFObjectHandle image_stream(QPDF& q, int w, int h, const char* cs, const std::string& data) {
    QPDFObjectHandle img = q.newStream(data);
    img.getDict().replaceKey("/Type", QPDFObjectHandle::newName("/XObject"));
    img.getDict().replaceKey("/Subtype", QPDFObjectHandle::newName("/Image"));
    img.getDict().replaceKey("/Width", QPDFObjectHandle::newInteger(w));
    img.getDict().replaceKey("/Height", QPDFObjectHandle::newInteger(h));
    img.getDict().replaceKey("/ColorSpace", QPDFObjectHandle::newName(cs));
    img.getDict().replaceKey("/BitsPerComponent", QPDFObjectHandle::newInteger(8));
    return img;
}

// pixels: 4 bytes each, in the order given by `order` (indexes of R, G, B, A)
static QPDFObjectHandle image_from_pixels(QPDF& q, const unsigned char* px, int w, int h, const int order[4]) {
    if (!px || w <= 0 || h <= 0) return QPDFObjectHandle();
    std::string rgb, alpha;
    bool opaque = true;
    for (size_t i = 0; i < size_t(w) * h; ++i, px += 4) {
        for (int c = 0; c < 3; ++c) rgb += char(px[order[c]]);
        alpha += char(px[order[3]]);
        opaque = opaque && px[order[3]] == 255;
    }
    QPDFObjectHandle img = image_stream(q, w, h, "/DeviceRGB", rgb);
    if (!opaque) img.getDict().replaceKey("/SMask", image_stream(q, w, h, "/DeviceGray", alpha));
    return img;
}

static uint32_t be32(const std::string& s, size_t i) {
    return uint32_t((unsigned char)s[i]) << 24 | uint32_t((unsigned char)s[i + 1]) << 16 |
           uint32_t((unsigned char)s[i + 2]) << 8 | (unsigned char)s[i + 3];
}

// 8-bit, non-interlaced PNG (grey, RGB, palette, grey+alpha, RGBA) to RGBA pixels
static bool decode_png(const std::string& f, int& w, int& h, std::string& rgba) {
    if (f.size() < 33 || f.compare(1, 3, "PNG") != 0) return false;
    w = be32(f, 16); h = be32(f, 20);
    int depth = (unsigned char)f[24], type = (unsigned char)f[25], interlace = (unsigned char)f[28];
    static const int channels[] = {1, 0, 3, 1, 2, 0, 4};
    if (depth != 8 || interlace || type > 6 || !channels[type] || w <= 0 || h <= 0) return false;
    std::string idat, palette, raw;
    for (size_t i = 8; i + 8 <= f.size();) {
        uint32_t len = be32(f, i);
        std::string kind = f.substr(i + 4, 4);
        if (i + 12 + len > f.size()) break;
        if (kind == "IDAT") idat += f.substr(i + 8, len);
        else if (kind == "PLTE") palette = f.substr(i + 8, len);
        i += 12 + len;
    }
    try {
        Pl_String sink("png", nullptr, raw);
        Pl_Flate inflate("png", &sink, Pl_Flate::a_inflate);
        inflate.write((unsigned char*)idat.data(), idat.size());
        inflate.finish();
    } catch (std::exception&) {
        return false;
    }
    int bpp = channels[type];
    size_t stride = size_t(w) * bpp;
    if (raw.size() < (stride + 1) * h) return false;
    std::vector<unsigned char> prev(stride, 0), row(stride);
    rgba.clear();
    for (int y = 0; y < h; ++y) {
        const unsigned char* src = (const unsigned char*)raw.data() + y * (stride + 1);
        for (size_t x = 0; x < stride; ++x) {
            int a = x >= size_t(bpp) ? row[x - bpp] : 0, b = prev[x], c = x >= size_t(bpp) ? prev[x - bpp] : 0;
            int p = a + b - c, pa = std::abs(p - a), pb = std::abs(p - b), pc = std::abs(p - c);
            int pred[] = {0, a, b, (a + b) / 2, pa <= pb && pa <= pc ? a : pb <= pc ? b : c};
            row[x] = (unsigned char)(src[1 + x] + (src[0] < 5 ? pred[src[0]] : 0));
        }
        for (int x = 0; x < w; ++x) {
            const unsigned char* s = &row[size_t(x) * bpp];
            unsigned char px[4] = {s[0], s[0], s[0], 255};
            if (type == 2 || type == 6) { px[1] = s[1]; px[2] = s[2]; }
            if (type == 6) px[3] = s[3];
            if (type == 4) px[3] = s[1];
            if (type == 3) {
                if (size_t(s[0]) * 3 + 2 >= palette.size()) return false;
                for (int c = 0; c < 3; ++c) px[c] = palette[s[0] * 3 + c];
            }
            rgba.append((char*)px, 4);
        }
        prev = row;
    }
    return true;
}

// An image file as an image XObject: JPEG data kept as it is (DCTDecode), PNG decoded; smask: a PNG whose grey is the alpha.
static QPDFObjectHandle image_from_file(QPDF& q, const std::string& path, const std::string& smaskPath) {
    std::string f = read_file(path), rgba;
    int w = 0, h = 0;
    QPDFObjectHandle img;
    if (f.size() > 4 && (unsigned char)f[0] == 0xFF && (unsigned char)f[1] == 0xD8) {
        for (size_t i = 2; i + 9 < f.size() && (unsigned char)f[i] == 0xFF;) {
            int marker = (unsigned char)f[i + 1];
            size_t len = ((unsigned char)f[i + 2] << 8) | (unsigned char)f[i + 3];
            if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
                h = ((unsigned char)f[i + 5] << 8) | (unsigned char)f[i + 6];
                w = ((unsigned char)f[i + 7] << 8) | (unsigned char)f[i + 8];
                int n = (unsigned char)f[i + 9];
                img = image_stream(q, w, h, n == 1 ? "/DeviceGray" : n == 4 ? "/DeviceCMYK" : "/DeviceRGB", "");
                img.replaceStreamData(f, QPDFObjectHandle::newName("/DCTDecode"), QPDFObjectHandle::newNull());
                break;
            }
            i += 2 + len;
        }
    } else if (decode_png(f, w, h, rgba)) {
        static const int order[4] = {0, 1, 2, 3};
        img = image_from_pixels(q, (const unsigned char*)rgba.data(), w, h, order);
    }
    int mw, mh;
    if (img.isStream() && !smaskPath.empty() && decode_png(read_file(smaskPath), mw, mh, rgba)) {
        std::string alpha;
        for (size_t i = 0; i < rgba.size(); i += 4) alpha += rgba[i];
        img.getDict().replaceKey("/SMask", image_stream(q, mw, mh, "/DeviceGray", alpha));
    }
    return img;
}

static const int kBGRA[4] = {2, 1, 0, 3};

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
    return new_image_area(ep, image_from_pixels(*ep->page.getOwningQPDF(), data, w, h, kBGRA), rect, addUndo);
}
EXPORT EditArea* CreateNewImageArea2(Page* p, EditPage* ep, CRect rect, const char16_t* path, const char16_t* smask, BOOL32 addUndo) {
    return new_image_area(ep, image_from_file(*ep->page.getOwningQPDF(), utf8(path), utf8(smask)), rect, addUndo);
}

static EditArea* replace_image(EditArea* a, QPDFObjectHandle img, CRect rect, BOOL32 addUndo) {
    if (!a || a->text || !img.isStream()) return nullptr;
    edit_begin_change(a->ep, addUndo);
    place_image(a, img, rect);
    edit_changed(a->ep);
    return a;
}
EXPORT EditArea* ReplaceImageArea(Page* p, EditPage* ep, EditArea* a, CRect rect, const unsigned char* data, int w, int h, BOOL32 addUndo) {
    return replace_image(a, image_from_pixels(*ep->page.getOwningQPDF(), data, w, h, kBGRA), rect, addUndo);
}
EXPORT EditArea* ReplaceImageArea2(Page* p, EditPage* ep, EditArea* a, CRect rect, const char16_t* path, const char16_t* smask, BOOL32 addUndo) {
    return replace_image(a, image_from_file(*ep->page.getOwningQPDF(), utf8(path), utf8(smask)), rect, addUndo);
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
static bool write_bmp(const std::string& path, const std::string& rgb, int w, int h, int outW, int outH) {
    size_t stride = (size_t(outW) * 3 + 3) & ~size_t(3);
    std::string file(54 + stride * outH, '\0');
    auto le32 = [&](size_t at, uint32_t v) { for (int i = 0; i < 4; ++i) file[at + i] = char(v >> (8 * i)); };
    file[0] = 'B'; file[1] = 'M';
    le32(2, uint32_t(file.size())); le32(10, 54); le32(14, 40); le32(18, outW); le32(22, outH);
    file[26] = 1; file[28] = 24;
    le32(34, uint32_t(stride * outH)); le32(38, 2835); le32(42, 2835);
    for (int y = 0; y < outH; ++y)
        for (int x = 0; x < outW; ++x) {
            size_t src = (size_t(y) * h / outH * w + size_t(x) * w / outW) * 3;
            size_t dst = 54 + size_t(outH - 1 - y) * stride + size_t(x) * 3;
            for (int c = 0; c < 3; ++c) file[dst + c] = rgb[src + 2 - c];
        }
    FILE* f = fopen(path.c_str(), "wb");
    if (!f) return false;
    bool ok = fwrite(file.data(), 1, file.size(), f) == file.size();
    return fclose(f) == 0 && ok;
}

// The image's samples as RGB (8-bit grey, RGB, CMYK or ICC-based colour).
static bool image_rgb(QPDFObjectHandle img, int& w, int& h, std::string& rgb) {
    QPDFObjectHandle d = img.getDict(), cs = d.getKey("/ColorSpace");
    w = d.getKey("/Width").isInteger() ? d.getKey("/Width").getIntValueAsInt() : 0;
    h = d.getKey("/Height").isInteger() ? d.getKey("/Height").getIntValueAsInt() : 0;
    int n = 0;
    if (cs.isName()) n = cs.getName() == "/DeviceGray" ? 1 : cs.getName() == "/DeviceRGB" ? 3 : cs.getName() == "/DeviceCMYK" ? 4 : 0;
    else if (cs.isArray() && cs.getArrayItem(0).isName() && cs.getArrayItem(0).getName() == "/ICCBased" && cs.getArrayItem(1).isStream())
        n = cs.getArrayItem(1).getDict().getKey("/N").isInteger() ? cs.getArrayItem(1).getDict().getKey("/N").getIntValueAsInt() : 0;
    if (!n || w <= 0 || h <= 0 || !d.getKey("/BitsPerComponent").isInteger() || d.getKey("/BitsPerComponent").getIntValue() != 8) return false;
    std::string raw;
    try {
        auto buf = img.getStreamData(qpdf_dl_all);
        raw.assign((const char*)buf->getBuffer(), buf->getSize());
    } catch (std::exception&) {
        return false;
    }
    if (raw.size() < size_t(w) * h * n) return false;
    rgb.clear();
    for (size_t i = 0; i < size_t(w) * h; ++i) {
        const unsigned char* s = (const unsigned char*)raw.data() + i * n;
        for (int c = 0; c < 3; ++c) rgb += char(n == 1 ? s[0] : n == 4 ? (255 - s[c]) * (255 - s[3]) / 255 : s[c]);
    }
    return true;
}

static bool extract(EditArea* a, const char16_t* path, float width, float height) {
    int w, h;
    std::string rgb;
    if (!a || a->text || !image_rgb(a->xobj, w, h, rgb)) return false;
    return write_bmp(utf8(path), rgb, w, h, width >= 1 ? int(width) : w, height >= 1 ? int(height) : h);
}
EXPORT bool ExtractImageArea(EditArea* a, const char16_t* path) { return extract(a, path, 0, 0); }
EXPORT bool ExtractThumbImage(EditArea* a, const char16_t* path, float width, float height) { return extract(a, path, width, height); }
