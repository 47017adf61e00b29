// Stand-in for the native PDF engine GalleFen.dll: text pages (selection, character boxes, words) and text search.
#include "common.h"
#include <algorithm>
#include <cctype>
#include <cmath>
#include <cwctype>

// A text page: the characters of a page (page_chars), read once when the text page is made.
struct TextPage {
    QPDFObjectHandle page;
    std::vector<TextChar> chars;
};

static bool has_box(const TextChar& c) { return c.box.right > c.box.left; }
static bool is_word(char32_t c) { return c > 127 ? !std::iswspace(c) : (std::isalnum(int(c)) || c == '_'); }

static CRect unite(const CRect& a, const CRect& b) {
    if (a.right <= a.left) return b;
    return {std::min(a.left, b.left), std::min(a.top, b.top), std::max(a.right, b.right), std::max(a.bottom, b.bottom)};
}

static CRange clamp_range(const TextPage* t, CRange r) {
    int n = (int)t->chars.size(), from = std::max(0, std::min(r.location, n));
    return {from, std::max(0, std::min(r.length, n - from))};
}

EXPORT TextPage* InitText(Page* p) { return p ? new TextPage{p->obj, page_chars(p->obj)} : nullptr; }
EXPORT void ClearText(TextPage* t) { delete t; }

// The character whose box, grown by the tolerance, holds the point (the nearest when several do); -1 when none.
EXPORT int GetCharIndexAtPos(Page*, TextPage* t, CPoint p, CPoint tol) {
    int best = -1;
    double bestDistance = 1e30;
    for (size_t i = 0; i < t->chars.size(); ++i) {
        const CRect& b = t->chars[i].box;
        if (!has_box(t->chars[i]) || p.x < b.left - tol.x || p.x > b.right + tol.x || p.y < b.top - tol.y || p.y > b.bottom + tol.y)
            continue;
        double d = std::hypot(p.x - (b.left + b.right) / 2, p.y - (b.top + b.bottom) / 2);
        if (d < bestDistance) { bestDistance = d; best = (int)i; }
    }
    return best;
}

// In reading order: the first character at or after a point (on a lower line, or on its line to its right),
// and the last character at or before it.
static int char_after(const TextPage* t, CPoint p) {
    for (size_t i = 0; i < t->chars.size(); ++i) {
        const CRect& b = t->chars[i].box;
        if (has_box(t->chars[i]) && (b.top > p.y || (p.y <= b.bottom && b.right > p.x))) return (int)i;
    }
    return (int)t->chars.size();
}

static int char_before(const TextPage* t, CPoint p) {
    for (int i = (int)t->chars.size() - 1; i >= 0; --i) {
        const CRect& b = t->chars[i].box;
        if (has_box(t->chars[i]) && (b.bottom < p.y || (p.y >= b.top && b.left < p.x))) return i;
    }
    return -1;
}

// The characters selected between two points, whichever comes first on the page.
EXPORT void GetCharsRangeAtPos(Page*, TextPage* t, CPoint start, CPoint end, CPoint, CRange* range) {
    int a = char_after(t, start), b = char_before(t, end);
    if (a > b) { a = char_after(t, end); b = char_before(t, start); }
    *range = a <= b ? CRange{a, b - a + 1} : CRange{0, 0};
}

// One rectangle per line of a range of characters.
static std::vector<std::pair<CRange, CRect>> line_rects(const TextPage* t, CRange r) {
    std::vector<std::pair<CRange, CRect>> out;
    bool open = false;
    for (int i = r.location; i < r.location + r.length; ++i) {
        const TextChar& c = t->chars[i];
        if (!has_box(c)) { open = false; continue; }
        if (!open) out.push_back({{i, 0}, {}});
        open = true;
        out.back().first.length = i - out.back().first.location + 1;
        out.back().second = unite(out.back().second, c.box);
    }
    return out;
}

EXPORT int GetRectsCount(TextPage* t, CRange range) { return (int)line_rects(t, clamp_range(t, range)).size(); }

EXPORT void GetRects(Page*, TextPage* t, CRange range, CRange* ranges, CRect* rects) {
    auto lines = line_rects(t, clamp_range(t, range));
    for (size_t i = 0; i < lines.size(); ++i) {
        ranges[i] = lines[i].first;
        rects[i] = lines[i].second;
    }
}

static std::string text_of(const TextPage* t, CRange r) {
    std::u32string s;
    for (int i = r.location; i < r.location + r.length; ++i) s += t->chars[i].ch;
    return encode8(s);
}

EXPORT char16_t* GetTextContent(TextPage* t, CRange range) { return ret_u16(text_of(t, clamp_range(t, range))); }

// The word under a point and its rectangle.
EXPORT char16_t* GetSelectionForWordAtPos(Page* p, TextPage* t, CPoint point, CPoint tol, CRect* rect) {
    *rect = {0, 0, 0, 0};
    int i = GetCharIndexAtPos(p, t, point, tol);
    if (i < 0 || !is_word(t->chars[i].ch)) return ret_u16("");
    int a = i, b = i;
    while (a > 0 && has_box(t->chars[a - 1]) && is_word(t->chars[a - 1].ch)) --a;
    while (b + 1 < (int)t->chars.size() && has_box(t->chars[b + 1]) && is_word(t->chars[b + 1].ch)) ++b;
    for (int k = a; k <= b; ++k) *rect = unite(*rect, t->chars[k].box);
    return ret_u16(text_of(t, {a, b - a + 1}));
}

// ---- search ----
enum { SearchCaseSensitive = 1, SearchWholeWord = 2, SearchConsecutive = 4 };

struct TextFind {
    std::u32string key;
    int options = 0;
    int next = 0;  // character index where the next search starts
};

EXPORT TextFind* InitTextFind() { return new TextFind(); }
EXPORT void ClearTextFind(TextFind* f) { delete f; }

EXPORT void FindStart(TextPage*, TextFind* f, const char16_t* text, int options, int startIndex) {
    f->key = decode8(utf8(text));
    f->options = options;
    f->next = std::max(0, startIndex);
}

static char32_t fold(char32_t c) { return (char32_t)std::towlower((wint_t)c); }

// The next occurrence on the text page: its rectangle, the text found and its character index.
// The marshaller frees whatever *content holds after the call: it always gets a string of ours (empty when none is found).
EXPORT bool FindNext(Page*, TextPage* t, TextFind* f, CRect* rect, char16_t** content, int* startIndex) {
    const auto& chars = t->chars;
    int n = (int)f->key.size(), count = (int)chars.size();
    bool caseSensitive = f->options & SearchCaseSensitive, whole = f->options & SearchWholeWord;
    for (int i = f->next; n > 0 && i + n <= count; ++i) {
        int k = 0;
        while (k < n && (caseSensitive ? chars[i + k].ch == f->key[k] : fold(chars[i + k].ch) == fold(f->key[k]))) ++k;
        if (k < n) continue;
        if (whole && ((i > 0 && is_word(chars[i - 1].ch)) || (i + n < count && is_word(chars[i + n].ch)))) continue;
        *rect = {0, 0, 0, 0};
        for (k = i; k < i + n; ++k)
            if (has_box(chars[k])) *rect = unite(*rect, chars[k].box);
        *content = ret_u16(text_of(t, {i, n}));
        *startIndex = i;
        f->next = i + (f->options & SearchConsecutive ? 1 : n);
        return true;
    }
    f->next = count;
    *content = ret_u16("");
    return false;
}
