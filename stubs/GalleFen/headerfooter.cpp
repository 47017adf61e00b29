// Stand-in for the native PDF engine GalleFen.dll: headers/footers and Bates numbers, written as text lines into the pages.
#include "pagemark.h"
#include <ctime>

// Settings are kept in the catalog under /GFHeaderFooter or /GFBates: six texts (header left, centre, right, then
// footer left, centre, right) with their font name, size and colour, the margin [top left bottom right], the page
// offset and the pages; the lines written on the pages carry the same key.
// Placeholders in a text: <<1>> the page number (page index + offset), <<n>> the page count (also <<1/n>>), <<m/d/yyyy>>
// today's date in that form (y, m, d), <<#digits#start#prefix#suffix>> a Bates number counting on from `start` over
// the chosen pages.
struct HeaderFooter {
    Doc* doc;
    std::string key;
    QPDFObjectHandle s;
};

struct C_CTTextData {
    const char16_t* text;
    const char16_t* fontName;
    float fontSize, r, g, b;
};

static QPDFObjectHandle defaults() {
    return QPDFObjectHandle::parse(
        "<< /Text [() () () () () ()] /FontName [(Helvetica) (Helvetica) (Helvetica) (Helvetica) (Helvetica) (Helvetica)]"
        " /FontSize [10 10 10 10 10 10] /Color [[0 0 0] [0 0 0] [0 0 0] [0 0 0] [0 0 0] [0 0 0]] /Margin [0 0 0 0]"
        " /Offset 1 /Pages () >>");
}

static HeaderFooter* init(Doc* d, const char* key) {
    if (!d || !d->pdf) return nullptr;
    QPDFObjectHandle stored = d->pdf->getRoot().getKey(key);
    return new HeaderFooter{d, key, stored.isDictionary() ? mark_copy(*d->pdf, stored) : defaults()};
}

static std::string date(const std::string& form) {
    time_t now = time(nullptr);
    tm t = *localtime(&now);
    std::string out;
    for (size_t i = 0; i < form.size();) {
        char c = form[i];
        size_t run = form.find_first_not_of(c, i);
        run = (run == std::string::npos ? form.size() : run) - i;
        int v = c == 'y' ? t.tm_year + 1900 : c == 'm' ? t.tm_mon + 1 : c == 'd' ? t.tm_mday : -1;
        if (v < 0) out.append(run, c);
        else if (c == 'y' && run < 3) out += std::to_string(v % 100 + 100).substr(1);
        else out += run >= 2 && v < 10 ? "0" + std::to_string(v) : std::to_string(v);
        i += run;
    }
    return out;
}

// The text shown on the page of index `index`, the k-th of the `count` chosen pages.
static std::string expand(const std::string& text, int index, int k, int pageCount, int offset) {
    std::string out;
    size_t at = 0;
    for (;;) {
        size_t b = text.find("<<", at), e = b == std::string::npos ? b : text.find(">>", b);
        if (e == std::string::npos) return out + text.substr(at);
        std::string form = text.substr(b + 2, e - b - 2);
        out += text.substr(at, b - at);
        if (!form.empty() && form[0] == '#') {
            std::vector<std::string> part;
            for (size_t p = 1, q; p <= form.size(); p = q + 1) {
                q = std::min(form.find('#', p), form.size());
                part.push_back(form.substr(p, q - p));
            }
            part.resize(4);
            std::string n = std::to_string(atoi(part[1].c_str()) + k);
            out += part[2] + std::string(std::max(0, atoi(part[0].c_str()) - (int)n.size()), '0') + n + part[3];
        } else if (form.find_first_of("1n") != std::string::npos) {
            for (char c : form) out += c == '1' ? std::to_string(index + offset) : c == 'n' ? std::to_string(pageCount) : std::string(1, c);
        } else {
            out += date(form);
        }
        at = e + 2;
    }
}

static void drop(Doc* d, const std::string& key) {
    mark_remove(d, key);
    d->pdf->getRoot().removeKey(key);
}

// Stores the settings and writes the lines on the chosen pages.
static void apply(Doc* d, const std::string& key, QPDFObjectHandle s) {
    drop(d, key);
    d->pdf->getRoot().replaceKey(key, mark_copy(*d->pdf, s));
    auto pages = doc_pages(d);
    auto chosen = mark_pages(pdf_text(s.getKey("/Pages")), (int)pages.size());
    float m[4];
    for (int i = 0; i < 4; ++i) m[i] = (float)s.getKey("/Margin").getArrayItem(i).getNumericValue();
    for (size_t k = 0; k < chosen.size(); ++k) {
        QPDFObjectHandle page = pages[chosen[k]];
        CRect cr = to_page_space(page, page_box(page, "/CropBox"));
        std::string content;
        for (int slot = 0; slot < 6; ++slot) {
            std::string text = expand(pdf_text(s.getKey("/Text").getArrayItem(slot)), chosen[k], (int)k, (int)pages.size(),
                                      (int)mark_num(s, "/Offset", 1));
            if (text.empty()) continue;
            double size = s.getKey("/FontSize").getArrayItem(slot).getNumericValue(), w = mark_text_width(text, size), x, y;
            int col = slot % 3;
            point_from_page_space(page, {float(col == 0 ? cr.left + m[1] : col == 1 ? (cr.left + cr.right - w) / 2 : cr.right - m[3] - w),
                                         float(slot < 3 ? cr.top + m[0] + size : cr.bottom - m[2])}, x, y);
            float rgb[3];
            mark_rgb(s.getKey("/Color").getArrayItem(slot), rgb);
            content += mark_text(page, pdf_text(s.getKey("/FontName").getArrayItem(slot)), text, size, x, y, 0, rgb);
        }
        if (!content.empty()) mark_add(page, key, QPDFObjectHandle::newBool(true), content, true);
    }
}

static void add(Doc* d, const char* key, const C_CTTextData* data, const float* margin, const char16_t* pages, int offset) {
    if (!d || !d->pdf) return;
    QPDFObjectHandle s = defaults();
    for (int i = 0; data && i < 6; ++i) {
        s.getKey("/Text").setArrayItem(i, pdf_string(utf8(data[i].text)));
        s.getKey("/FontName").setArrayItem(i, pdf_string(utf8(data[i].fontName)));
        s.getKey("/FontSize").setArrayItem(i, QPDFObjectHandle::newReal(data[i].fontSize, 2));
        s.getKey("/Color").setArrayItem(i, QPDFObjectHandle::newArray({QPDFObjectHandle::newReal(data[i].r, 4),
            QPDFObjectHandle::newReal(data[i].g, 4), QPDFObjectHandle::newReal(data[i].b, 4)}));
    }
    for (int i = 0; margin && i < 4; ++i) s.getKey("/Margin").setArrayItem(i, QPDFObjectHandle::newReal(margin[i], 2));
    s.replaceKey("/Offset", QPDFObjectHandle::newInteger(offset));
    s.replaceKey("/Pages", pdf_string(utf8(pages)));
    apply(d, key, s);
}

EXPORT void AddHeaderFooter(Doc* d, const C_CTTextData* data, const float* margin, const char16_t* pages, int startPage) {
    add(d, "/GFHeaderFooter", data, margin, pages, startPage);
}
EXPORT void AddBates(Doc* d, const C_CTTextData* data, const float* margin, const char16_t* pages) {
    add(d, "/GFBates", data, margin, pages, 1);
}
EXPORT void DeleteHeaderFooter(Doc* d) { if (d && d->pdf) drop(d, "/GFHeaderFooter"); }
EXPORT void DeleteBates(Doc* d) { if (d && d->pdf) drop(d, "/GFBates"); }

// ---- handles: CPDFHeaderFooter, and CPDFBates through the same get/set entries ----
EXPORT HeaderFooter* InitHeaderFooter(Doc* d) { return init(d, "/GFHeaderFooter"); }
EXPORT HeaderFooter* InitBates(Doc* d) { return init(d, "/GFBates"); }
EXPORT void ReleaseHeaderFooter(HeaderFooter* h) { delete h; }
EXPORT void ReleaseBates(HeaderFooter* h) { delete h; }
EXPORT void UpdateHeaderFooter(HeaderFooter* h) { apply(h->doc, h->key, h->s); }
EXPORT void UpdateBates(HeaderFooter* h) { apply(h->doc, h->key, h->s); }
EXPORT void ClearHeaderFooter(HeaderFooter* h) { drop(h->doc, h->key); }
EXPORT void ClearBates(HeaderFooter* h) { drop(h->doc, h->key); }

static QPDFObjectHandle item(HeaderFooter* h, const char* key, int index) {
    return index >= 0 && index < 6 ? h->s.getKey(key).getArrayItem(index) : QPDFObjectHandle::newNull();
}
static void set_item(HeaderFooter* h, const char* key, int index, QPDFObjectHandle v) {
    if (index >= 0 && index < 6) h->s.getKey(key).setArrayItem(index, v);
}

EXPORT char16_t* GetHeaderFooterText(HeaderFooter* h, int index) { return ret_u16(pdf_text(item(h, "/Text", index))); }
EXPORT void SetHeaderFooterText(HeaderFooter* h, int index, const char16_t* text) { set_item(h, "/Text", index, pdf_string(utf8(text))); }
EXPORT char16_t* GetHeaderFooterFontName(HeaderFooter* h, int index) { return ret_u16(pdf_text(item(h, "/FontName", index))); }
EXPORT void SetHeaderFooterFontName(HeaderFooter* h, int index, const char* name) {
    set_item(h, "/FontName", index, pdf_string(str8(name)));
}
EXPORT float GetHeaderFooterFontSize(HeaderFooter* h, int index) {
    QPDFObjectHandle v = item(h, "/FontSize", index);
    return v.isNumber() ? (float)v.getNumericValue() : 0;
}
EXPORT void SetHeaderFooterFontSize(HeaderFooter* h, int index, float size) {
    set_item(h, "/FontSize", index, QPDFObjectHandle::newReal(size, 2));
}
EXPORT void GetHeaderFooterFontColor(HeaderFooter* h, int index, float* color) {
    if (index >= 0 && index < 6) mark_rgb(item(h, "/Color", index), color);
}
EXPORT void SetHeaderFooterFontColor(HeaderFooter* h, int index, const float* c) {
    set_item(h, "/Color", index, QPDFObjectHandle::newArray({QPDFObjectHandle::newReal(c[0], 4),
        QPDFObjectHandle::newReal(c[1], 4), QPDFObjectHandle::newReal(c[2], 4)}));
}
EXPORT void GetHeaderFooterMargin(HeaderFooter* h, float* margin) {
    for (int i = 0; i < 4; ++i) margin[i] = (float)h->s.getKey("/Margin").getArrayItem(i).getNumericValue();
}
EXPORT void SetHeaderFooterMargin(HeaderFooter* h, const float* margin) {
    for (int i = 0; i < 4; ++i) h->s.getKey("/Margin").setArrayItem(i, QPDFObjectHandle::newReal(margin[i], 2));
}
EXPORT int GetHeaderFooterPageOffset(HeaderFooter* h) { return (int)mark_num(h->s, "/Offset", 1); }
EXPORT void SetHeaderFooterPageOffset(HeaderFooter* h, int offset) { h->s.replaceKey("/Offset", QPDFObjectHandle::newInteger(offset)); }
EXPORT char16_t* GetHeaderFooterPages(HeaderFooter* h) { return ret_u16(pdf_text(h->s.getKey("/Pages"))); }
EXPORT void SetHeaderFooterPages(HeaderFooter* h, const char* pages) { h->s.replaceKey("/Pages", pdf_string(str8(pages))); }
