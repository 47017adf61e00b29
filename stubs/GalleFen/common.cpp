// Stand-in for the native PDF engine GalleFen.dll: shared helpers (strings, pages, page space, page text).
#include "common.h"
#include <algorithm>
#include <cmath>
#include <regex>
#include <sstream>

std::string encode8(const std::u32string& s);

std::string utf8(const char16_t* s) {
    std::u32string out;
    if (!s) return std::string();
    for (; *s; ++s) {
        char32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            ++s;
        }
        out += c;
    }
    return encode8(out);
}

std::u32string decode8(const std::string& s) {
    std::u32string out;
    for (size_t i = 0; i < s.size();) {
        unsigned char c = s[i];
        char32_t cp; int n;
        if (c < 0x80) { cp = c; n = 1; }
        else if ((c >> 5) == 6) { cp = c & 0x1F; n = 2; }
        else if ((c >> 4) == 14) { cp = c & 0x0F; n = 3; }
        else { cp = c & 0x07; n = 4; }
        for (int k = 1; k < n && i + k < s.size(); ++k) cp = (cp << 6) | (s[i + k] & 0x3F);
        out += cp; i += n;
    }
    return out;
}

std::string encode8(const std::u32string& s) {
    std::string out;
    for (char32_t c : s) {
        if (c < 0x80) out += char(c);
        else if (c < 0x800) { out += char(0xC0 | (c >> 6)); out += char(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out += char(0xE0 | (c >> 12)); out += char(0x80 | ((c >> 6) & 0x3F)); out += char(0x80 | (c & 0x3F)); }
        else { out += char(0xF0 | (c >> 18)); out += char(0x80 | ((c >> 12) & 0x3F)); out += char(0x80 | ((c >> 6) & 0x3F)); out += char(0x80 | (c & 0x3F)); }
    }
    return out;
}

std::u16string utf16(const std::string& s) {
    std::u16string out;
    for (char32_t c : decode8(s)) {
        if (c >= 0x10000) { c -= 0x10000; out += char16_t(0xD800 + (c >> 10)); out += char16_t(0xDC00 + (c & 0x3FF)); }
        else out += char16_t(c);
    }
    return out;
}

char16_t* ret_u16(const std::string& text) {
    std::u16string w = utf16(text);
    char16_t* p = (char16_t*)malloc((w.size() + 1) * sizeof(char16_t));
    memcpy(p, w.c_str(), (w.size() + 1) * sizeof(char16_t));
    return p;
}

char* ret_u8(const std::string& text) {
    char* p = (char*)malloc(text.size() + 1);
    memcpy(p, text.c_str(), text.size() + 1);
    return p;
}

std::string pdf_text(QPDFObjectHandle h) {
    if (h.isString()) return h.getUTF8Value();
    if (h.isName()) return h.getName().substr(1);
    return "";
}

QPDFObjectHandle pdf_string(const std::string& text) { return QPDFObjectHandle::newUnicodeString(text); }

std::string to_latin1(const std::string& text) {
    std::string out;
    for (char32_t c : decode8(text)) out += c < 256 ? char(c) : '?';
    return out;
}

std::string pdf_literal(const std::string& latin1) {
    std::string out = "(";
    for (char c : latin1) {
        if (c == '(' || c == ')' || c == '\\') out += '\\';
        out += c;
    }
    return out + ")";
}

std::vector<QPDFObjectHandle> doc_pages(Doc* d) {
    if (!d || !d->pdf) return {};
    return d->pdf->getAllPages();
}

QPDFObjectHandle doc_page(Doc* d, int index) {
    auto pages = doc_pages(d);
    if (index < 0 || index >= (int)pages.size()) return QPDFObjectHandle::newNull();
    return pages[index];
}

int page_index(Doc* d, QPDFObjectHandle page) {
    auto pages = doc_pages(d);
    for (size_t i = 0; i < pages.size(); ++i)
        if (pages[i].getObjGen() == page.getObjGen()) return (int)i;
    return -1;
}

Box page_box(QPDFObjectHandle page, const char* key) {
    QPDFObjectHandle a = QPDFPageObjectHelper(page).getAttribute(key, false);
    if (!a.isRectangle()) {
        if (strcmp(key, "/MediaBox") == 0) return {0, 0, 612, 792};
        return page_box(page, strcmp(key, "/CropBox") == 0 ? "/MediaBox" : "/CropBox");  // PDF 32000 14.11.2
    }
    auto r = a.getArrayAsRectangle();
    return {std::min(r.llx, r.urx), std::min(r.lly, r.ury), std::max(r.llx, r.urx), std::max(r.lly, r.ury)};
}

void page_set_box(QPDFObjectHandle page, const char* key, const Box& b) {
    page.replaceKey(key, QPDFObjectHandle::newFromRectangle(QPDFObjectHandle::Rectangle(b.llx, b.lly, b.urx, b.ury)));
}

int page_rotation(QPDFObjectHandle page) {
    QPDFObjectHandle r = QPDFPageObjectHelper(page).getAttribute("/Rotate", false);
    int deg = r.isInteger() ? r.getIntValueAsInt() : 0;
    return ((deg / 90) % 4 + 4) % 4;
}

CRect to_page_space(QPDFObjectHandle page, const Box& b) {
    Box m = page_box(page, "/MediaBox");
    return {float(b.llx - m.llx), float(m.ury - b.ury), float(b.urx - m.llx), float(m.ury - b.lly)};
}

Box from_page_space(QPDFObjectHandle page, const CRect& r) {
    Box m = page_box(page, "/MediaBox");
    double top = std::min(r.top, r.bottom), bottom = std::max(r.top, r.bottom);
    return {m.llx + std::min(r.left, r.right), m.ury - bottom, m.llx + std::max(r.left, r.right), m.ury - top};
}

CPoint point_to_page_space(QPDFObjectHandle page, double x, double y) {
    Box m = page_box(page, "/MediaBox");
    return {float(x - m.llx), float(m.ury - y)};
}

void point_from_page_space(QPDFObjectHandle page, const CPoint& p, double& x, double& y) {
    Box m = page_box(page, "/MediaBox");
    x = m.llx + p.x;
    y = m.ury - p.y;
}

// The engine's syntax (CPDFDocument.PdfToImage), 1-based: "2", "5-7", "2,3,5-7", "2R" (the last 2 pages),
// "-37-" (page 38 to the last). Any other form ("-1,5", "~1") or a page outside the document refuses the whole range.
std::vector<int> parse_page_range(const std::string& range, int pageCount) {
    static const std::regex form("(\\d+)(?:-(\\d+)|(R))?|-(\\d+)-");
    std::vector<int> out;
    std::stringstream ss(range);
    std::string part;
    while (std::getline(ss, part, ',')) {
        std::smatch m;
        if (!std::regex_match(part, m, form)) return {};
        int a = m[4].matched ? atoi(m[4].str().c_str()) + 1 : atoi(m[1].str().c_str());
        int b = m[2].matched ? atoi(m[2].str().c_str()) : m[3].matched || m[4].matched ? pageCount : a;
        if (m[3].matched) a = pageCount - a + 1;
        if (a < 1 || a > b || b > pageCount) return {};
        for (int i = a; i <= b; ++i) out.push_back(i - 1);
    }
    return out;
}

// ---- page text ----
// Reads the strings that Tj, TJ, ' and " show, placed by Td, TD, Tm, T* and TL, with an average glyph width.
namespace {
struct TextState {
    double tm[6] = {1, 0, 0, 1, 0, 0}, lm[6] = {1, 0, 0, 1, 0, 0};
    double size = 12, leading = 0;
};

struct Collector : QPDFObjectHandle::ParserCallbacks {
    QPDFObjectHandle page;
    std::vector<QPDFObjectHandle> operands;
    TextState ts;
    std::vector<TextChar> chars;
    double lastY = NAN, lastX = NAN;

    double num(size_t i) { return i < operands.size() && operands[i].isNumber() ? operands[i].getNumericValue() : 0; }
    void moveLine(double tx, double ty) {
        ts.lm[4] += tx * ts.lm[0] + ty * ts.lm[2];
        ts.lm[5] += tx * ts.lm[1] + ty * ts.lm[3];
        std::copy(ts.lm, ts.lm + 6, ts.tm);
    }
    void show(const std::string& bytes) {
        double scale = std::sqrt(ts.tm[2] * ts.tm[2] + ts.tm[3] * ts.tm[3]);
        double h = ts.size * (scale > 0 ? scale : 1);
        double w = h * 0.5;
        double x = ts.tm[4], y = ts.tm[5];
        if (!std::isnan(lastY) && (std::fabs(y - lastY) > h * 0.5 || x < lastX - w))
            chars.push_back({U'\n', {0, 0, 0, 0}});
        else if (!std::isnan(lastX) && x > lastX + w * 0.8)
            chars.push_back({U' ', {}});
        if (chars.size() && chars.back().ch == U' ') {
            CPoint p = point_to_page_space(page, lastX, y);
            chars.back().box = {p.x, p.y - float(h), float(p.x + (x - lastX)), p.y + float(h * 0.2)};
        }
        std::string text = QPDFObjectHandle::newString(bytes).getUTF8Value();
        for (char32_t c : decode8(text)) {
            CPoint p = point_to_page_space(page, x, y);
            chars.push_back({c, {p.x, p.y - float(h * 0.8), p.x + float(w), p.y + float(h * 0.2)}});
            x += w;
        }
        ts.tm[4] = x;
        lastX = x; lastY = y;
    }
    void handleObject(QPDFObjectHandle obj) override {
        if (!obj.isOperator()) { operands.push_back(obj); return; }
        std::string op = obj.getOperatorValue();
        if (op == "BT") { double id[6] = {1, 0, 0, 1, 0, 0}; std::copy(id, id + 6, ts.tm); std::copy(id, id + 6, ts.lm); }
        else if (op == "Tf") ts.size = num(1);
        else if (op == "TL") ts.leading = num(0);
        else if (op == "Td") moveLine(num(0), num(1));
        else if (op == "TD") { ts.leading = -num(1); moveLine(num(0), num(1)); }
        else if (op == "Tm") { for (int i = 0; i < 6; ++i) ts.lm[i] = ts.tm[i] = num(i); }
        else if (op == "T*") moveLine(0, -ts.leading);
        else if (op == "Tj" && operands.size() && operands[0].isString()) show(operands[0].getStringValue());
        else if (op == "'" && operands.size()) { moveLine(0, -ts.leading); show(operands[0].getStringValue()); }
        else if (op == "\"" && operands.size() > 2) { moveLine(0, -ts.leading); show(operands[2].getStringValue()); }
        else if (op == "TJ" && operands.size() && operands[0].isArray()) {
            for (auto& item : operands[0].getArrayAsVector()) {
                if (item.isString()) show(item.getStringValue());
                else if (item.isNumber()) ts.tm[4] -= item.getNumericValue() / 1000.0 * ts.size;
            }
        }
        operands.clear();
    }
    void handleEOF() override {}
};
}  // namespace

std::vector<TextChar> page_chars(QPDFObjectHandle page) {
    Collector c;
    c.page = page;
    try {
        QPDFPageObjectHelper(page).parseContents(&c);
    } catch (std::exception&) {
    }
    return c.chars;
}

std::string page_string(QPDFObjectHandle page) {
    std::u32string s;
    for (auto& c : page_chars(page)) s += c.ch;
    return encode8(s);
}

std::string page_font(QPDFObjectHandle page) {
    QPDFPageObjectHelper ph(page);
    QPDFObjectHandle res = ph.getAttribute("/Resources", true);
    if (!res.isDictionary()) { res = QPDFObjectHandle::newDictionary(); page.replaceKey("/Resources", res); }
    QPDFObjectHandle fonts = res.getKey("/Font");
    if (!fonts.isDictionary()) { fonts = QPDFObjectHandle::newDictionary(); res.replaceKey("/Font", fonts); }
    for (auto& k : fonts.getKeys()) {
        QPDFObjectHandle f = fonts.getKey(k);
        if (f.isDictionary() && f.getKey("/BaseFont").isName() && f.getKey("/BaseFont").getName() == "/Helvetica") return k;
    }
    QPDFObjectHandle font = QPDFObjectHandle::parse("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
    std::string name = "/GFHelv";
    fonts.replaceKey(name, page.getOwningQPDF()->makeIndirectObject(font));
    return name;
}

void page_append_content(QPDFObjectHandle page, const std::string& content, bool front) {
    QPDF* q = page.getOwningQPDF();
    QPDFPageObjectHelper(page).addPageContents(QPDFObjectHandle::newStream(q, "q\n" + content + "\nQ\n"), !front);
}

void page_add_text(QPDFObjectHandle page, double x, double y, double size, const std::string& text,
                   float r, float g, float b) {
    double px, py;
    point_from_page_space(page, {float(x), float(y)}, px, py);
    std::ostringstream s;
    s << r << " " << g << " " << b << " rg BT " << page_font(page) << " " << size << " Tf 1 0 0 1 " << px << " " << py
      << " Tm " << pdf_literal(to_latin1(text)) << " Tj ET";
    page_append_content(page, s.str());
}
