// Stand-in for the native PDF engine GalleFen.dll: page content editing (Edit and TextEdit regions): text blocks
// of the content stream as edit areas, kept in memory with undo, written back into the page on EndEdit.
#include "edit.h"
#include <algorithm>
#include <cmath>
#include <sstream>

// ---- matrices (PDF order: a b c d e f, row vectors) ----
void edit_mat_mul(const double a[6], const double b[6], double out[6]) {
    double r[6] = {a[0] * b[0] + a[1] * b[2], a[0] * b[1] + a[1] * b[3], a[2] * b[0] + a[3] * b[2],
                   a[2] * b[1] + a[3] * b[3], a[4] * b[0] + a[5] * b[2] + b[4], a[4] * b[1] + a[5] * b[3] + b[5]};
    std::copy(r, r + 6, out);
}

Box edit_transform_box(const double m[6], const Box& b) {
    Box r{1e18, 1e18, -1e18, -1e18};
    for (double x : {b.llx, b.urx})
        for (double y : {b.lly, b.ury}) {
            double px = x * m[0] + y * m[2] + m[4], py = x * m[1] + y * m[3] + m[5];
            r = {std::min(r.llx, px), std::min(r.lly, py), std::max(r.urx, px), std::max(r.ury, py)};
        }
    return r;
}

Box edit_box_intersect(const Box& a, const Box& b) {
    Box r{std::max(a.llx, b.llx), std::max(a.lly, b.lly), std::min(a.urx, b.urx), std::min(a.ury, b.ury)};
    if (r.urx < r.llx) r.urx = r.llx;
    if (r.ury < r.lly) r.ury = r.lly;
    return r;
}

std::string edit_num(double v) { return QUtil::double_to_string(std::fabs(v) < 1e-6 ? 0 : v, 4); }

// ---- resources of the page the edit writes into ----
QPDFObjectHandle edit_resources(QPDFObjectHandle page, const char* kind) {
    QPDFObjectHandle res = QPDFPageObjectHelper(page).getAttribute("/Resources", true);
    if (!res.isDictionary()) { res = QPDFObjectHandle::newDictionary(); page.replaceKey("/Resources", res); }
    QPDFObjectHandle d = res.getKey(kind);
    if (!d.isDictionary()) { d = QPDFObjectHandle::newDictionary(); res.replaceKey(kind, d); }
    return d;
}

// Name of a resource equal to obj (by object id, or by the test given), added under prefix when missing.
static std::string resource_name(QPDFObjectHandle dict, const std::string& prefix, QPDFObjectHandle obj,
                                 bool (*same)(QPDFObjectHandle, QPDFObjectHandle)) {
    for (auto& k : dict.getKeys())
        if (same(dict.getKey(k), obj)) return k;
    int n = 1;
    while (dict.hasKey(prefix + std::to_string(n))) ++n;
    QPDF* q = dict.getOwningQPDF();
    dict.replaceKey(prefix + std::to_string(n), obj.isIndirect() || !q ? obj : q->makeIndirectObject(obj));
    return prefix + std::to_string(n);
}

std::string edit_alpha_gs(QPDFObjectHandle page, float alpha) {
    QPDFObjectHandle gs = QPDFObjectHandle::parse("<< /Type /ExtGState /ca " + QUtil::double_to_string(alpha, 3) +
                                                  " /CA " + QUtil::double_to_string(alpha, 3) + " >>");
    return resource_name(edit_resources(page, "/ExtGState"), "/GFa", gs, [](QPDFObjectHandle a, QPDFObjectHandle b) {
        return a.isDictionary() && a.getKey("/ca").isNumber() && a.getKey("/CA").isNumber() &&
               std::fabs(a.getKey("/ca").getNumericValue() - b.getKey("/ca").getNumericValue()) < 1e-3 &&
               std::fabs(a.getKey("/CA").getNumericValue() - b.getKey("/ca").getNumericValue()) < 1e-3;
    });
}

std::string edit_xobject_name(QPDFObjectHandle page, QPDFObjectHandle xobj) {
    return resource_name(edit_resources(page, "/XObject"), "/GFIm", xobj, [](QPDFObjectHandle a, QPDFObjectHandle b) {
        return a.isIndirect() && a.getObjGen() == b.getObjGen();
    });
}

// ---- fonts: the standard families the stand-in writes text with ----
static const char* kFonts[3][4] = {
    {"Courier", "Courier-Bold", "Courier-Oblique", "Courier-BoldOblique"},
    {"Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique"},
    {"Times-Roman", "Times-Bold", "Times-Italic", "Times-BoldItalic"}};

static int font_family(const std::string& name) {
    for (int i = 0; i < 3; ++i)
        if (name == kFonts[i][0]) return i;
    return -1;
}

// A BaseFont as family, bold, italic ("ABCDEF+Times-BoldItalic" -> Times-Roman, bold, italic).
static void parse_base_font(std::string base, EditStyle& st) {
    if (base.size() > 7 && base[6] == '+') base = base.substr(7);
    st.bold = base.find("Bold") != std::string::npos;
    st.italic = base.find("Italic") != std::string::npos || base.find("Oblique") != std::string::npos;
    st.font = base.substr(0, base.find_first_of("-,"));
    if (st.font == "Times") st.font = "Times-Roman";
}

static std::string style_font(QPDFObjectHandle page, const EditStyle& st) {
    QPDFObjectHandle fonts = edit_resources(page, "/Font");
    if (!st.res.empty() && fonts.getKey(st.res).isDictionary()) return st.res;
    int fam = font_family(st.font);
    std::string base = kFonts[fam < 0 ? 1 : fam][(st.bold ? 1 : 0) + (st.italic ? 2 : 0)];
    QPDFObjectHandle font = QPDFObjectHandle::parse("<< /Type /Font /Subtype /Type1 /BaseFont /" + base +
                                                    " /Encoding /WinAnsiEncoding >>");
    return resource_name(fonts, "/GFF", font, [](QPDFObjectHandle a, QPDFObjectHandle b) {
        return a.isDictionary() && a.getKey("/BaseFont").isName() && a.getKey("/Encoding").isName() &&
               a.getKey("/BaseFont").getName() == b.getKey("/BaseFont").getName() &&
               a.getKey("/Encoding").getName() == "/WinAnsiEncoding";
    });
}

static bool same_style(const EditStyle& a, const EditStyle& b) {
    return a.font == b.font && a.res == b.res && a.size == b.size && a.r == b.r && a.g == b.g && a.b == b.b &&
           a.alpha == b.alpha && a.bold == b.bold && a.italic == b.italic;
}

// ---- reading the page content: text objects and placed images as areas ----
namespace {
struct GState {
    double ctm[6] = {1, 0, 0, 1, 0, 0};
    float r = 0, g = 0, b = 0, alpha = 1;
    Box clip{};
    bool hasClip = false;
};

struct EditParser : QPDFObjectHandle::ParserCallbacks {
    QPDFObjectHandle page, res;
    bool takeText, takeImages;  // model these kinds, and leave them out of `out`
    std::vector<QPDFObjectHandle> ops;
    GState gs;
    std::vector<GState> stack;
    double tm[6] = {1, 0, 0, 1, 0, 0}, lm[6] = {1, 0, 0, 1, 0, 0}, size = 12, leading = 0;
    EditStyle font;
    EditArea cur;
    std::vector<float> bases, heights;
    double lastX = NAN, lastY = NAN, minX = 0, maxX = 0;
    Box path{};
    bool pathRect = false, clipPending = false, inText = false;
    std::vector<EditArea> found;
    std::string out;

    double num(size_t i) { return i < ops.size() && ops[i].isNumber() ? ops[i].getNumericValue() : 0; }
    QPDFObjectHandle resource(const char* kind, size_t i) {
        QPDFObjectHandle d = res.isDictionary() ? res.getKey(kind) : QPDFObjectHandle();
        return d.isDictionary() && i < ops.size() && ops[i].isName() ? d.getKey(ops[i].getName()) : QPDFObjectHandle();
    }
    void moveLine(double tx, double ty) {
        lm[4] += tx * lm[0] + ty * lm[2];
        lm[5] += tx * lm[1] + ty * lm[3];
        std::copy(lm, lm + 6, tm);
    }
    void setColor(size_t n) {
        if (n == 1) gs.r = gs.g = gs.b = num(0);
        else if (n == 3) { gs.r = num(0); gs.g = num(1); gs.b = num(2); }
        else if (n == 4) {
            gs.r = (1 - num(0)) * (1 - num(3)); gs.g = (1 - num(1)) * (1 - num(3)); gs.b = (1 - num(2)) * (1 - num(3));
        }
    }
    void show(const std::string& bytes) {
        double m[6];
        edit_mat_mul(tm, gs.ctm, m);
        double scale = std::sqrt(m[2] * m[2] + m[3] * m[3]);
        double h = size * (scale > 0 ? scale : 1), w = h * 0.5;
        double x = m[4], y = m[5];
        EditStyle st = font;
        st.size = float(h); st.r = gs.r; st.g = gs.g; st.b = gs.b; st.alpha = gs.alpha;
        CPoint p = point_to_page_space(page, x, y);
        if (cur.secs.empty() || (std::fabs(y - lastY) > h * 0.5 || x < lastX - w)) {
            cur.secs.push_back({});
            bases.push_back(p.y);
            heights.push_back(float(h));
            if (cur.secs.size() == 1) minX = maxX = p.x;
        } else if (x > lastX + w * 0.8) {
            cur.secs.back().chars.push_back({U' ', st});
        }
        minX = std::min(minX, double(p.x));
        std::u32string text = decode8(QPDFObjectHandle::newString(bytes).getUTF8Value());
        for (char32_t c : text) cur.secs.back().chars.push_back({c, st});
        heights.back() = std::max(heights.back(), float(h));
        lastX = x + w * text.size();
        lastY = y;
        maxX = std::max(maxX, double(p.x + w * text.size()));
        tm[4] += 0.5 * size * text.size();
    }
    void endText() {
        if (!cur.secs.empty()) {
            cur.text = true;
            cur.frame = {float(minX), bases.front() - 0.8f * heights.front(), float(maxX), bases.back() + 0.2f * heights.back()};
            cur.leading = bases.size() > 1 ? bases[1] - bases[0] : 0;
            cur.def = cur.secs.front().chars.empty() ? font : cur.secs.front().chars.front().st;
            found.push_back(cur);
        }
        cur = EditArea();
        bases.clear(); heights.clear();
        lastX = lastY = NAN;
    }
    void handleObject(QPDFObjectHandle obj) override {
        if (!obj.isOperator()) { ops.push_back(obj); return; }
        std::string op = obj.getOperatorValue();
        bool drop = inText && takeText;
        if (op == "q") stack.push_back(gs);
        else if (op == "Q") { if (!stack.empty()) { gs = stack.back(); stack.pop_back(); } }
        else if (op == "cm") { double m[6] = {num(0), num(1), num(2), num(3), num(4), num(5)}; edit_mat_mul(m, gs.ctm, gs.ctm); }
        else if (op == "rg" || op == "g" || op == "k") setColor(ops.size());
        else if ((op == "sc" || op == "scn") && !ops.empty() && ops.back().isNumber()) setColor(ops.size());
        else if (op == "gs") {
            QPDFObjectHandle e = resource("/ExtGState", 0);
            if (e.isDictionary() && e.getKey("/ca").isNumber()) gs.alpha = e.getKey("/ca").getNumericValue();
        } else if (op == "re") {
            Box b = edit_transform_box(gs.ctm, {num(0), num(1), num(0) + num(2), num(1) + num(3)});
            path = pathRect ? Box{std::min(path.llx, b.llx), std::min(path.lly, b.lly), std::max(path.urx, b.urx), std::max(path.ury, b.ury)} : b;
            pathRect = true;
        } else if (op == "m" || op == "l" || op == "c" || op == "v" || op == "y") pathRect = false;
        else if (op == "W" || op == "W*") clipPending = true;
        else if (op == "n" || op == "f" || op == "F" || op == "f*" || op == "S" || op == "s" || op == "B" || op == "B*" || op == "b" || op == "b*") {
            if (clipPending && pathRect) { gs.clip = gs.hasClip ? edit_box_intersect(gs.clip, path) : path; gs.hasClip = true; }
            clipPending = pathRect = false;
        } else if (op == "BT") {
            inText = true;
            drop = takeText;
            double id[6] = {1, 0, 0, 1, 0, 0};
            std::copy(id, id + 6, tm); std::copy(id, id + 6, lm);
        } else if (op == "ET") { inText = false; if (takeText) endText(); }
        else if (op == "Tf" && !ops.empty()) {
            size = num(1);
            font = EditStyle();
            QPDFObjectHandle f = resource("/Font", 0);
            if (f.isDictionary() && f.getKey("/BaseFont").isName()) parse_base_font(f.getKey("/BaseFont").getName().substr(1), font);
            font.res = ops[0].isName() ? ops[0].getName() : "";
        } else if (op == "TL") leading = num(0);
        else if (op == "Td") moveLine(num(0), num(1));
        else if (op == "TD") { leading = -num(1); moveLine(num(0), num(1)); }
        else if (op == "Tm") { for (int i = 0; i < 6; ++i) lm[i] = tm[i] = num(i); }
        else if (op == "T*") moveLine(0, -leading);
        else if (!takeText) {}
        else if (op == "Tj" && !ops.empty() && ops[0].isString()) show(ops[0].getStringValue());
        else if (op == "'" && !ops.empty() && ops[0].isString()) { moveLine(0, -leading); show(ops[0].getStringValue()); }
        else if (op == "\"" && ops.size() > 2 && ops[2].isString()) { moveLine(0, -leading); show(ops[2].getStringValue()); }
        else if (op == "TJ" && !ops.empty() && ops[0].isArray()) {
            for (auto& item : ops[0].getArrayAsVector()) {
                if (item.isString()) show(item.getStringValue());
                else if (item.isNumber()) tm[4] -= item.getNumericValue() / 1000.0 * size;
            }
        }
        if (op == "Do" && takeImages) {
            QPDFObjectHandle x = resource("/XObject", 0);
            if (x.isStream() && x.getDict().getKey("/Subtype").isName() && x.getDict().getKey("/Subtype").getName() == "/Image") {
                EditArea a;
                a.text = false;
                a.xobj = x;
                std::copy(gs.ctm, gs.ctm + 6, a.m);
                a.clip = gs.clip; a.hasClip = gs.hasClip; a.alpha = gs.alpha;
                found.push_back(a);
                drop = true;
            }
        }
        if (!drop) {
            for (auto& o : ops) out += o.unparse() + " ";
            out += op + "\n";
        }
        ops.clear();
    }
    void handleEOF() override {}
};
}  // namespace

static EditParser parse_page(EditPage* ep) {
    EditParser p;
    p.page = ep->page;
    p.res = QPDFPageObjectHelper(ep->page).getAttribute("/Resources", false);
    p.takeText = ep->type & 1;
    p.takeImages = ep->type & 2;
    try {
        QPDFPageObjectHelper(ep->page).parseContents(&p);
    } catch (std::exception&) {
    }
    return p;
}

// ---- text layout: a section is one line; glyphs are half the font size wide ----
static float char_w(const EditChar& c) { return c.st.size * 0.5f; }
static float sec_h(const EditArea* a, int k) {
    float h = 0;
    for (auto& c : a->secs[k].chars) h = std::max(h, c.st.size);
    return h > 0 ? h : a->def.size;
}
static float sec_base(const EditArea* a, int k) {
    float y = a->frame.top + 0.8f * sec_h(a, 0);
    for (int i = 1; i <= k; ++i) y += a->leading > 0 ? a->leading : 1.2f * sec_h(a, i);
    return y;
}
// x of the caret before char i of section k
static float caret_x(const EditArea* a, int k, int i) {
    const EditSection& s = a->secs[k];
    float w = 0, before = 0;
    for (size_t j = 0; j < s.chars.size(); ++j) {
        if ((int)j < i) before += char_w(s.chars[j]);
        w += char_w(s.chars[j]);
    }
    float x = a->frame.left;
    if (s.align == 3) x = a->frame.right - w;
    else if (s.align == 5) x = a->frame.left + (a->frame.right - a->frame.left - w) / 2;
    return x + before;
}
static CRect line_rect(const EditArea* a, int k, int from, int to) {
    float base = sec_base(a, k), h = sec_h(a, k);
    return {caret_x(a, k, from), base - 0.8f * h, caret_x(a, k, to), base + 0.2f * h};
}

// ---- places ----
typedef EditCharPlace_Cpp Place;
static bool before(const Place& a, const Place& b) {
    return a.section_index != b.section_index ? a.section_index < b.section_index : a.char_index < b.char_index;
}
static Place clamp(const EditArea* a, Place p) {
    p.section_index = std::max(0, std::min(p.section_index, (int)a->secs.size() - 1));
    p.char_index = std::max(0, std::min(p.char_index, (int)a->secs[p.section_index].chars.size()));
    p.line_index = p.run_index = 0;
    return p;
}
static void order(const EditArea* a, Place& s, Place& e) {
    s = clamp(a, s); e = clamp(a, e);
    if (before(e, s)) std::swap(s, e);
}
static Place place(int k, int i) { return {k, 0, 0, i}; }

static Place place_at(const EditArea* a, CPoint pt) {
    int best = 0;
    float dist = 1e30f;
    for (int k = 0; k < (int)a->secs.size(); ++k) {
        float mid = sec_base(a, k) - 0.3f * sec_h(a, k), d = std::fabs(pt.y - mid);
        if (d < dist) { dist = d; best = k; }
    }
    int idx = 0;
    dist = 1e30f;
    for (int i = 0; i <= (int)a->secs[best].chars.size(); ++i) {
        float d = std::fabs(pt.x - caret_x(a, best, i));
        if (d < dist) { dist = d; idx = i; }
    }
    return place(best, idx);
}

static std::string range_text(const EditArea* a, Place s, Place e) {
    order(a, s, e);
    std::u32string t;
    for (int k = s.section_index; k <= e.section_index; ++k) {
        const auto& ch = a->secs[k].chars;
        int from = k == s.section_index ? s.char_index : 0, to = k == e.section_index ? e.char_index : (int)ch.size();
        for (int i = from; i < to; ++i) t += ch[i].ch;
        if (k < e.section_index) t += U'\n';
    }
    return encode8(t);
}

static bool is_space(char32_t c) { return c == U' ' || c == U'\t' || c == 0xA0; }

// ---- the edit page ----
EditArea* edit_new_area(EditPage* ep, bool text) {
    ep->all.emplace_back(new EditArea());
    EditArea* a = ep->all.back().get();
    a->text = text;
    a->ep = ep;
    return a;
}

static EditSnapshot snapshot(EditPage* ep) {
    EditSnapshot s{ep->areas, {}};
    for (EditArea* a : ep->areas) s.data.push_back(*a);
    return s;
}
static void restore(EditPage* ep, const EditSnapshot& s) {
    for (size_t i = 0; i < s.live.size(); ++i) *s.live[i] = s.data[i];
    ep->areas = s.live;
}

void edit_begin_change(EditPage* ep, bool addUndo) {
    if (!addUndo) return;
    ep->undo.push_back(snapshot(ep));
    ep->redo.clear();
}

typedef void (*UpdateUICallback)(void* callbacks, int pageIndex);
void edit_changed(EditPage* ep) {
    ep->dirty = true;
    void** slots = (void**)ep->callbacks;
    if (slots && slots[6]) ((UpdateUICallback)slots[6])(ep->callbacks, page_index(ep->doc, ep->page));
}

static void load_areas(EditPage* ep) {
    ep->areas.clear();
    ep->undo.clear();
    ep->redo.clear();
    for (EditArea& f : parse_page(ep).found) {
        EditArea* a = edit_new_area(ep, f.text);
        *a = f;
        a->ep = ep;
        ep->areas.push_back(a);
    }
    ep->loaded = true;
}

static std::string text_content(EditPage* ep, const EditArea* a) {
    std::ostringstream s;
    s << "q BT\n";
    float alpha = 1;
    for (int k = 0; k < (int)a->secs.size(); ++k) {
        const auto& ch = a->secs[k].chars;
        float x = caret_x(a, k, 0), base = sec_base(a, k);
        for (size_t i = 0; i < ch.size();) {
            size_t j = i;
            std::u32string run;
            float w = 0;
            for (; j < ch.size() && same_style(ch[j].st, ch[i].st); ++j) { run += ch[j].ch; w += char_w(ch[j]); }
            const EditStyle& st = ch[i].st;
            if (st.alpha != alpha) { s << edit_alpha_gs(ep->page, st.alpha) << " gs\n"; alpha = st.alpha; }
            double px, py;
            point_from_page_space(ep->page, {x, base}, px, py);
            s << style_font(ep->page, st) << " " << edit_num(st.size) << " Tf " << edit_num(st.r) << " " << edit_num(st.g) << " "
              << edit_num(st.b) << " rg 1 0 0 1 " << edit_num(px) << " " << edit_num(py) << " Tm " << pdf_literal(to_latin1(encode8(run))) << " Tj\n";
            x += w;
            i = j;
        }
    }
    s << "ET Q\n";
    return s.str();
}


// The page's content again: what the edit does not model as it was, then every area.
static void write_page(EditPage* ep) {
    std::string content = "q\n" + parse_page(ep).out + "Q\n";
    for (EditArea* a : ep->areas) content += a->text ? text_content(ep, a) : edit_image_content(ep, a);
    ep->page.replaceKey("/Contents", QPDFObjectHandle::newStream(ep->page.getOwningQPDF(), content));
    ep->dirty = false;
}

EXPORT EditPage* InitEditPage(Page* p) { return p ? new EditPage{p->doc, p->obj} : nullptr; }
EXPORT void ClearEditPage(EditPage* ep) { delete ep; }
EXPORT void SetEditPageCallback(EditPage* ep, void* callbacks) { ep->callbacks = callbacks; }

EXPORT void BeginEdit(EditPage* ep, int type) {
    if (ep->loaded && ep->type == type) return;
    if (ep->dirty) write_page(ep);
    ep->type = type;
    load_areas(ep);
}
EXPORT bool DoSomethingAfterEnd(EditPage* ep) { return ep->loaded; }
EXPORT void EndEdit(EditPage* ep) {
    if (ep->dirty) write_page(ep);
}

EXPORT bool CanUndo(EditPage* ep) { return !ep->undo.empty(); }
EXPORT bool CanRedo(EditPage* ep) { return !ep->redo.empty(); }
static EditArea* step(EditPage* ep, std::vector<EditSnapshot>& from, std::vector<EditSnapshot>& to) {
    if (from.empty()) return nullptr;
    to.push_back(snapshot(ep));
    restore(ep, from.back());
    from.pop_back();
    edit_changed(ep);
    return ep->areas.empty() ? nullptr : ep->areas.front();
}
EXPORT EditArea* Undo(EditPage* ep, Place* place) { return step(ep, ep->undo, ep->redo); }
EXPORT EditArea* Redo(EditPage* ep, Place* place) { return step(ep, ep->redo, ep->undo); }

EXPORT int GetEditAreaCount(EditPage* ep) { return (int)ep->areas.size(); }
EXPORT EditArea* GetEditArea(EditPage* ep, int index) {
    return index >= 0 && index < (int)ep->areas.size() ? ep->areas[index] : nullptr;
}
EXPORT void RemoveEditAreaByIndex(EditPage* ep, int index, BOOL32 addUndo) {
    if (index < 0 || index >= (int)ep->areas.size()) return;
    edit_begin_change(ep, addUndo);
    ep->areas.erase(ep->areas.begin() + index);
    edit_changed(ep);
}
EXPORT bool IsTextArea(EditArea* a) { return a && a->text; }
EXPORT bool IsImageArea(EditArea* a) { return a && !a->text; }

EXPORT EditArea* CreateNewTextArea(Page* p, EditPage* ep, CRect rect, const char* fontName, float fontSize, const float* color,
                                   float transparency, BOOL32 isBold, BOOL32 isItalic, int alignType, BOOL32 addUndo) {
    edit_begin_change(ep, addUndo);
    EditArea* a = edit_new_area(ep, true);
    a->frame = {std::min(rect.left, rect.right), std::min(rect.top, rect.bottom), std::max(rect.left, rect.right),
                std::max(rect.top, rect.bottom)};
    EditStyle& st = a->def;
    st.font = font_family(str8(fontName)) < 0 ? "Helvetica" : str8(fontName);
    st.size = fontSize;
    // the colour arrives as 0..255, as in the other colour entries of the edit region
    st.r = color[0] / 255; st.g = color[1] / 255; st.b = color[2] / 255;
    st.alpha = transparency;
    st.bold = isBold; st.italic = isItalic;
    a->secs.push_back({});
    a->secs[0].align = alignType;
    ep->areas.push_back(a);
    edit_changed(ep);
    return a;
}

// Copies keep the area's data; a paste makes a new area on the edit page, its top-left at the point.
EXPORT EditArea* CopyArea(EditPage* ep, EditArea* a) { return a ? new EditArea(*a) : nullptr; }
EXPORT void DestroyAreaInfo(EditPage* ep, EditArea* info) { delete info; }
EXPORT char16_t* GetCopyAreaContent(EditPage* ep, EditArea* info) {
    return ret_u16(info->text ? range_text(info, place(0, 0), place((int)info->secs.size() - 1, 1 << 30)) : "");
}
EXPORT EditArea* PasteArea(Page* p, EditPage* ep, EditArea* info, CPoint point, BOOL32 addUndo) {
    edit_begin_change(ep, addUndo);
    EditArea* a = edit_new_area(ep, info->text);
    *a = *info;
    a->ep = ep;
    if (a->text) {
        float w = a->frame.right - a->frame.left, h = a->frame.bottom - a->frame.top;
        a->frame = {point.x, point.y, point.x + w, point.y + h};
        for (auto& s : a->secs)
            for (auto& c : s.chars) c.st.res.clear();  // the font resources belong to the page copied from
        a->def.res.clear();
    } else {
        if (a->xobj.getOwningQPDF() != ep->page.getOwningQPDF()) a->xobj = ep->page.getOwningQPDF()->copyForeignObject(a->xobj);
        Box shown = edit_image_shown(info);
        double px, py;
        point_from_page_space(ep->page, point, px, py);
        double t[6] = {1, 0, 0, 1, px - shown.llx, py - shown.ury};
        edit_mat_mul(a->m, t, a->m);
        if (a->hasClip) a->clip = edit_transform_box(t, a->clip);
    }
    ep->areas.push_back(a);
    edit_changed(ep);
    return a;
}

EXPORT void GetFrame(Page* p, EditArea* a, CRect* r) {
    *r = a->text ? a->frame : to_page_space(a->ep->page, edit_image_frame(a));
}
EXPORT void SetFrame(Page* p, EditArea* a, CRect r, BOOL32 addUndo) {
    if (!a->text) return;
    edit_begin_change(a->ep, addUndo);
    a->frame = {std::min(r.left, r.right), std::min(r.top, r.bottom), std::max(r.left, r.right), std::max(r.top, r.bottom)};
    edit_changed(a->ep);
}

// ---- caret moves ----
EXPORT bool GetBeginAndEndCharPlace(EditArea* a, Place* b, Place* e) {
    *b = place(0, 0);
    *e = place((int)a->secs.size() - 1, (int)a->secs.back().chars.size());
    return true;
}
EXPORT bool GetPrevCharPlace(EditArea* a, Place cur, Place* out) {
    Place p = clamp(a, cur);
    if (p.char_index > 0) *out = place(p.section_index, p.char_index - 1);
    else if (p.section_index > 0) *out = place(p.section_index - 1, (int)a->secs[p.section_index - 1].chars.size());
    else return false;
    return true;
}
EXPORT bool GetNextCharPlace(EditArea* a, Place cur, Place* out) {
    Place p = clamp(a, cur);
    if (p.char_index < (int)a->secs[p.section_index].chars.size()) *out = place(p.section_index, p.char_index + 1);
    else if (p.section_index + 1 < (int)a->secs.size()) *out = place(p.section_index + 1, 0);
    else return false;
    return true;
}
static bool vertical(EditArea* a, Place cur, Place* out, int dir) {
    Place p = clamp(a, cur);
    int k = p.section_index + dir;
    if (k < 0 || k >= (int)a->secs.size()) return false;
    *out = place_at(a, {caret_x(a, p.section_index, p.char_index), sec_base(a, k)});
    return true;
}
EXPORT bool GetUpCharPlace(EditArea* a, Place cur, Place* out) { return vertical(a, cur, out, -1); }
EXPORT bool GetDownCharPlace(EditArea* a, Place cur, Place* out) { return vertical(a, cur, out, 1); }
// A line is a section here: line and section moves are the same.
EXPORT bool GetLineBeginCharPlace(EditArea* a, Place cur, Place* out) { *out = place(clamp(a, cur).section_index, 0); return true; }
EXPORT bool GetLineEndCharPlace(EditArea* a, Place cur, Place* out) {
    int k = clamp(a, cur).section_index;
    *out = place(k, (int)a->secs[k].chars.size());
    return true;
}
EXPORT bool GetSectionBeginCharPlace(EditArea* a, Place cur, Place* out) { return GetLineBeginCharPlace(a, cur, out); }
EXPORT bool GetSectionEndCharPlace(EditArea* a, Place cur, Place* out) { return GetLineEndCharPlace(a, cur, out); }
EXPORT bool GetNextWordCharPlace(EditArea* a, Place cur, Place* out) {
    Place p = clamp(a, cur);
    const auto& ch = a->secs[p.section_index].chars;
    int i = p.char_index, n = (int)ch.size();
    if (i == n) return GetNextCharPlace(a, p, out);
    while (i < n && !is_space(ch[i].ch)) ++i;
    while (i < n && is_space(ch[i].ch)) ++i;
    *out = place(p.section_index, i);
    return true;
}
EXPORT bool GetPreWordCharPlace(EditArea* a, Place cur, Place* out) {
    Place p = clamp(a, cur);
    const auto& ch = a->secs[p.section_index].chars;
    int i = p.char_index;
    if (i == 0) return GetPrevCharPlace(a, p, out);
    while (i > 0 && is_space(ch[i - 1].ch)) --i;
    while (i > 0 && !is_space(ch[i - 1].ch)) --i;
    *out = place(p.section_index, i);
    return true;
}

// ---- selection ----
EXPORT bool SelectCharItemAtPos(Page* p, EditArea* a, CPoint pt, Place* out) { *out = place_at(a, pt); return true; }
EXPORT bool SelectCharsRangeAtPos(Page* p, EditArea* a, CPoint from, CPoint to, Place* s, Place* e) {
    *s = place_at(a, from);
    *e = place_at(a, to);
    order(a, *s, *e);
    return true;
}
EXPORT bool RefreshRange(EditArea* a, Place* s, Place* e) { order(a, *s, *e); return true; }
static std::vector<CRect> range_rects(const EditArea* a, Place s, Place e) {
    std::vector<CRect> out;
    order(a, s, e);
    if (!before(s, e)) return out;
    for (int k = s.section_index; k <= e.section_index; ++k)
        out.push_back(line_rect(a, k, k == s.section_index ? s.char_index : 0,
                                k == e.section_index ? e.char_index : (int)a->secs[k].chars.size()));
    return out;
}
EXPORT int GetSelectLineRectsCounts(EditArea* a, Place s, Place e) { return (int)range_rects(a, s, e).size(); }
EXPORT bool GetSelectLineRects(Page* p, EditArea* a, Place s, Place e, CRect* rects) {
    for (CRect& r : range_rects(a, s, e)) *rects++ = r;
    return true;
}
EXPORT bool GetRectForWordAtPos(Page* p, EditArea* a, CPoint pt, CRect* r, Place* s, Place* e) {
    Place at = place_at(a, pt);
    const auto& ch = a->secs[at.section_index].chars;
    int i = at.char_index, j = at.char_index;
    while (i > 0 && !is_space(ch[i - 1].ch)) --i;
    while (j < (int)ch.size() && !is_space(ch[j].ch)) ++j;
    *s = place(at.section_index, i);
    *e = place(at.section_index, j);
    *r = line_rect(a, at.section_index, i, j);
    return true;
}
EXPORT bool GetRectForLineAtPos(Page* p, EditArea* a, CPoint pt, CRect* r, Place* s, Place* e) {
    int k = place_at(a, pt).section_index;
    *s = place(k, 0);
    *e = place(k, (int)a->secs[k].chars.size());
    *r = line_rect(a, k, 0, e->char_index);
    return true;
}
EXPORT bool GetSectionAtPos(Page* p, EditArea* a, CPoint pt, Place* s, Place* e) {
    CRect r;
    return GetRectForLineAtPos(p, a, pt, &r, s, e);
}
EXPORT char16_t* GetTextByRange(EditArea* a, Place s, Place e) { return ret_u16(range_text(a, s, e)); }

EXPORT bool GetTextCursorPoints(Page* p, EditArea* a, Place at, CPoint* low, CPoint* high) {
    at = clamp(a, at);
    CRect r = line_rect(a, at.section_index, at.char_index, at.char_index);
    *low = {r.left, r.bottom};
    *high = {r.left, r.top};
    return true;
}

// ---- text changes ----
static Place delete_range(EditArea* a, Place s, Place e) {
    order(a, s, e);
    auto& first = a->secs[s.section_index].chars;
    auto& last = a->secs[e.section_index].chars;
    std::vector<EditChar> tail(last.begin() + e.char_index, last.end());
    first.erase(first.begin() + s.char_index, first.end());
    first.insert(first.end(), tail.begin(), tail.end());
    a->secs.erase(a->secs.begin() + s.section_index + 1, a->secs.begin() + e.section_index + 1);
    return s;
}

static Place insert_text(EditArea* a, Place at, const std::string& text) {
    at = clamp(a, at);
    const auto& cur = a->secs[at.section_index].chars;
    EditStyle st = at.char_index > 0 ? cur[at.char_index - 1].st : !cur.empty() ? cur[0].st : a->def;
    std::u32string t = decode8(text);
    for (size_t i = 0; i < t.size(); ++i) {
        auto& chars = a->secs[at.section_index].chars;
        if (t[i] == U'\r' || t[i] == U'\n') {
            if (t[i] == U'\r' && i + 1 < t.size() && t[i + 1] == U'\n') ++i;
            EditSection next;
            next.align = a->secs[at.section_index].align;
            next.chars.assign(chars.begin() + at.char_index, chars.end());
            chars.erase(chars.begin() + at.char_index, chars.end());
            a->secs.insert(a->secs.begin() + at.section_index + 1, next);
            at = place(at.section_index + 1, 0);
        } else {
            chars.insert(chars.begin() + at.char_index, EditChar{t[i], st});
            ++at.char_index;
        }
    }
    return at;
}

EXPORT bool InsertText(EditArea* a, Place at, const char16_t* text, Place* out, BOOL32 addUndo) {
    edit_begin_change(a->ep, addUndo);
    *out = insert_text(a, at, utf8(text));
    edit_changed(a->ep);
    return true;
}
EXPORT bool ReplaceText(EditArea* a, Place* s, Place* e, const char16_t* text, BOOL32 addUndo) {
    edit_begin_change(a->ep, addUndo);
    *s = delete_range(a, *s, *e);
    *e = insert_text(a, *s, utf8(text));
    edit_changed(a->ep);
    return true;
}
EXPORT bool DeleteChars(EditArea* a, Place s, Place e, Place* out, BOOL32 addUndo) {
    order(a, s, e);
    if (!before(s, e)) return false;
    edit_begin_change(a->ep, addUndo);
    *out = delete_range(a, s, e);
    edit_changed(a->ep);
    return true;
}
EXPORT bool BackSpaceChar(EditArea* a, Place at, Place* out, BOOL32 addUndo) {
    Place prev;
    return GetPrevCharPlace(a, at, &prev) && DeleteChars(a, prev, at, out, addUndo);
}
EXPORT bool DeleteChar(EditArea* a, Place at, Place* out, BOOL32 addUndo) {
    Place next;
    return GetNextCharPlace(a, at, &next) && DeleteChars(a, at, next, out, addUndo);
}

// ---- style ----
// A style change applies to the chars of the range; with an empty range, to the text typed at the caret.
template <class F>
static bool restyle(EditArea* a, Place s, Place e, BOOL32 addUndo, F f) {
    order(a, s, e);
    edit_begin_change(a->ep, addUndo);
    if (!before(s, e)) {
        const auto& ch = a->secs[s.section_index].chars;
        if (s.char_index > 0) a->def = ch[s.char_index - 1].st;
        f(a->def);
    }
    for (int k = s.section_index; k <= e.section_index; ++k) {
        auto& ch = a->secs[k].chars;
        int to = k == e.section_index ? e.char_index : (int)ch.size();
        for (int i = k == s.section_index ? s.char_index : 0; i < to; ++i) f(ch[i].st);
    }
    edit_changed(a->ep);
    return true;
}
static const EditStyle& style_at(const EditArea* a, Place p) {
    p = clamp(a, p);
    const auto& ch = a->secs[p.section_index].chars;
    if (ch.empty()) return a->def;
    return ch[std::max(0, p.char_index - 1)].st;
}

EXPORT bool SetCharsFontSize(EditArea* a, Place s, Place e, float size, BOOL32 autoBlock, BOOL32 addUndo) {
    return restyle(a, s, e, addUndo, [&](EditStyle& st) { st.size = size; });
}
EXPORT bool SetCharsFontColor(EditArea* a, Place s, Place e, const int* c, BOOL32 addUndo) {
    return restyle(a, s, e, addUndo, [&](EditStyle& st) { st.r = c[0] / 255.f; st.g = c[1] / 255.f; st.b = c[2] / 255.f; });
}
EXPORT bool SetCharsFontTransparency(EditArea* a, Place s, Place e, float alpha, BOOL32 addUndo) {
    return restyle(a, s, e, addUndo, [&](EditStyle& st) { st.alpha = alpha; });
}
EXPORT bool SetCharsFontBold(EditArea* a, Place s, Place e, BOOL32 addUndo) {
    return restyle(a, s, e, addUndo, [](EditStyle& st) { st.bold = true; st.res.clear(); });
}
EXPORT bool ClearCharsFontBold(EditArea* a, Place s, Place e, BOOL32 addUndo) {
    return restyle(a, s, e, addUndo, [](EditStyle& st) { st.bold = false; st.res.clear(); });
}
EXPORT bool SetCharsFontItalic(EditArea* a, Place s, Place e, BOOL32 addUndo) {
    return restyle(a, s, e, addUndo, [](EditStyle& st) { st.italic = true; st.res.clear(); });
}
EXPORT bool ClearCharsFontItalic(EditArea* a, Place s, Place e, BOOL32 addUndo) {
    return restyle(a, s, e, addUndo, [](EditStyle& st) { st.italic = false; st.res.clear(); });
}
EXPORT bool SetFontFromNativeTrueTypeFont(EditArea* a, Place s, Place e, const char* fontName, BOOL32 addUndo) {
    std::string name = str8(fontName);
    if (font_family(name) < 0) return false;
    return restyle(a, s, e, addUndo, [&](EditStyle& st) { st.font = name; st.res.clear(); });
}
static bool all_chars(const EditArea* a, Place s, Place e, bool EditStyle::*flag) {
    order(a, s, e);
    if (!before(s, e)) return style_at(a, s).*flag;
    for (int k = s.section_index; k <= e.section_index; ++k) {
        const auto& ch = a->secs[k].chars;
        int to = k == e.section_index ? e.char_index : (int)ch.size();
        for (int i = k == s.section_index ? s.char_index : 0; i < to; ++i)
            if (!(ch[i].st.*flag)) return false;
    }
    return true;
}
EXPORT bool IsCharsFontBold(EditArea* a, Place s, Place e) { return all_chars(a, s, e, &EditStyle::bold); }
EXPORT bool IsCharsFontItalic(EditArea* a, Place s, Place e) { return all_chars(a, s, e, &EditStyle::italic); }

EXPORT bool GetTextStyle(EditArea* a, Place at, float* size, int* color, float* alpha, bool* bold, bool* italic) {
    const EditStyle& st = style_at(a, at);
    *size = st.size;
    color[0] = int(std::lround(st.r * 255)); color[1] = int(std::lround(st.g * 255)); color[2] = int(std::lround(st.b * 255));
    *alpha = st.alpha;
    *bold = st.bold;
    *italic = st.italic;
    return true;
}
EXPORT char* GetBaseFontName(EditArea* a, Place at) { return ret_u8(style_at(a, at).font); }
EXPORT void DeleteCharsPtr(char* p) { free(p); }

typedef void (*PtrCallback)(const char*);
EXPORT bool GetNativeTrueTypeFont2(EditPage* ep, PtrCallback cb) {
    for (auto& f : kFonts) cb(f[0]);
    return true;
}
EXPORT bool GetNativeTrueTypeFont(EditArea* a, PtrCallback cb) { return GetNativeTrueTypeFont2(a->ep, cb); }

EXPORT bool SetTextAligningBlock(EditArea* a, int align, BOOL32 addUndo) {
    edit_begin_change(a->ep, addUndo);
    for (auto& s : a->secs) s.align = align;
    edit_changed(a->ep);
    return true;
}
EXPORT bool SetTextAligningRange(EditArea* a, int align, Place s, Place e, BOOL32 addUndo) {
    order(a, s, e);
    edit_begin_change(a->ep, addUndo);
    for (int k = s.section_index; k <= e.section_index; ++k) a->secs[k].align = align;
    edit_changed(a->ep);
    return true;
}
EXPORT bool SetTextAligningSection(EditArea* a, int align, Place at, BOOL32 addUndo) {
    return SetTextAligningRange(a, align, at, at, addUndo);
}
EXPORT int GetTextSectionAlignType(EditArea* a, Place at) { return a->secs[clamp(a, at).section_index].align; }

// ---- find in edit mode: the text of an area with its sections joined by spaces ----
enum { SearchCaseSensitive = 1, SearchWholeWord = 2 };
EXPORT void TextEditFindStart(EditPage* ep, const char16_t* text, int options) {
    ep->found.clear();
    auto fold = [&](std::u32string s) {
        if (!(options & SearchCaseSensitive))
            for (auto& c : s) c = c < 0x80 ? char32_t(tolower(int(c))) : c;
        return s;
    };
    auto word = [](char32_t c) { return c < 0x80 ? isalnum(int(c)) != 0 : c > 0xBF; };
    std::u32string key = fold(decode8(utf8(text)));
    if (key.empty()) return;
    for (EditArea* a : ep->areas) {
        if (!a->text) continue;
        std::u32string all;
        std::vector<Place> at;  // caret place before each char of `all`, then the end
        for (int k = 0; k < (int)a->secs.size(); ++k) {
            int n = (int)a->secs[k].chars.size();
            for (int i = 0; i < n; ++i) { all += a->secs[k].chars[i].ch; at.push_back(place(k, i)); }
            if (k + 1 < (int)a->secs.size()) { all += U' '; at.push_back(place(k, n)); }
            else at.push_back(place(k, n));
        }
        all = fold(all);
        for (size_t i = all.find(key); i != std::u32string::npos; i = all.find(key, i + key.size())) {
            size_t j = i + key.size();
            if ((options & SearchWholeWord) && ((i > 0 && word(all[i - 1])) || (j < all.size() && word(all[j])))) continue;
            ep->found.push_back({a, at[i], at[j], (int)i, (int)key.size()});
        }
    }
}
EXPORT int GetFindSelectionsCount(EditPage* ep) { return (int)ep->found.size(); }
typedef void (*RectCallback)(CRect);
EXPORT void GetFindSelection(Page* p, EditPage* ep, int index, EditArea** area, Place* s, Place* e, CRange* range, RectCallback cb) {
    if (index < 0 || index >= (int)ep->found.size()) return;
    const EditPage::Match& m = ep->found[index];
    *area = m.area;
    *s = m.start;
    *e = m.end;
    *range = {m.location, m.length};
    if (cb)
        for (CRect& r : range_rects(m.area, m.start, m.end)) cb(r);
}
EXPORT int TextEditFindClose(EditPage* ep) {
    ep->found.clear();
    return 0;
}
