// Stand-in for the native PDF engine GalleFen.dll: the page background (a colour or an image) written behind the pages' content.
#include "pagemark.h"
#include <algorithm>
#include <cmath>

// The settings are kept in the catalog under /GFBackground; what is written on the pages carries the same key.
struct Background {
    Doc* doc;
    QPDFObjectHandle s;
};

static const char* KEY = "/GFBackground";

EXPORT Background* InitBackground(Doc* d) {
    if (!d || !d->pdf) return nullptr;
    QPDFObjectHandle stored = d->pdf->getRoot().getKey(KEY);
    return new Background{d, stored.isDictionary() ? mark_copy(*d->pdf, stored) : QPDFObjectHandle::parse(
        "<< /Type 0 /Opacity 1 /Scale 1 /Rotation 0 /HAlign 1 /VAlign 1 /HOffset 0 /VOffset 0 /View true /Print true"
        " /Pages () /Color [1 1 1] /ScaleType 0 >>")};
}
EXPORT void ReleaseBackground(Background* b) { delete b; }

static void set(Background* b, const char* key, double v) { b->s.replaceKey(key, QPDFObjectHandle::newReal(v, 4)); }
EXPORT int GetBackgroundType(Background* b) { return (int)mark_num(b->s, "/Type", 0); }
EXPORT void SetBackgroundType(Background* b, int v) { set(b, "/Type", v); }
EXPORT float GetBackgroundOpacity(Background* b) { return (float)mark_num(b->s, "/Opacity", 1); }
EXPORT void SetBackgroundOpacity(Background* b, float v) { set(b, "/Opacity", v); }
EXPORT float GetBackgroundScale(Background* b) { return (float)mark_num(b->s, "/Scale", 1); }
EXPORT void SetBackgroundScale(Background* b, float v) { set(b, "/Scale", v); }
EXPORT float GetBackgroundRotation(Background* b) { return (float)mark_num(b->s, "/Rotation", 0); }
EXPORT void SetBackgroundRotation(Background* b, float v) { set(b, "/Rotation", v); }
EXPORT int GetBackgroundHorizalign(Background* b) { return (int)mark_num(b->s, "/HAlign", 1); }
EXPORT void SetBackgroundHorizalign(Background* b, int v) { set(b, "/HAlign", v); }
EXPORT int GetBackgroundVertalign(Background* b) { return (int)mark_num(b->s, "/VAlign", 1); }
EXPORT void SetBackgroundVertalign(Background* b, int v) { set(b, "/VAlign", v); }
EXPORT float GetBackgroundHorizvalue(Background* b) { return (float)mark_num(b->s, "/HOffset", 0); }
EXPORT void SetBackgroundHorizvalue(Background* b, float v) { set(b, "/HOffset", v); }
EXPORT float GetBackgroundVertvalue(Background* b) { return (float)mark_num(b->s, "/VOffset", 0); }
EXPORT void SetBackgroundVertvalue(Background* b, float v) { set(b, "/VOffset", v); }
EXPORT bool GetBackgroundAllowsView(Background* b) { return mark_num(b->s, "/View", 1); }
EXPORT void SetBackgroundAllowsView(Background* b, BOOL32 v) { b->s.replaceKey("/View", QPDFObjectHandle::newBool(v)); }
EXPORT bool GetBackgroundAllowsPrint(Background* b) { return mark_num(b->s, "/Print", 1); }
EXPORT void SetBackgroundAllowsPrint(Background* b, BOOL32 v) { b->s.replaceKey("/Print", QPDFObjectHandle::newBool(v)); }
EXPORT char16_t* GetBackgroundPages(Background* b) { return ret_u16(pdf_text(b->s.getKey("/Pages"))); }
EXPORT void SetBackgroundPages(Background* b, const char* pages) { b->s.replaceKey("/Pages", pdf_string(str8(pages))); }

EXPORT bool GetBackgroundColor(Background* b, float* r, float* g, float* bl) {
    float rgb[3];
    mark_rgb(b->s.getKey("/Color"), rgb);
    *r = rgb[0], *g = rgb[1], *bl = rgb[2];
    return b->s.getKey("/Color").isArray();
}
EXPORT void SetBackgroundColor(Background* b, float r, float g, float bl) {
    b->s.replaceKey("/Color", QPDFObjectHandle::newArray({QPDFObjectHandle::newReal(r, 4), QPDFObjectHandle::newReal(g, 4),
                                                          QPDFObjectHandle::newReal(bl, 4)}));
}

EXPORT void GetBackgroundImageSize(Background* b, int* width, int* height) {
    QPDFObjectHandle image = b->s.getKey("/Image");
    *width = image.isStream() ? (int)mark_num(image.getDict(), "/Width", 0) : 0;
    *height = image.isStream() ? (int)mark_num(image.getDict(), "/Height", 0) : 0;
}
EXPORT void GetBackgroundImage(Background* b, unsigned char* bmp) {
    int w, h;
    std::string bgra;
    if (bmp && image_pixels(b->s.getKey("/Image"), w, h, bgra)) memcpy(bmp, bgra.data(), bgra.size());
}
EXPORT bool SetBackgroundBitmap(Background* b, const unsigned char* data, int width, int height, int scaleType) {
    if (!data || width <= 0 || height <= 0) return false;
    b->s.replaceKey("/Image", image_from_bgra(*b->doc->pdf, data, width, height));
    set(b, "/ScaleType", scaleType);
    return true;
}
EXPORT bool SetBackgroundImage(Background* b, const char16_t* path, const char16_t* smaskPath, int scaleType) {
    QPDFObjectHandle image = image_from_files(*b->doc->pdf, utf8(path), utf8(smaskPath));
    if (!image.isStream()) return false;
    b->s.replaceKey("/Image", image);
    set(b, "/ScaleType", scaleType);
    return true;
}

// The colour fills the page's crop box; the image is sized by its C_Scale_Type and the scale, placed by alignment
// and offsets (page space) and turned about its centre.
static std::string background_content(QPDFObjectHandle s, QPDFObjectHandle page) {
    std::string out = mark_opacity(page, (float)mark_num(s, "/Opacity", 1)) + " gs\n";
    Box c = page_box(page, "/CropBox");
    if (mark_num(s, "/Type", 0) == 0) {
        float rgb[3];
        mark_rgb(s.getKey("/Color"), rgb);
        return out + QUtil::double_to_string(rgb[0], 4) + " " + QUtil::double_to_string(rgb[1], 4) + " " +
               QUtil::double_to_string(rgb[2], 4) + " rg " + QUtil::double_to_string(c.llx, 2) + " " +
               QUtil::double_to_string(c.lly, 2) + " " + QUtil::double_to_string(c.urx - c.llx, 2) + " " +
               QUtil::double_to_string(c.ury - c.lly, 2) + " re f\n";
    }
    QPDFObjectHandle image = s.getKey("/Image");
    if (!image.isStream()) return "";
    double W = c.urx - c.llx, H = c.ury - c.lly, iw = mark_num(image.getDict(), "/Width", 1), ih = mark_num(image.getDict(), "/Height", 1);
    double fit = std::min(W / iw, H / ih), f = 1;
    switch ((int)mark_num(s, "/ScaleType", 0)) {
        case 0: f = 0; break;                                    // fitXY: the whole crop box
        case 4: f = 1; break;                                    // center: natural size
        case 5: f = std::max(W / iw, H / ih); break;             // centerCrop
        case 6: f = std::min(1.0, fit); break;                   // centerInside
        default: f = fit;                                        // fitCenter, fitStart, fitEnd
    }
    double scale = mark_num(s, "/Scale", 1), bw = (f ? iw * f : W) * scale, bh = (f ? ih * f : H) * scale;
    int ha = (int)mark_num(s, "/HAlign", 1), va = (int)mark_num(s, "/VAlign", 1);
    double x = (ha == 0 ? 0 : ha == 2 ? W - bw : (W - bw) / 2) + mark_num(s, "/HOffset", 0);
    double y = (va == 0 ? 0 : va == 2 ? H - bh : (H - bh) / 2) + mark_num(s, "/VOffset", 0);
    double cx = c.llx + x + bw / 2, cy = c.ury - y - bh / 2;
    double a = mark_num(s, "/Rotation", 0) * M_PI / 180, co = std::cos(a), si = std::sin(a);
    double ex = cx - co * bw / 2 + si * bh / 2, ey = cy - si * bw / 2 - co * bh / 2;
    std::string m;
    for (double v : {bw * co, bw * si, -bh * si, bh * co, ex, ey}) m += QUtil::double_to_string(v, 4) + " ";
    return out + m + "cm " + mark_xobject(page, image) + " Do\n";
}

// ---- optional content: the background is one group (marked with KEY), shown and printed as the settings allow ----
// The entry `key` of a dictionary, made `empty` ("[]" or "<< >>") when it is of another kind.
static QPDFObjectHandle entry(QPDFObjectHandle dict, const char* key, const char* empty) {
    QPDFObjectHandle v = dict.getKey(key), e = QPDFObjectHandle::parse(empty);
    if (v.getTypeCode() != e.getTypeCode()) dict.replaceKey(key, v = e);
    return v;
}

// The group, or an /AS entry of the catalog's /OCProperties naming it.
static bool ours(QPDFObjectHandle h) {
    if (h.isDictionary() && h.getKey("/OCGs").isArray()) h = h.getKey("/OCGs").getArrayItem(0);
    return h.isDictionary() && h.hasKey(KEY);
}

static QPDFObjectHandle add_group(QPDFObjectHandle root, QPDFObjectHandle s) {
    const char* view = mark_num(s, "/View", 1) ? "/ON" : "/OFF";
    QPDFObjectHandle ocg = root.getOwningQPDF()->makeIndirectObject(QPDFObjectHandle::parse(
        std::string("<< /Type /OCG /Name (Background) ") + KEY + " true /Usage << /View << /ViewState " + view +
        " >> /Print << /PrintState " + (mark_num(s, "/Print", 1) ? "/ON" : "/OFF") + " >> >> >>"));
    QPDFObjectHandle oc = entry(root, "/OCProperties", "<< >>"), dflt = entry(oc, "/D", "<< >>");
    entry(oc, "/OCGs", "[]").appendItem(ocg);
    entry(dflt, view, "[]").appendItem(ocg);
    for (std::string event : {"/View", "/Print"})
        entry(dflt, "/AS", "[]").appendItem(QPDFObjectHandle::parse(root.getOwningQPDF(), "<< /Event " + event +
            " /Category [" + event + "] /OCGs [" + ocg.unparse() + "] >>"));
    return ocg;
}

static void drop_group(QPDFObjectHandle root) {
    QPDFObjectHandle oc = root.getKey("/OCProperties");
    if (!oc.isDictionary()) return;
    QPDFObjectHandle dflt = entry(oc, "/D", "<< >>");
    for (QPDFObjectHandle a : {oc.getKey("/OCGs"), dflt.getKey("/ON"), dflt.getKey("/OFF"), dflt.getKey("/AS")})
        for (int i = a.isArray() ? a.getArrayNItems() - 1 : -1; i >= 0; --i)
            if (ours(a.getArrayItem(i))) a.eraseItem(i);
    if (!oc.getKey("/OCGs").isArray() || !oc.getKey("/OCGs").getArrayNItems()) root.removeKey("/OCProperties");
}

static void clear(Doc* d) {
    mark_remove(d, KEY);
    d->pdf->getRoot().removeKey(KEY);
    drop_group(d->pdf->getRoot());
}

EXPORT void UpdateBackground(Background* b) {
    Doc* d = b->doc;
    clear(d);
    d->pdf->getRoot().replaceKey(KEY, mark_copy(*d->pdf, b->s));
    QPDFObjectHandle ocg = add_group(d->pdf->getRoot(), b->s);
    auto pages = doc_pages(d);
    for (int i : mark_pages(pdf_text(b->s.getKey("/Pages")), (int)pages.size())) {
        std::string content = background_content(b->s, pages[i]);
        if (!content.empty())
            mark_add(pages[i], KEY, QPDFObjectHandle::newBool(true), "/OC " + mark_oc(pages[i], ocg) + " BDC\n" + content + "EMC\n", false);
    }
}
EXPORT void ClearBackground(Background* b) { clear(b->doc); }
