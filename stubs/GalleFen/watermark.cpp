// Stand-in for the native PDF engine GalleFen.dll: watermarks (text or image written into the pages' content),
// and the marked content streams that watermarks, headers/footers, Bates numbers and backgrounds are written in.
#include "pagemark.h"
#include "annot.h"
#include <algorithm>
#include <cmath>
#include <sstream>

static std::string num(double v) { return QUtil::double_to_string(v, 4) + " "; }

std::vector<int> mark_pages(const std::string& pages, int pageCount) {
    std::vector<int> out;
    if (pages.empty()) {
        for (int i = 0; i < pageCount; ++i) out.push_back(i);
        return out;
    }
    std::stringstream ss(pages);
    std::string part;
    while (std::getline(ss, part, ',')) {
        if (part.empty()) continue;
        size_t dash = part.find('-');
        int a = atoi(part.substr(0, dash).c_str());
        int b = dash == std::string::npos ? a : atoi(part.substr(dash + 1).c_str());
        for (int i = a; i <= b; ++i)
            if (i >= 0 && i < pageCount && std::find(out.begin(), out.end(), i) == out.end()) out.push_back(i);
    }
    std::sort(out.begin(), out.end());
    return out;
}

double mark_num(QPDFObjectHandle dict, const std::string& key, double def) {
    QPDFObjectHandle v = dict.getKey(key);
    if (v.isBool()) return v.getBoolValue();
    return v.isNumber() ? v.getNumericValue() : def;
}

void mark_rgb(QPDFObjectHandle color, float rgb[3]) {
    for (int i = 0; i < 3; ++i) {
        QPDFObjectHandle v = color.getArrayItem(i);
        rgb[i] = v.isNumber() ? (float)v.getNumericValue() : 0;
    }
}

QPDFObjectHandle mark_copy(QPDF& q, QPDFObjectHandle h) { return QPDFObjectHandle::parse(&q, h.unparse()); }

void mark_add(QPDFObjectHandle page, const std::string& key, QPDFObjectHandle tag, const std::string& content, bool front) {
    QPDFObjectHandle s = QPDFObjectHandle::newStream(page.getOwningQPDF(), "q\n" + content + "Q\n");
    s.getDict().replaceKey(key, tag);
    QPDFPageObjectHelper(page).addPageContents(s, !front);
}

void mark_remove(Doc* d, const std::string& key, int id) {
    for (auto& page : doc_pages(d)) {
        QPDFObjectHandle contents = page.getKey("/Contents");
        std::vector<QPDFObjectHandle> list = contents.isArray() ? contents.getArrayAsVector() : std::vector<QPDFObjectHandle>{contents};
        std::vector<QPDFObjectHandle> kept;
        std::string removed;
        for (auto& s : list) {
            QPDFObjectHandle tag = s.isStream() ? s.getDict().getKey(key) : QPDFObjectHandle::newNull();
            if (tag.isNull() || (id >= 0 && mark_num(tag, "/ID", -1) != id)) { kept.push_back(s); continue; }
            auto data = s.getStreamData();
            removed.append((const char*)data->getBuffer(), data->getSize());
        }
        if (kept.size() == list.size()) continue;
        page.replaceKey("/Contents", QPDFObjectHandle::newArray(kept));
        // the images and optional content the removed content named go with it
        QPDFObjectHandle res = QPDFPageObjectHelper(page).getAttribute("/Resources", true);
        for (size_t at = removed.find("/GF"); res.isDictionary() && at != std::string::npos; at = removed.find("/GF", at + 1))
            for (const char* kind : {"/XObject", "/Properties"})
                if (res.getKey(kind).isDictionary()) res.getKey(kind).removeKey(removed.substr(at, removed.find(' ', at) - at));
    }
}

static QPDFObjectHandle page_resource_dict(QPDFObjectHandle page, const char* kind) {
    QPDFObjectHandle res = QPDFPageObjectHelper(page).getAttribute("/Resources", true);
    if (!res.isDictionary()) { res = QPDFObjectHandle::newDictionary(); page.replaceKey("/Resources", res); }
    if (!res.getKey(kind).isDictionary()) res.replaceKey(kind, QPDFObjectHandle::newDictionary());
    return res.getKey(kind);
}

std::string mark_opacity(QPDFObjectHandle page, float opacity) {
    int milli = (int)std::lround(std::min(1.0f, std::max(0.0f, opacity)) * 1000);
    std::string name = "/GFA" + std::to_string(milli);
    QPDFObjectHandle gs = page_resource_dict(page, "/ExtGState");
    if (!gs.hasKey(name))
        gs.replaceKey(name, QPDFObjectHandle::parse("<< /Type /ExtGState /ca " + num(milli / 1000.0) + "/CA " + num(milli / 1000.0) + ">>"));
    return name;
}

std::string mark_xobject(QPDFObjectHandle page, QPDFObjectHandle xobj) {
    std::string name = "/GFM" + std::to_string(xobj.getObjectID());
    page_resource_dict(page, "/XObject").replaceKey(name, xobj);
    return name;
}

std::string mark_oc(QPDFObjectHandle page, QPDFObjectHandle ocg) {
    std::string name = "/GFOC" + std::to_string(ocg.getObjectID());
    page_resource_dict(page, "/Properties").replaceKey(name, ocg);
    return name;
}

// A font resource on the page for the standard font `name` (added when missing); Helvetica for any other name.
static std::string mark_font(QPDFObjectHandle page, const std::string& name) {
    std::string base = std_font_name(name);
    if (base == "Helvetica") return page_font(page);
    QPDFObjectHandle fonts = page_resource_dict(page, "/Font");
    for (auto& k : fonts.getKeys())
        if (fonts.getKey(k).isDictionary() && fonts.getKey(k).getKey("/BaseFont").isNameAndEquals("/" + base)) return k;
    fonts.replaceKey("/GF" + base, std_font(*page.getOwningQPDF(), base));
    return "/GF" + base;
}

double mark_text_width(const std::string& text, double size) { return decode8(text).size() * size * 0.5; }

std::string mark_text(QPDFObjectHandle page, const std::string& font, const std::string& text, double size, double x, double y,
                      double degrees, const float rgb[3]) {
    double a = degrees * M_PI / 180, c = std::cos(a), s = std::sin(a);
    return num(rgb[0]) + num(rgb[1]) + num(rgb[2]) + "rg BT " + mark_font(page, font) + " " + num(size) + "Tf " + num(c) + num(s) +
           num(-s) + num(c) + num(x) + num(y) + "Tm " + pdf_literal(to_latin1(text)) + " Tj ET\n";
}

// ---- watermarks ----
// A watermark handle holds its settings; what it writes on a page carries them under /GFWatermark (with its /ID).
struct Watermark {
    Doc* doc;
    QPDFObjectHandle s;
};

static int last_watermark_id(Doc* d) {
    int id = 0;
    for (auto& page : doc_pages(d))
        for (auto& s : QPDFPageObjectHelper(page).getPageContents())
            id = std::max(id, (int)mark_num(s.getDict().getKey("/GFWatermark"), "/ID", 0));
    return id;
}

EXPORT Watermark* InitWatermark(Doc* d, int type) {
    if (!d || !d->pdf || (type != 0 && type != 1)) return nullptr;
    QPDFObjectHandle s = QPDFObjectHandle::parse(
        "<< /Type " + std::to_string(type) + " /Scale 1 /Rotation 0 /Opacity 1 /VAlign 1 /HAlign 1 /VOffset 0 /HOffset 0"
        " /Pages () /Front true /FullScreen false /HSpacing 0 /VSpacing 0 /Text () /FontName (Helvetica) /FontSize 24"
        " /Color [0 0 0] >>");
    static int issued = 0;  // also counts the handles whose watermark is not written yet
    issued = std::max(issued, last_watermark_id(d)) + 1;
    s.replaceKey("/ID", QPDFObjectHandle::newInteger(issued));
    return new Watermark{d, s};
}
EXPORT void ReleaseWatermark(Watermark* w) { delete w; }

static void set(Watermark* w, const char* key, double v) { w->s.replaceKey(key, QPDFObjectHandle::newReal(v, 4)); }
EXPORT void SetWatermarkScale(Watermark* w, float v) { set(w, "/Scale", v); }
EXPORT void SetWatermarkRotation(Watermark* w, float v) { set(w, "/Rotation", v); }
EXPORT void SetWatermarkOpacity(Watermark* w, float v) { set(w, "/Opacity", v); }
EXPORT void SetWatermarkVertalign(Watermark* w, int v) { set(w, "/VAlign", v); }
EXPORT void SetWatermarkHorizalign(Watermark* w, int v) { set(w, "/HAlign", v); }
EXPORT void SetWatermarkVertOffset(Watermark* w, float v) { set(w, "/VOffset", v); }
EXPORT void SetWatermarkHorizOffset(Watermark* w, float v) { set(w, "/HOffset", v); }
EXPORT void SetWatermarkHorizontalSpacing(Watermark* w, float v) { set(w, "/HSpacing", v); }
EXPORT void SetWatermarkVerticalSpacing(Watermark* w, float v) { set(w, "/VSpacing", v); }
EXPORT void SetWatermarkIsFront(Watermark* w, BOOL32 v) { w->s.replaceKey("/Front", QPDFObjectHandle::newBool(v)); }
EXPORT void SetWatermarkIsFullScreen(Watermark* w, BOOL32 v) { w->s.replaceKey("/FullScreen", QPDFObjectHandle::newBool(v)); }
EXPORT void SetWatermarkPages(Watermark* w, const char* pages) { w->s.replaceKey("/Pages", pdf_string(str8(pages))); }
EXPORT bool SetWatermarkText(Watermark* w, const char16_t* text) {
    w->s.replaceKey("/Text", pdf_string(utf8(text)));
    return true;
}
EXPORT bool SetWatermarkFontName(Watermark* w, const char* name) {
    w->s.replaceKey("/FontName", pdf_string(str8(name)));
    return true;
}
EXPORT bool SetWatermarkFontSize(Watermark* w, float size) {
    set(w, "/FontSize", size);
    return true;
}
EXPORT bool SetWatermarkTextRGBColor(Watermark* w, float r, float g, float b) {
    w->s.replaceKey("/Color", QPDFObjectHandle::parse("[" + num(r) + num(g) + num(b) + "]"));
    return true;
}
EXPORT bool SetWatermarkBitmap(Watermark* w, const unsigned char* data, int width, int height) {
    if (!data || width <= 0 || height <= 0) return false;
    w->s.replaceKey("/Image", image_from_bgra(*w->doc->pdf, data, width, height));
    return true;
}
EXPORT bool SetWatermarkImage(Watermark* w, const char16_t* path, const char16_t* smaskPath, int width, int height) {
    QPDFObjectHandle image = image_from_files(*w->doc->pdf, utf8(path), utf8(smaskPath));
    if (!image.isStream()) return false;
    w->s.replaceKey("/Image", image);
    return true;
}

// The watermark's content for one page: one text line or image, placed by alignment and offsets (page space),
// or tiled over the page; each turned about its own centre.
static std::string watermark_content(Watermark* w, QPDFObjectHandle page) {
    QPDFObjectHandle s = w->s, image = s.getKey("/Image");
    bool text = mark_num(s, "/Type", 0) == 0;
    std::string str = pdf_text(s.getKey("/Text"));
    double scale = mark_num(s, "/Scale", 1), degrees = mark_num(s, "/Rotation", 0), size = mark_num(s, "/FontSize", 24) * scale;
    double bw = text ? mark_text_width(str, size) : mark_num(image.getDict(), "/Width", 0) * scale;
    double bh = text ? size : mark_num(image.getDict(), "/Height", 0) * scale;
    CRect cr = to_page_space(page, page_box(page, "/CropBox"));
    double W = cr.right - cr.left, H = cr.bottom - cr.top;
    std::vector<std::pair<double, double>> centres;
    if (mark_num(s, "/FullScreen", 0)) {
        double sx = std::max(1.0, bw + mark_num(s, "/HSpacing", 0)), sy = std::max(1.0, bh + mark_num(s, "/VSpacing", 0));
        for (double y = bh / 2; y < H + bh / 2; y += sy)
            for (double x = bw / 2; x < W + bw / 2; x += sx) centres.push_back({x, y});
    } else {
        int ha = (int)mark_num(s, "/HAlign", 1), va = (int)mark_num(s, "/VAlign", 1);
        double x = ha == 0 ? 0 : ha == 2 ? W - bw : (W - bw) / 2, y = va == 0 ? 0 : va == 2 ? H - bh : (H - bh) / 2;
        centres.push_back({x + mark_num(s, "/HOffset", 0) + bw / 2, y + mark_num(s, "/VOffset", 0) + bh / 2});
    }
    float rgb[3];
    mark_rgb(s.getKey("/Color"), rgb);
    std::string out = mark_opacity(page, (float)mark_num(s, "/Opacity", 1)) + " gs\n";
    std::string name = text ? "" : mark_xobject(page, image);
    double a = degrees * M_PI / 180, c = std::cos(a), sn = std::sin(a);
    for (auto& ctr : centres) {
        double px, py;
        point_from_page_space(page, {float(cr.left + ctr.first), float(cr.top + ctr.second)}, px, py);
        double dx = -bw / 2, dy = text ? -bh * 0.35 : -bh / 2;
        double ex = px + c * dx - sn * dy, ey = py + sn * dx + c * dy;
        if (text) out += mark_text(page, pdf_text(s.getKey("/FontName")), str, size, ex, ey, degrees, rgb);
        else out += "q " + num(bw * c) + num(bw * sn) + num(-bh * sn) + num(bh * c) + num(ex) + num(ey) + "cm " + name + " Do Q\n";
    }
    return out;
}

EXPORT bool CreateWatermark(Watermark* w) {
    bool text = mark_num(w->s, "/Type", 0) == 0;
    if (text ? pdf_text(w->s.getKey("/Text")).empty() : !w->s.getKey("/Image").isStream()) return false;
    auto pages = doc_pages(w->doc);
    auto chosen = mark_pages(pdf_text(w->s.getKey("/Pages")), (int)pages.size());
    QPDFObjectHandle tag = mark_copy(*w->doc->pdf, w->s);
    for (int i : chosen) mark_add(pages[i], "/GFWatermark", tag, watermark_content(w, pages[i]), mark_num(w->s, "/Front", 1));
    return !chosen.empty();
}

EXPORT void ClearWatermark(Watermark* w) { mark_remove(w->doc, "/GFWatermark", (int)mark_num(w->s, "/ID", 0)); }
EXPORT void UpdateWatermark(Watermark* w) {
    ClearWatermark(w);
    CreateWatermark(w);
}
EXPORT void DeleteWatermark(Doc* d) { mark_remove(d, "/GFWatermark"); }
