// Stand-in for the native PDF engine GalleFen.dll: annotations as PDF annotation dictionaries, their appearances, flatten.
#include "annot.h"
#include "action.h"
#include "pagemark.h"
#include <cmath>
#include <fstream>
#include <sstream>

// ---- shared helpers ----
static const char* const subtypes[] = {"", "Text", "Link", "FreeText", "Line", "Square", "Circle", "Polygon",
                                       "PolyLine", "Highlight", "Underline", "Squiggly", "StrikeOut", "Stamp", "Caret",
                                       "Ink", "Popup", "FileAttachment", "Sound", "Movie", "Widget", "Screen",
                                       "PrinterMark", "TrapNet", "Watermark", "3D", "RichMedia", "Redact"};
static const int subtype_count = sizeof(subtypes) / sizeof(subtypes[0]);
enum { T_TEXT = 1, T_LINK, T_FREETEXT, T_LINE, T_SQUARE, T_CIRCLE, T_POLYGON, T_POLYLINE, T_HIGHLIGHT, T_UNDERLINE,
       T_SQUIGGLY, T_STRIKEOUT, T_STAMP, T_INK = 15, T_SOUND = 18, T_MOVIE, T_WIDGET, T_RICHMEDIA = 26, T_REDACT };

int annot_type(QPDFObjectHandle a) {
    std::string s = pdf_text(a.getKey("/Subtype"));
    for (int i = 1; i < subtype_count; ++i)
        if (s == subtypes[i]) return i;
    return 0;
}
std::string annot_subtype(int type) { return type > 0 && type < subtype_count ? subtypes[type] : ""; }

std::vector<QPDFObjectHandle> page_annots(QPDFObjectHandle page) {
    std::vector<QPDFObjectHandle> out;
    QPDFObjectHandle annots = page.getKey("/Annots");
    if (!annots.isArray()) return out;
    for (auto& a : annots.getArrayAsVector())
        if (a.isDictionary() && pdf_text(a.getKey("/Subtype")) != "Popup") out.push_back(a);
    return out;
}

QPDFObjectHandle annot_put(QPDFObjectHandle page, QPDFObjectHandle dict) {
    QPDFObjectHandle a = page.getOwningQPDF()->makeIndirectObject(dict);
    a.replaceKey("/P", page);
    QPDFObjectHandle annots = page.getKey("/Annots");
    if (!annots.isArray()) { annots = QPDFObjectHandle::newArray(); page.replaceKey("/Annots", annots); }
    annots.appendItem(a);
    return a;
}

static void erase_from(QPDFObjectHandle array, QPDFObjectHandle item) {
    if (!array.isArray()) return;
    for (int i = array.getArrayNItems() - 1; i >= 0; --i)
        if (array.getArrayItem(i).getObjGen() == item.getObjGen()) array.eraseItem(i);
}

void annot_remove(QPDFObjectHandle page, QPDFObjectHandle annot) {
    erase_from(page.getKey("/Annots"), annot);
    if (annot.getKey("/Popup").isDictionary()) erase_from(page.getKey("/Annots"), annot.getKey("/Popup"));
    if (annot_type(annot) != T_WIDGET) return;
    QPDFObjectHandle parent = annot.getKey("/Parent");
    erase_from(sub(parent, "/Kids"), annot);
    QPDFObjectHandle form = page.getOwningQPDF()->getRoot().getKey("/AcroForm");
    erase_from(sub(form, "/Fields"), annot);
    if (parent.isDictionary() && sub(parent, "/Kids").getArrayNItems() == 0) erase_from(sub(form, "/Fields"), parent);
}

std::vector<double> numbers(QPDFObjectHandle array) {
    std::vector<double> v;
    if (array.isArray())
        for (auto& x : array.getArrayAsVector()) v.push_back(x.isNumber() ? x.getNumericValue() : 0);
    return v;
}

QPDFObjectHandle number_array(const std::vector<double>& v) {
    QPDFObjectHandle a = QPDFObjectHandle::newArray();
    for (double x : v) a.appendItem(QPDFObjectHandle::newReal(x, 3));
    return a;
}

bool color_get(QPDFObjectHandle dict, const char* key, float* rgb) {
    std::vector<double> c = numbers(sub(dict, key));
    if (c.size() == 1) { rgb[0] = rgb[1] = rgb[2] = float(c[0]); return true; }
    if (c.size() == 3) { for (int i = 0; i < 3; ++i) rgb[i] = float(c[i]); return true; }
    if (c.size() == 4) { for (int i = 0; i < 3; ++i) rgb[i] = float((1 - c[i]) * (1 - c[3])); return true; }
    return false;
}

QPDFObjectHandle color_array(const float* rgb) { return number_array({rgb[0], rgb[1], rgb[2]}); }

void color_set(QPDFObjectHandle dict, const char* key, float r, float g, float b) {
    float rgb[3] = {r, g, b};
    dict.replaceKey(key, color_array(rgb));
}

DA da_read(QPDFObjectHandle dict) {
    DA da;
    std::istringstream in(pdf_text(dict.getKey("/DA")));
    std::vector<std::string> stack;
    for (std::string tok; in >> tok;) {
        size_t n = stack.size();
        if (tok == "Tf" && n >= 2) { da.font = stack[n - 2].substr(stack[n - 2][0] == '/'); da.size = (float)atof(stack[n - 1].c_str()); }
        else if (tok == "rg" && n >= 3) for (int i = 0; i < 3; ++i) da.rgb[i] = (float)atof(stack[n - 3 + i].c_str());
        else if (tok == "g" && n >= 1) da.rgb[0] = da.rgb[1] = da.rgb[2] = (float)atof(stack[n - 1].c_str());
        stack.push_back(tok);
    }
    return da;
}

static std::string n(double v) { return QUtil::double_to_string(v, 3); }

static std::string rgb_op(const float* c, const char* op) { return n(c[0]) + " " + n(c[1]) + " " + n(c[2]) + " " + op + "\n"; }

void da_write(QPDFObjectHandle dict, const DA& da) {
    std::string font;
    for (char c : da.font) font += (c == ' ' ? '-' : c);
    std::string color = rgb_op(da.rgb, "rg");
    dict.replaceKey("/DA", QPDFObjectHandle::newString("/" + font + " " + n(da.size) + " Tf " + color.substr(0, color.size() - 1)));
}

std::string std_font_name(const std::string& name) {
    static const char* const fonts[] = {"Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique",
                                        "Courier", "Courier-Bold", "Courier-Oblique", "Courier-BoldOblique",
                                        "Times-Roman", "Times-Bold", "Times-Italic", "Times-BoldItalic", "Symbol",
                                        "ZapfDingbats"};
    std::string base = "Helvetica";
    for (const char* f : fonts)
        if (name == f) base = f;
    return base;
}

QPDFObjectHandle std_font(QPDF& q, const std::string& name) {
    std::string base = std_font_name(name);
    return q.makeIndirectObject(QPDFObjectHandle::parse("<< /Type /Font /Subtype /Type1 /BaseFont /" + base +
                                                        (base == "ZapfDingbats" || base == "Symbol" ? "" : " /Encoding /WinAnsiEncoding") + " >>"));
}

double text_width(const std::string& text, double size) { return decode8(text).size() * size * 0.5; }

std::string ap_text(const std::string& fontRes, const DA& da, double x, double y, const std::string& text) {
    return "BT " + fontRes + " " + n(da.size) + " Tf " + rgb_op(da.rgb, "rg") + n(x) + " " + n(y) + " Td " +
           pdf_literal(to_latin1(text)) + " Tj ET\n";
}

static Box annot_box(QPDFObjectHandle a) {
    std::vector<double> r = numbers(a.getKey("/Rect"));
    if (r.size() != 4) return {0, 0, 0, 0};
    return {std::min(r[0], r[2]), std::min(r[1], r[3]), std::max(r[0], r[2]), std::max(r[1], r[3])};
}

static void set_box(QPDFObjectHandle a, const Box& b) { a.replaceKey("/Rect", number_array({b.llx, b.lly, b.urx, b.ury})); }

void ap_set(QPDFObjectHandle annot, const std::string& content, QPDFObjectHandle resources) {
    QPDF* q = annot.getOwningQPDF();
    Box b = annot_box(annot);
    QPDFObjectHandle ap = QPDFObjectHandle::newStream(q, content);
    ap.replaceDict(QPDFObjectHandle::parse("<< /Type /XObject /Subtype /Form >>"));
    ap.getDict().replaceKey("/BBox", number_array({b.llx, b.lly, b.urx, b.ury}));
    ap.getDict().replaceKey("/Resources", resources.isDictionary() ? resources : QPDFObjectHandle::newDictionary());
    QPDFObjectHandle dict = QPDFObjectHandle::newDictionary();
    dict.replaceKey("/N", ap);
    annot.replaceKey("/AP", dict);
}

static float num_key(QPDFObjectHandle d, const char* key, float def) {
    QPDFObjectHandle v = d.getKey(key);
    return v.isNumber() ? float(v.getNumericValue()) : def;
}

static float border_width(QPDFObjectHandle a) {
    QPDFObjectHandle bs = a.getKey("/BS"), border = a.getKey("/Border");
    if (sub(bs, "/W").isNumber()) return (float)sub(bs, "/W").getNumericValue();
    if (border.isArray() && border.getArrayNItems() >= 3) return (float)numbers(border)[2];
    return 1;
}

// ---- appearance streams from the properties ----
static std::string ellipse(const Box& b) {
    double cx = (b.llx + b.urx) / 2, cy = (b.lly + b.ury) / 2, rx = (b.urx - b.llx) / 2, ry = (b.ury - b.lly) / 2, k = 0.5523;
    return n(cx + rx) + " " + n(cy) + " m " + n(cx + rx) + " " + n(cy + k * ry) + " " + n(cx + k * rx) + " " + n(cy + ry) + " " + n(cx) + " " + n(cy + ry) + " c " +
           n(cx - k * rx) + " " + n(cy + ry) + " " + n(cx - rx) + " " + n(cy + k * ry) + " " + n(cx - rx) + " " + n(cy) + " c " +
           n(cx - rx) + " " + n(cy - k * ry) + " " + n(cx - k * rx) + " " + n(cy - ry) + " " + n(cx) + " " + n(cy - ry) + " c " +
           n(cx + k * rx) + " " + n(cy - ry) + " " + n(cx + rx) + " " + n(cy - k * ry) + " " + n(cx + rx) + " " + n(cy) + " c\n";
}

static std::string path(const std::vector<double>& pts, bool close) {
    std::string s;
    for (size_t i = 0; i + 1 < pts.size(); i += 2) s += n(pts[i]) + " " + n(pts[i + 1]) + (i ? " l\n" : " m\n");
    return s + (close ? "h\n" : "");
}

static std::vector<Box> quad_boxes(QPDFObjectHandle a) {
    std::vector<double> q = numbers(a.getKey("/QuadPoints"));
    std::vector<Box> out;
    for (size_t i = 0; i + 8 <= q.size(); i += 8) {
        Box b = {q[i], q[i + 1], q[i], q[i + 1]};
        for (int k = 2; k < 8; k += 2) {
            b.llx = std::min(b.llx, q[i + k]); b.urx = std::max(b.urx, q[i + k]);
            b.lly = std::min(b.lly, q[i + k + 1]); b.ury = std::max(b.ury, q[i + k + 1]);
        }
        out.push_back(b);
    }
    return out;
}

static const float stamp_colors[4][3] = {{0, 0, 0}, {0.75f, 0.1f, 0.1f}, {0.1f, 0.5f, 0.1f}, {0.1f, 0.25f, 0.7f}};

bool annot_make_ap(QPDFObjectHandle page, QPDFObjectHandle a) {
    int type = annot_type(a);
    if (type == T_WIDGET) return widget_make_ap(a);
    QPDF& q = *a.getOwningQPDF();
    Box b = annot_box(a);
    float w = border_width(a), c[3] = {0, 0, 0}, fill[3];
    bool hasColor = color_get(a, "/C", c), hasFill = color_get(a, "/IC", fill);
    QPDFObjectHandle res = QPDFObjectHandle::parse("<< /ExtGState << /GS0 << >> >> >>");
    QPDFObjectHandle gs = sub(res.getKey("/ExtGState"), "/GS0");
    gs.replaceKey("/CA", QPDFObjectHandle::newReal(num_key(a, "/CA", 1), 3));
    gs.replaceKey("/ca", QPDFObjectHandle::newReal(num_key(a, "/GFFillCA", num_key(a, "/CA", 1)), 3));
    std::string s = "/GS0 gs\n" + n(w) + " w\n" + rgb_op(c, "RG");
    std::vector<double> dash = numbers(sub(a.getKey("/BS"), "/D"));
    if (pdf_text(sub(a.getKey("/BS"), "/S")) == "D" && !dash.empty()) {
        s += "[";
        for (double d : dash) s += n(d) + " ";
        s += "] 0 d\n";
    }
    if (hasFill) s += rgb_op(fill, "rg");
    std::string paint = hasFill ? "B\n" : "S\n";
    Box in = {b.llx + w / 2, b.lly + w / 2, b.urx - w / 2, b.ury - w / 2};
    DA da = da_read(a);
    switch (type) {
        case T_SQUARE: s += n(in.llx) + " " + n(in.lly) + " " + n(in.urx - in.llx) + " " + n(in.ury - in.lly) + " re " + paint; break;
        case T_CIRCLE: s += ellipse(in) + paint; break;
        case T_LINE: s += path(numbers(a.getKey("/L")), false) + "S\n"; break;
        case T_POLYGON: s += path(numbers(a.getKey("/Vertices")), true) + paint; break;
        case T_POLYLINE: s += path(numbers(a.getKey("/Vertices")), false) + "S\n"; break;
        case T_INK:
            s += "1 J 1 j\n";
            for (auto& stroke : a.getKey("/InkList").getArrayAsVector()) s += path(numbers(stroke), false) + "S\n";
            break;
        case T_HIGHLIGHT: case T_UNDERLINE: case T_STRIKEOUT: case T_SQUIGGLY:
            if (type == T_HIGHLIGHT) gs.replaceKey("/BM", QPDFObjectHandle::newName("/Multiply"));
            s += rgb_op(c, "rg");
            for (const Box& qb : quad_boxes(a)) {
                double h = qb.ury - qb.lly, y = type == T_STRIKEOUT ? qb.lly + h / 2 : qb.lly + h * 0.08;
                if (type == T_HIGHLIGHT) s += n(qb.llx) + " " + n(qb.lly) + " " + n(qb.urx - qb.llx) + " " + n(h) + " re f\n";
                else if (type == T_SQUIGGLY) {
                    std::vector<double> zig;
                    for (double x = qb.llx, k = 0; x <= qb.urx; x += h / 6, ++k) { zig.push_back(x); zig.push_back(y + (int(k) % 2) * h / 12); }
                    s += n(h / 20) + " w\n" + path(zig, false) + "S\n";
                } else s += n(h / 16) + " w " + n(qb.llx) + " " + n(y) + " m " + n(qb.urx) + " " + n(y) + " l S\n";
            }
            break;
        case T_TEXT:
            s += rgb_op(hasColor ? c : stamp_colors[0], "rg") + "0 G 1 w " + n(b.llx + 0.5) + " " + n(b.lly + 0.5) + " " +
                 n(b.urx - b.llx - 1) + " " + n(b.ury - b.lly - 1) + " re B\n";
            break;
        case T_FREETEXT: {
            float border[3] = {0, 0, 0};
            s = "/GS0 gs\n";
            if (color_get(a, "/C", fill)) s += rgb_op(fill, "rg") + n(b.llx) + " " + n(b.lly) + " " + n(b.urx - b.llx) + " " + n(b.ury - b.lly) + " re f\n";
            if (w > 0) { color_get(a, "/GFBorderColor", border); s += n(w) + " w " + rgb_op(border, "RG") + n(in.llx) + " " + n(in.lly) + " " + n(in.urx - in.llx) + " " + n(in.ury - in.lly) + " re S\n"; }
            res.replaceKey("/Font", QPDFObjectHandle::newDictionary());
            res.getKey("/Font").replaceKey("/F0", std_font(q, da.font));
            std::istringstream lines(pdf_text(a.getKey("/Contents")));
            int align = (int)num_key(a, "/Q", 0), row = 0;
            for (std::string line; std::getline(lines, line); ++row) {
                double tw = text_width(line, da.size), x = align == 1 ? (b.llx + b.urx - tw) / 2 : align == 2 ? b.urx - w - 2 - tw : b.llx + w + 2;
                s += ap_text("/F0", da, x, b.ury - w - 2 - da.size * (row + 1), line);
            }
            break;
        }
        case T_STAMP: {
            int kind = (int)num_key(a, "/GFStampType", 1);
            if (kind == 2) return a.getKey("/AP").isDictionary();
            int color = kind == 3 ? (int)num_key(a, "/GFStampColor", 1) : 1, shape = kind == 3 ? (int)num_key(a, "/GFStampShape", 0) : 0;
            std::string text = kind == 3 ? pdf_text(a.getKey("/GFStampText")) : pdf_text(a.getKey("/Name"));
            std::string date = kind == 3 ? pdf_text(a.getKey("/GFStampDate")) : "";
            DA sda;
            std::copy(stamp_colors[color & 3], stamp_colors[color & 3] + 3, sda.rgb);
            sda.size = date.empty() ? (float)std::max(8.0, (b.ury - b.lly) * 0.55) : (float)std::max(6.0, (b.ury - b.lly) * 0.4);
            res.replaceKey("/Font", QPDFObjectHandle::newDictionary());
            res.getKey("/Font").replaceKey("/F0", std_font(q, "Helvetica-Bold"));
            double mid = (b.lly + b.ury) / 2, tip = (b.ury - b.lly) / 2;
            s = "/GS0 gs 2 w " + rgb_op(sda.rgb, "RG");
            if (shape == 0) s += n(b.llx + 1) + " " + n(b.lly + 1) + " " + n(b.urx - b.llx - 2) + " " + n(b.ury - b.lly - 2) + " re S\n";
            else if (shape == 1) s += path({b.llx + 1, mid, b.llx + tip, b.ury - 1, b.urx - 1, b.ury - 1, b.urx - 1, b.lly + 1, b.llx + tip, b.lly + 1}, true) + "S\n";
            else if (shape == 2) s += path({b.llx + 1, b.lly + 1, b.llx + 1, b.ury - 1, b.urx - tip, b.ury - 1, b.urx - 1, mid, b.urx - tip, b.lly + 1}, true) + "S\n";
            double top = date.empty() ? mid - sda.size * 0.35 : b.ury - 4 - sda.size;
            s += ap_text("/F0", sda, (b.llx + b.urx - text_width(text, sda.size)) / 2, top, text);
            if (!date.empty()) {
                DA dda = sda;
                dda.size = sda.size * 0.6f;
                s += ap_text("/F0", dda, (b.llx + b.urx - text_width(date, dda.size)) / 2, b.lly + 4, date);
            }
            break;
        }
        case T_REDACT: {
            float oc[3];
            s = "";
            if (!color_get(a, "/OC", oc)) break;
            s += "1 w " + rgb_op(oc, "RG");
            std::vector<Box> boxes = quad_boxes(a);
            if (boxes.empty()) boxes.push_back(b);
            for (const Box& qb : boxes) s += n(qb.llx) + " " + n(qb.lly) + " " + n(qb.urx - qb.llx) + " " + n(qb.ury - qb.lly) + " re S\n";
            break;
        }
        default:
            return a.getKey("/AP").isDictionary();
    }
    ap_set(a, s, res);
    return true;
}

// ---- handles, list, create, remove ----
static Annot* annot_new(Doc* d, QPDFObjectHandle page, QPDFObjectHandle obj) { return new Annot{d, page, obj}; }

static std::string now_date() {
    return QUtil::qpdf_time_to_pdf_time(QUtil::get_current_qpdf_time());
}

EXPORT int GetAnnotCount(Page* p) { return p ? (int)page_annots(p->obj).size() : 0; }

EXPORT Annot* InitAnnot(Page* p, int index) {
    auto annots = page_annots(p->obj);
    if (index < 0 || index >= (int)annots.size()) return nullptr;
    return annot_new(p->doc, p->obj, annots[index]);
}

EXPORT void ClearAnnot(Annot* a) { delete a; }

EXPORT Annot* CreateAnnot(Doc* d, Page* p, int type) {
    std::string sub = annot_subtype(type);
    if (!d->pdf || sub.empty() || type == T_WIDGET) return nullptr;
    QPDFObjectHandle dict = QPDFObjectHandle::parse("<< /Type /Annot /Rect [0 0 0 0] /F 4 >>");
    dict.replaceKey("/Subtype", QPDFObjectHandle::newName("/" + sub));
    dict.replaceKey("/CreationDate", QPDFObjectHandle::newString(now_date()));
    dict.replaceKey("/M", QPDFObjectHandle::newString(now_date()));
    if (type == T_LINK) dict.replaceKey("/Border", QPDFObjectHandle::parse("[0 0 0]"));
    if (type == T_FREETEXT || type == T_REDACT) da_write(dict, DA());
    return annot_new(d, p->obj, annot_put(p->obj, dict));
}

EXPORT bool RemoveAnnot(Annot* a) {
    annot_remove(a->page, a->obj);
    return true;
}

EXPORT int GetAnnotIndex(Page* p, Annot* a) {
    auto annots = page_annots(p->obj);
    for (size_t i = 0; i < annots.size(); ++i)
        if (annots[i].getObjGen() == a->obj.getObjGen()) return (int)i;
    return -1;
}

EXPORT bool MoveAnnotIndex(Page* p, Annot* a, int index) {
    QPDFObjectHandle annots = p->obj.getKey("/Annots");
    if (GetAnnotIndex(p, a) < 0 || index < 0 || index >= (int)page_annots(p->obj).size()) return false;
    erase_from(annots, a->obj);
    auto listed = page_annots(p->obj);
    int at = annots.getArrayNItems();
    for (int i = 0; i < annots.getArrayNItems(); ++i)
        if (index < (int)listed.size() && annots.getArrayItem(i).getObjGen() == listed[index].getObjGen()) at = i;
    annots.insertItem(at, a->obj);
    return true;
}

EXPORT int GetAnnotType(Annot* a) { return a ? annot_type(a->obj) : 0; }

// ---- common properties ----
EXPORT bool GetAnnotFlag(Annot* a, int* flag) {
    *flag = (int)num_key(a->obj, "/F", 0);
    return true;
}
EXPORT bool SetAnnotFlag(Annot* a, int flag) {
    a->obj.replaceKey("/F", QPDFObjectHandle::newInteger(flag));
    return true;
}

EXPORT void GetAnnotRect(Page* p, Annot* a, CRect* r) { *r = to_page_space(p->obj, annot_box(a->obj)); }
EXPORT bool SetAnnotRect(Page* p, Annot* a, CRect r) {
    set_box(a->obj, from_page_space(p->obj, r));
    return true;
}

EXPORT float GetAnnotBorderWidth(Annot* a) { return border_width(a->obj); }
EXPORT bool SetAnnotBorderWidth(Annot* a, float width) {
    QPDFObjectHandle bs = a->obj.getKey("/BS");
    if (!bs.isDictionary()) { bs = QPDFObjectHandle::newDictionary(); a->obj.replaceKey("/BS", bs); }
    bs.replaceKey("/W", QPDFObjectHandle::newReal(width, 3));
    a->obj.removeKey("/Border");
    return true;
}

static const char* const border_styles[] = {"S", "D", "B", "I", "U"};
EXPORT int GetAnnotBorderStyleDashSize(Annot* a) { return (int)numbers(sub(a->obj.getKey("/BS"), "/D")).size(); }
EXPORT bool GetAnnotBorderStyle(Annot* a, int* style, float* width, float* dash) {
    std::string s = pdf_text(sub(a->obj.getKey("/BS"), "/S"));
    *style = 0;
    for (int i = 0; i < 5; ++i)
        if (s == border_styles[i]) *style = i;
    *width = border_width(a->obj);
    std::vector<double> d = numbers(sub(a->obj.getKey("/BS"), "/D"));
    for (size_t i = 0; dash && i < d.size(); ++i) dash[i] = (float)d[i];
    return true;
}
EXPORT bool SetAnnotBorderStyle(Annot* a, int style, float width, const float* dash, int dashSize) {
    SetAnnotBorderWidth(a, width);
    QPDFObjectHandle bs = a->obj.getKey("/BS");
    bs.replaceKey("/S", QPDFObjectHandle::newName(std::string("/") + border_styles[style >= 0 && style < 5 ? style : 0]));
    bs.replaceKey("/D", number_array(std::vector<double>(dash, dash + (dash ? dashSize : 0))));
    return true;
}

static char16_t* get_text(Annot* a, const char* key) { return ret_u16(pdf_text(a->obj.getKey(key))); }
static bool set_text(Annot* a, const char* key, const std::string& text) {
    a->obj.replaceKey(key, pdf_string(text));
    return true;
}

EXPORT char16_t* GetAnnotTitle(Annot* a) { return get_text(a, "/T"); }
EXPORT bool SetAnnotTitle(Annot* a, const char16_t* t) { return set_text(a, "/T", utf8(t)); }
EXPORT char16_t* GetTitleUTF8(Annot* a) { return get_text(a, "/T"); }
EXPORT bool SetTitleUTF8(Annot* a, const char16_t* t) { return set_text(a, "/T", utf8(t)); }
EXPORT char16_t* GetAnnotCreationDate(Annot* a) { return get_text(a, "/CreationDate"); }
EXPORT bool SetAnnotCreationDate(Annot* a, const char* date) { return set_text(a, "/CreationDate", str8(date)); }
EXPORT char16_t* GetAnnotRecentlyModifyDate(Annot* a) { return get_text(a, "/M"); }
EXPORT bool SetAnnotRecentlyModifyDate(Annot* a, const char* date) { return set_text(a, "/M", str8(date)); }
EXPORT char16_t* GetAnnotContent(Annot* a) { return get_text(a, "/Contents"); }
EXPORT bool SetAnnotContent(Annot* a, const char16_t* content) { return set_text(a, "/Contents", utf8(content)); }

EXPORT bool GetAnnotRGBColor(Annot* a, float* rgb) { return color_get(a->obj, "/C", rgb); }
EXPORT bool SetAnnotRGBColor(Annot* a, float r, float g, float b) { color_set(a->obj, "/C", r, g, b); return true; }
EXPORT float GetAnnotTransparency(Annot* a) { return num_key(a->obj, "/CA", 1); }
EXPORT bool SetAnnotTransparency(Annot* a, float t) {
    a->obj.replaceKey("/CA", QPDFObjectHandle::newReal(t, 3));
    return true;
}
EXPORT bool GetAnnotFilledRGBColor(Annot* a, float* rgb) { return color_get(a->obj, "/IC", rgb); }
EXPORT bool SetAnnotFilledRGBColor(Annot* a, float r, float g, float b) { color_set(a->obj, "/IC", r, g, b); return true; }
EXPORT bool ClearAnnotFilledRGBColor(Annot* a) { a->obj.removeKey("/IC"); return true; }
// The fill's own opacity has no PDF key: kept under /GFFillCA, used by the appearance stream.
EXPORT float GetAnnotFilledTransparency(Annot* a) { return num_key(a->obj, "/GFFillCA", 1); }
EXPORT bool SetAnnotFilledTransparency(Annot* a, float t) {
    a->obj.replaceKey("/GFFillCA", QPDFObjectHandle::newReal(t, 3));
    return true;
}
EXPORT bool ClearAnnotFilledTransparency(Annot* a) { a->obj.removeKey("/GFFillCA"); return true; }
EXPORT bool SetPolygonFilledTransparency(Annot* a, float t) { return SetAnnotFilledTransparency(a, t); }
EXPORT bool ClearPolygonFilledTransparency(Annot* a) { return ClearAnnotFilledTransparency(a); }

// Border and background colours of an annotation's widget look (/MK).
static QPDFObjectHandle mk(Annot* a) {
    QPDFObjectHandle m = a->obj.getKey("/MK");
    if (!m.isDictionary()) { m = QPDFObjectHandle::newDictionary(); a->obj.replaceKey("/MK", m); }
    return m;
}
EXPORT bool GetAnnotBorderRGBColor(Annot* a, float* rgb) { return color_get(a->obj.getKey("/MK"), "/BC", rgb); }
EXPORT bool SetAnnotBorderRGBColor(Annot* a, float r, float g, float b) { color_set(mk(a), "/BC", r, g, b); return true; }
EXPORT bool GetAnnotBgRGBColor(Annot* a, float* rgb) { return color_get(a->obj.getKey("/MK"), "/BG", rgb); }
EXPORT bool SetAnnotBgRGBColor(Annot* a, float r, float g, float b) { color_set(mk(a), "/BG", r, g, b); return true; }

EXPORT char16_t* GetAnnotFontDa(Annot* a, float* size, float* rgb) {
    DA da = da_read(a->obj);
    *size = da.size;
    std::copy(da.rgb, da.rgb + 3, rgb);
    return ret_u16(da.font);
}
EXPORT bool SetAnnotFontDa(Annot* a, const char* font, float size, const float* rgb) {
    DA da;
    da.font = str8(font);
    da.size = size;
    std::copy(rgb, rgb + 3, da.rgb);
    da_write(a->obj, da);
    return true;
}

// ---- appearance ----
// The rotation an appearance was made for has no PDF key: kept under /GFApRotation.
EXPORT bool UpdateAnnotAp(Annot* a, int rotation) {
    a->obj.replaceKey("/GFApRotation", QPDFObjectHandle::newInteger(rotation));
    return annot_make_ap(a->page, a->obj);
}
EXPORT bool HasAnnotAp(Annot* a) { return sub(a->obj.getKey("/AP"), "/N").isStream() || sub(a->obj.getKey("/AP"), "/N").isDictionary(); }
EXPORT int GetAnnotApRotation(Annot* a) { return (int)num_key(a->obj, "/GFApRotation", 0); }

static bool image_ap(Annot* a, QPDFObjectHandle img, int rotation) {
    if (!img.isStream()) return false;
    Box b = annot_box(a->obj);
    if (b.urx - b.llx <= 0 || b.ury - b.lly <= 0) {
        b.urx = b.llx + num_key(img.getDict(), "/Width", 1);
        b.lly = b.ury - num_key(img.getDict(), "/Height", 1);
        set_box(a->obj, b);
    }
    QPDFObjectHandle res = QPDFObjectHandle::parse("<< /XObject << >> /ExtGState << /GS0 << >> >> >>");
    res.getKey("/XObject").replaceKey("/Im0", img);
    sub(res.getKey("/ExtGState"), "/GS0").replaceKey("/ca", QPDFObjectHandle::newReal(num_key(a->obj, "/CA", 1), 3));
    ap_set(a->obj, "/GS0 gs " + n(b.urx - b.llx) + " 0 0 " + n(b.ury - b.lly) + " " + n(b.llx) + " " + n(b.lly) + " cm /Im0 Do\n", res);
    a->obj.replaceKey("/GFApRotation", QPDFObjectHandle::newInteger(rotation));
    return true;
}

EXPORT bool UpdateAnnotApWithImage(Annot* a, const char16_t* path, const char16_t*, int rotation) {
    return image_ap(a, image_from_file(*a->doc->pdf, utf8(path)), rotation);
}
EXPORT bool UpdateAnnotApWithBitmap(Annot* a, const unsigned char* data, int w, int h, int rotation) {
    return data && w > 0 && h > 0 && image_ap(a, image_from_bgra(*a->doc->pdf, data, w, h), rotation);
}

// No renderer: the annotation's bitmap is left transparent.
EXPORT bool RenderAnnot(Annot* a, int width, int height, unsigned char* bmp, int type) {
    if (bmp && width > 0 && height > 0) memset(bmp, 0, size_t(width) * height * 4);
    return true;
}

// ---- line, polygon, polyline, ink, markup quads, callout: points cross the ABI in page space ----
static std::vector<double> to_pdf(QPDFObjectHandle page, const float* pts, int count) {
    std::vector<double> v;
    for (int i = 0; i + 1 < count; i += 2) {
        double x, y;
        point_from_page_space(page, {pts[i], pts[i + 1]}, x, y);
        v.push_back(x); v.push_back(y);
    }
    return v;
}
static std::vector<CPoint> from_pdf(QPDFObjectHandle page, const std::vector<double>& v) {
    std::vector<CPoint> out;
    for (size_t i = 0; i + 1 < v.size(); i += 2) out.push_back(point_to_page_space(page, v[i], v[i + 1]));
    return out;
}

EXPORT bool GetLinePoint(Page* p, Annot* a, CPoint* start, CPoint* end) {
    auto pts = from_pdf(p->obj, numbers(a->obj.getKey("/L")));
    if (pts.size() != 2) return false;
    *start = pts[0]; *end = pts[1];
    return true;
}
EXPORT bool SetLinePoint(Page* p, Annot* a, CPoint start, CPoint end) {
    float pts[4] = {start.x, start.y, end.x, end.y};
    a->obj.replaceKey("/L", number_array(to_pdf(p->obj, pts, 4)));
    return true;
}

static const char* const line_ends[] = {"None", "OpenArrow", "ClosedArrow", "Square", "Circle", "Diamond", "Butt",
                                        "ROpenArrow", "RClosedArrow", "Slash"};
static int line_end(QPDFObjectHandle name) {
    std::string s = pdf_text(name);
    for (int i = 0; i < 10; ++i)
        if (s == line_ends[i]) return i;
    return 0;
}
static QPDFObjectHandle line_end_name(int t) { return QPDFObjectHandle::newName(std::string("/") + line_ends[t >= 0 && t < 10 ? t : 0]); }

EXPORT void GetLineType(Annot* a, int* head, int* tail) {
    QPDFObjectHandle le = a->obj.getKey("/LE");
    *head = le.isArray() && le.getArrayNItems() > 0 ? line_end(le.getArrayItem(0)) : 0;
    *tail = le.isArray() && le.getArrayNItems() > 1 ? line_end(le.getArrayItem(1)) : 0;
}
EXPORT bool SetLineType(Annot* a, int head, int tail) {
    a->obj.replaceKey("/LE", QPDFObjectHandle::newArray({line_end_name(head), line_end_name(tail)}));
    return true;
}

typedef void (*PointsCallback)(CPoint);
static bool points_to(Page* p, QPDFObjectHandle array, PointsCallback cb) {
    for (const CPoint& pt : from_pdf(p->obj, numbers(array))) cb(pt);
    return array.isArray();
}

EXPORT bool SetVertices(Page* p, Annot* a, const float* pts, int count) {
    a->obj.replaceKey("/Vertices", number_array(to_pdf(p->obj, pts, count)));
    return true;
}
EXPORT bool GetVertices(Page* p, Annot* a, PointsCallback cb) { return points_to(p, a->obj.getKey("/Vertices"), cb); }
EXPORT bool IsMeasured(Annot* a) { return a->obj.getKey("/Measure").isDictionary(); }

EXPORT int GetInkPathCount(Annot* a) { return a->obj.getKey("/InkList").isArray() ? a->obj.getKey("/InkList").getArrayNItems() : 0; }
EXPORT int GetInkPointsCount(Annot* a, int index) {
    return (int)numbers(a->obj.getKey("/InkList").getArrayItem(index)).size() / 2;
}
EXPORT void GetInkPoints(Page* p, Annot* a, int index, CPoint* out) {
    auto pts = from_pdf(p->obj, numbers(a->obj.getKey("/InkList").getArrayItem(index)));
    std::copy(pts.begin(), pts.end(), out);
}
EXPORT bool SetInkPath(Page* p, Annot* a, const int* lines, int linesLen, const float* pts) {
    QPDFObjectHandle ink = QPDFObjectHandle::newArray();
    Box b = {1e9, 1e9, -1e9, -1e9};
    for (int i = 0; i < linesLen; pts += 2 * lines[i], ++i) {
        std::vector<double> stroke = to_pdf(p->obj, pts, 2 * lines[i]);
        for (size_t k = 0; k + 1 < stroke.size(); k += 2) {
            b.llx = std::min(b.llx, stroke[k]); b.urx = std::max(b.urx, stroke[k]);
            b.lly = std::min(b.lly, stroke[k + 1]); b.ury = std::max(b.ury, stroke[k + 1]);
        }
        ink.appendItem(number_array(stroke));
    }
    a->obj.replaceKey("/InkList", ink);
    float w = border_width(a->obj);
    if (b.llx <= b.urx) set_box(a->obj, {b.llx - w, b.lly - w, b.urx + w, b.ury + w});
    return true;
}

EXPORT int GetQuadPointsCount(Annot* a) { return (int)numbers(a->obj.getKey("/QuadPoints")).size() / 2; }
EXPORT void GetQuadPoints(Page* p, Annot* a, CPoint* out) {
    auto pts = from_pdf(p->obj, numbers(a->obj.getKey("/QuadPoints")));
    std::copy(pts.begin(), pts.end(), out);
}
EXPORT bool SetQuadPoints(Page* p, Annot* a, const float* pts, int count) {
    a->obj.replaceKey("/QuadPoints", number_array(to_pdf(p->obj, pts, count)));
    return true;
}

// ---- free text ----
EXPORT int GetFreeTextType(Annot* a) {
    std::string it = pdf_text(a->obj.getKey("/IT"));
    return it == "FreeTextCallout" ? 1 : it == "FreeTextTypeWriter" ? 2 : 0;
}
EXPORT bool SetFreeTextType(Annot* a, int intent) {
    static const char* const intents[] = {"/FreeText", "/FreeTextCallout", "/FreeTextTypeWriter"};
    if (intent < 0 || intent > 2) a->obj.removeKey("/IT");
    else a->obj.replaceKey("/IT", QPDFObjectHandle::newName(intents[intent]));
    return true;
}
EXPORT int GetTextAlignment(Annot* a) { return (int)num_key(a->obj, "/Q", 0); }
EXPORT bool SetTextAlignment(Annot* a, int alignment) {
    a->obj.replaceKey("/Q", QPDFObjectHandle::newInteger(alignment < 0 ? 0 : alignment));
    return true;
}
EXPORT char16_t* GetFreeTextFont(Annot* a, float* size, float* rgb, int* alignment) {
    *alignment = GetTextAlignment(a);
    return GetAnnotFontDa(a, size, rgb);
}
EXPORT char16_t* GetFreeTextContent(Annot* a) { return GetAnnotContent(a); }
EXPORT bool SetFreeText(Annot* a, const char16_t* font, float size, const float* rgb, int alignment, const char16_t* content) {
    SetAnnotFontDa(a, utf8(font).c_str(), size, rgb);
    SetTextAlignment(a, alignment);
    if (content) SetAnnotContent(a, content);
    return true;
}
// FreeText: /C is the background; the border colour has no PDF key and is kept under /GFBorderColor.
EXPORT bool GetFreeTextBgColor(Annot* a, float* rgb) { return color_get(a->obj, "/C", rgb); }
EXPORT bool SetFreeTextBgColor(Annot* a, const float* rgb) { a->obj.replaceKey("/C", color_array(rgb)); return true; }
EXPORT bool ClearFreeTextBgColor(Annot* a) { a->obj.removeKey("/C"); return true; }
EXPORT bool GetFreeTextBorderColor(Annot* a, float* rgb) { return color_get(a->obj, "/GFBorderColor", rgb); }
EXPORT bool SetFreeTextBorderColor(Annot* a, const float* rgb) { a->obj.replaceKey("/GFBorderColor", color_array(rgb)); return true; }
EXPORT void GetFreetextCallout(Page* p, Annot* a, PointsCallback cb) { points_to(p, a->obj.getKey("/CL"), cb); }
EXPORT bool SetFreetextCallout(Page* p, Annot* a, const float* pts, int count) {
    a->obj.replaceKey("/CL", number_array(to_pdf(p->obj, pts, count)));
    return true;
}
// /RD: the four inner margins (left, top, right, bottom as the rect's fields)
EXPORT bool GetFreetextRectDiff(Page*, Annot* a, CRect* r) {
    std::vector<double> rd = numbers(a->obj.getKey("/RD"));
    if (rd.size() != 4) return false;
    *r = {float(rd[0]), float(rd[3]), float(rd[2]), float(rd[1])};
    return true;
}
EXPORT bool SetFreetextRectDiff(Page*, Annot* a, CRect r) {
    a->obj.replaceKey("/RD", number_array({r.left, r.bottom, r.right, r.top}));
    return true;
}
EXPORT int GetFreetextLineEnding(Annot* a) { return line_end(a->obj.getKey("/LE")); }
EXPORT bool SetFreetextLineEnding(Annot* a, int t) { a->obj.replaceKey("/LE", line_end_name(t)); return true; }

// ---- link: an action (/A) or a destination (/Dest) ----
EXPORT Action* GetLinkAction(Annot* a) {
    QPDFObjectHandle act = a->obj.getKey("/A");
    return act.isDictionary() ? action_new(act) : nullptr;
}
EXPORT bool SetLinkAction(Annot* a, Action* act) {
    if (!act) return false;
    a->obj.replaceKey("/A", act->obj);
    a->obj.removeKey("/Dest");
    return true;
}
EXPORT bool GetLinkDestination(Doc* d, Annot* a, int* pageIndex, float* x, float* y, float* zoom) {
    QPDFObjectHandle dest = a->obj.getKey("/Dest");
    if (dest.isNull() && pdf_text(sub(a->obj.getKey("/A"), "/S")) == "GoTo") dest = sub(a->obj.getKey("/A"), "/D");
    return dest_read(d, dest, *pageIndex, *x, *y, *zoom);
}
EXPORT bool SetLinkDestination(Doc* d, Annot* a, int pageIndex, float x, float y, float zoom) {
    QPDFObjectHandle dest = dest_make(d, pageIndex, x, y, zoom);
    if (dest.isNull()) return false;
    a->obj.replaceKey("/Dest", dest);
    a->obj.removeKey("/A");
    return true;
}

// ---- stamps: the kind, and a text stamp's text, date, shape and colour, have no PDF key (/GFStamp...) ----
enum { StampStandard = 1, StampImage, StampText };

static void stamp_size(Annot* a, double width, double height) {
    Box b = annot_box(a->obj);
    set_box(a->obj, {b.llx, b.ury - height, b.llx + width, b.ury});
}

EXPORT bool SetStandardStamp(Annot* a, const char* name, int rotation) {
    std::string s = str8(name);
    if (s.empty()) return false;
    a->obj.replaceKey("/Name", QPDFObjectHandle::newName("/" + s));
    a->obj.replaceKey("/GFStampType", QPDFObjectHandle::newInteger(StampStandard));
    stamp_size(a, text_width(s, 18) + 20, 30);
    return UpdateAnnotAp(a, rotation);
}

EXPORT bool SetTextStamp(Annot* a, const char16_t* content, const char16_t* date, int shape, int color, int rotation) {
    std::string text = utf8(content), when = utf8(date);
    a->obj.replaceKey("/GFStampType", QPDFObjectHandle::newInteger(StampText));
    a->obj.replaceKey("/GFStampText", pdf_string(text));
    a->obj.replaceKey("/GFStampDate", pdf_string(when));
    a->obj.replaceKey("/GFStampShape", QPDFObjectHandle::newInteger(shape));
    a->obj.replaceKey("/GFStampColor", QPDFObjectHandle::newInteger(color));
    a->obj.removeKey("/Name");
    double height = when.empty() ? 28 : 40;
    stamp_size(a, std::max(text_width(text, height * 0.4), text_width(when, height * 0.24)) + height, height);
    return UpdateAnnotAp(a, rotation);
}

static bool image_stamp(Annot* a, QPDFObjectHandle img, int rotation) {
    if (!image_ap(a, img, rotation)) return false;
    if (annot_type(a->obj) == T_STAMP) a->obj.replaceKey("/GFStampType", QPDFObjectHandle::newInteger(StampImage));
    return true;
}
EXPORT bool SetImageStamp(Annot* a, const char16_t* path, const char16_t*, int rotation) {
    return image_stamp(a, image_from_file(*a->doc->pdf, utf8(path)), rotation);
}
EXPORT bool SetImageStampWithPixel(Annot* a, const unsigned char* data, int w, int h, int rotation) {
    return data && w > 0 && h > 0 && image_stamp(a, image_from_bgra(*a->doc->pdf, data, w, h), rotation);
}

EXPORT int GetStampType(Annot* a) {
    int kind = (int)num_key(a->obj, "/GFStampType", 0);
    if (kind) return kind;
    return a->obj.getKey("/Name").isName() ? StampStandard : a->obj.getKey("/AP").isDictionary() ? StampImage : 0;
}
EXPORT char16_t* GetStandardStamp(Annot* a) { return get_text(a, "/Name"); }
EXPORT bool GetTextStamp(Annot* a, char16_t** content, char16_t** date, int* shape, int* color) {
    if (GetStampType(a) != StampText) return false;
    *content = ret_u16(pdf_text(a->obj.getKey("/GFStampText")));
    *date = ret_u16(pdf_text(a->obj.getKey("/GFStampDate")));
    *shape = (int)num_key(a->obj, "/GFStampShape", 0);
    *color = (int)num_key(a->obj, "/GFStampColor", 0);
    return true;
}

// ---- replies and review states (text annotations in reply to another: /IRT, /State, /StateModel) ----
typedef void (*PtrCallback)(void*);
static const char* const states[] = {"Marked", "Unmarked", "Accepted", "Rejected", "Cancelled", "Completed", "None"};

static Annot* reply(Page* p, Annot* a) {
    QPDFObjectHandle dict = QPDFObjectHandle::parse("<< /Type /Annot /Subtype /Text /F 28 >>");
    dict.replaceKey("/IRT", a->obj);
    dict.replaceKey("/Rect", a->obj.getKey("/Rect"));
    dict.replaceKey("/M", QPDFObjectHandle::newString(now_date()));
    return annot_new(p->doc, p->obj, annot_put(p->obj, dict));
}
static bool set_state(Annot* a, int state) {
    if (state < 0 || state > 6) return false;
    a->obj.replaceKey("/State", pdf_string(states[state]));
    a->obj.replaceKey("/StateModel", pdf_string(state <= 1 ? "Marked" : "Review"));
    return true;
}
EXPORT Annot* CreateReplyAnnotation(Page* p, Annot* a) { return reply(p, a); }
EXPORT Annot* CreateReplyStateAnnotation(Page* p, Annot* a, int state) {
    Annot* r = reply(p, a);
    set_state(r, state);
    return r;
}
EXPORT void GetReplies(Page* p, Annot* a, PtrCallback cb) {
    for (auto& r : page_annots(p->obj))
        if (r.getKey("/IRT").getObjGen() == a->obj.getObjGen() && !r.hasKey("/State")) cb(annot_new(p->doc, p->obj, r));
}
EXPORT bool SetReplyAnnotation(Annot* a, Annot* r) {
    r->obj.replaceKey("/IRT", a->obj);
    return true;
}
EXPORT bool IsReplyAnnot(Annot* a) { return a->obj.getKey("/IRT").isDictionary(); }
EXPORT bool SetState(Annot* a, int state) { return set_state(a, state); }
EXPORT int GetState(Annot* a) {
    std::string s = pdf_text(a->obj.getKey("/State"));
    for (int i = 0; i < 7; ++i)
        if (s == states[i]) return i;
    return 6;
}
EXPORT bool IsMarkedStateAnnot(Annot* a) { return pdf_text(a->obj.getKey("/StateModel")) == "Marked"; }
EXPORT bool IsReviewStateAnnot(Annot* a) { return pdf_text(a->obj.getKey("/StateModel")) == "Review"; }
// The latest state reply of the annotation in this model takes the new state (one is added when there is none).
static bool state_reply(Page* p, Annot* a, int state, const char16_t* title, bool marked) {
    if (marked != (state <= 1)) return false;
    Annot* r = nullptr;
    for (auto& o : page_annots(p->obj))
        if (o.getKey("/IRT").getObjGen() == a->obj.getObjGen() && pdf_text(o.getKey("/StateModel")) == (marked ? "Marked" : "Review")) {
            delete r;
            r = annot_new(p->doc, p->obj, o);
        }
    if (!r) r = reply(p, a);
    set_state(r, state);
    set_text(r, "/T", utf8(title));
    delete r;
    return true;
}
EXPORT bool SetMarkedAnnotState(Page* p, Annot* a, int state, const char16_t* title) { return state_reply(p, a, state, title, true); }
EXPORT bool SetReviewAnnotState(Page* p, Annot* a, int state, const char16_t* title) { return state_reply(p, a, state, title, false); }

// ---- sound: samples of a WAV file (PCM) in the annotation's /Sound stream ----
static uint32_t le(const std::string& s, size_t i, int bytes) {
    uint32_t v = 0;
    for (int k = bytes - 1; k >= 0; --k) v = v << 8 | (unsigned char)s[i + k];
    return v;
}
static std::string le_bytes(uint32_t v, int bytes) {
    std::string s;
    for (int k = 0; k < bytes; ++k) s += char(v >> (8 * k));
    return s;
}
// 16-bit samples: little-endian in WAV, big-endian in PDF
static std::string swap16(std::string s, int bits) {
    if (bits == 16)
        for (size_t i = 0; i + 1 < s.size(); i += 2) std::swap(s[i], s[i + 1]);
    return s;
}

EXPORT bool SetSoundPath(Annot* a, const char16_t* path) {
    std::string wav = read_file(utf8(path));
    if (wav.size() < 12 || wav.compare(0, 4, "RIFF") || wav.compare(8, 4, "WAVE")) return false;
    uint32_t channels = 0, rate = 0, bits = 0;
    for (size_t i = 12; i + 8 <= wav.size();) {
        uint32_t len = le(wav, i + 4, 4);
        if (!wav.compare(i, 4, "fmt ") && i + 24 <= wav.size()) { channels = le(wav, i + 10, 2); rate = le(wav, i + 12, 4); bits = le(wav, i + 22, 2); }
        if (!wav.compare(i, 4, "data") && channels) {
            QPDFObjectHandle sound = QPDFObjectHandle::newStream(a->doc->pdf.get(), swap16(wav.substr(i + 8, len), bits));
            sound.getDict().replaceKey("/Type", QPDFObjectHandle::newName("/Sound"));
            sound.getDict().replaceKey("/R", QPDFObjectHandle::newInteger(rate));
            sound.getDict().replaceKey("/C", QPDFObjectHandle::newInteger(channels));
            sound.getDict().replaceKey("/B", QPDFObjectHandle::newInteger(bits));
            sound.getDict().replaceKey("/E", QPDFObjectHandle::newName(bits == 8 ? "/Raw" : "/Signed"));
            a->obj.replaceKey("/Sound", sound);
            return true;
        }
        i += 8 + len + (len & 1);
    }
    return false;
}
EXPORT bool HasSoundSource(Annot* a) { return a->obj.getKey("/Sound").isStream(); }
// Writes the sound as a WAV file <dir>/<name>.wav; returns its path (empty when there is no sound).
EXPORT char16_t* LoadSoundSource(Annot* a, const char16_t* dir, const char16_t* name) {
    QPDFObjectHandle sound = a->obj.getKey("/Sound");
    if (!sound.isStream()) return ret_u16("");
    QPDFObjectHandle d = sound.getDict();
    uint32_t rate = (uint32_t)num_key(d, "/R", 22050), channels = (uint32_t)num_key(d, "/C", 1), bits = (uint32_t)num_key(d, "/B", 8);
    auto buf = sound.getStreamData();
    std::string data = swap16(std::string((const char*)buf->getBuffer(), buf->getSize()), bits);
    std::string out = utf8(dir) + "/" + utf8(name) + ".wav";
    std::ofstream f(out, std::ios::binary);
    f << "RIFF" << le_bytes(36 + data.size(), 4) << "WAVEfmt " << le_bytes(16, 4) << le_bytes(1, 2) << le_bytes(channels, 2)
      << le_bytes(rate, 4) << le_bytes(rate * channels * bits / 8, 4) << le_bytes(channels * bits / 8, 2) << le_bytes(bits, 2)
      << "data" << le_bytes(data.size(), 4) << data;
    return ret_u16(f ? out : "");
}

// ---- movie and rich media: the file specification of the media ----
static QPDFObjectHandle media_spec(Annot* a) {
    if (annot_type(a->obj) == T_MOVIE) return sub(a->obj.getKey("/Movie"), "/F");
    QPDFObjectHandle assets = sub(sub(a->obj.getKey("/RichMediaContent"), "/Assets"), "/Names");
    return assets.isArray() && assets.getArrayNItems() > 1 ? assets.getArrayItem(1) : QPDFObjectHandle::newNull();
}
static std::string spec_name(QPDFObjectHandle spec) {
    if (spec.isString()) return pdf_text(spec);
    return pdf_text(sub(spec, "/UF").isNull() ? sub(spec, "/F") : sub(spec, "/UF"));
}
// C_MEDIASOURCE_TYPE: 0 unknown, 1 URL, 2 embedded stream
EXPORT int GetMediaSrcType(Annot* a) {
    QPDFObjectHandle spec = media_spec(a);
    if (sub(spec, "/EF").isDictionary()) return 2;
    return spec.isString() || pdf_text(sub(spec, "/FS")) == "URL" ? 1 : 0;
}
EXPORT char16_t* GetRichMediaUrl(Annot* a) { return ret_u16(GetMediaSrcType(a) == 1 ? spec_name(media_spec(a)) : ""); }
// Writes the embedded media as <dir>/<name><extension of the embedded file>; returns its path.
EXPORT char16_t* LoadRichMediaSource(Annot* a, const char16_t* dir, const char16_t* name) {
    QPDFObjectHandle spec = media_spec(a), ef = sub(spec, "/EF");
    QPDFObjectHandle file = sub(ef, "/UF").isStream() ? sub(ef, "/UF") : sub(ef, "/F");
    if (!file.isStream()) return ret_u16("");
    std::string original = spec_name(spec);
    size_t dot = original.rfind('.');
    std::string out = utf8(dir) + "/" + utf8(name) + (dot == std::string::npos ? "" : original.substr(dot));
    auto buf = file.getStreamData();
    std::ofstream f(out, std::ios::binary);
    f.write((const char*)buf->getBuffer(), buf->getSize());
    return ret_u16(f ? out : "");
}

// ---- flatten: every shown annotation's appearance becomes page content; annotations and form fields go ----
static void flatten_page(QPDFObjectHandle page, int& count) {
    QPDFObjectHandle annots = page.getKey("/Annots");
    if (!annots.isArray()) return;
    for (auto& a : annots.getArrayAsVector()) {
        if (!a.isDictionary() || annot_type(a) == 16 || ((int)num_key(a, "/F", 0) & 2)) continue;
        if (!a.getKey("/AP").isDictionary()) annot_make_ap(page, a);
        QPDFObjectHandle ap = sub(a.getKey("/AP"), "/N");
        if (ap.isDictionary()) ap = ap.getKey(a.getKey("/AS").isName() ? a.getKey("/AS").getName() : "/Off");
        if (!ap.isStream()) continue;
        Box r = annot_box(a);
        std::vector<double> bb = numbers(ap.getDict().getKey("/BBox")), m = numbers(ap.getDict().getKey("/Matrix"));
        if (bb.size() != 4) continue;
        if (m.size() != 6) m = {1, 0, 0, 1, 0, 0};
        Box t = {1e9, 1e9, -1e9, -1e9};
        for (int k = 0; k < 4; ++k) {
            double x = bb[k & 1 ? 2 : 0], y = bb[k & 2 ? 3 : 1], tx = m[0] * x + m[2] * y + m[4], ty = m[1] * x + m[3] * y + m[5];
            t = {std::min(t.llx, tx), std::min(t.lly, ty), std::max(t.urx, tx), std::max(t.ury, ty)};
        }
        if (t.urx - t.llx <= 0 || t.ury - t.lly <= 0) continue;
        double sx = (r.urx - r.llx) / (t.urx - t.llx), sy = (r.ury - r.lly) / (t.ury - t.lly);
        std::string name = mark_xobject(page, ap);
        page_append_content(page, n(sx) + " 0 0 " + n(sy) + " " + n(r.llx - sx * t.llx) + " " + n(r.lly - sy * t.lly) + " cm " + name + " Do");
        ++count;
    }
    page.removeKey("/Annots");
}

EXPORT void FlattenDocument(Doc* d) {
    int count = 0;
    for (auto& page : doc_pages(d)) flatten_page(page, count);
    if (d->pdf) d->pdf->getRoot().removeKey("/AcroForm");
}
