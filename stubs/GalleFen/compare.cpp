// Stand-in for the native PDF engine GalleFen.dll: document compare (the differences of two pages' words and image
// placements, and a side-by-side comparison document) and overlay compare (two documents' pages drawn over each other
// in two colours).
#include "common.h"
#include <algorithm>
#include <cmath>
#include <set>
#include <sstream>

struct C_CompareResult {
    int type, oldPageIndex, newPageIndex;
    CRect oldRect, newRect;
};
enum { ResultNone, ResultDelete, ResultInsert, ResultReplace, ResultChange };

struct CompareResults {
    std::vector<C_CompareResult> text, image;
};

struct ComparedPair {
    int oldPage, newPage;
    bool highlight;
    std::vector<C_CompareResult> results;
};

struct Compare {
    Doc *base, *comp;
    int color[4][3] = {{0, 0, 0}, {255, 0, 0}, {0, 160, 255}, {255, 200, 0}};  // by result type
    int alpha[4] = {0, 128, 128, 128};
    std::vector<ComparedPair> done;
};

static CRect unite(CRect a, const CRect& b) {
    if (a.right <= a.left) return b;
    return {std::min(a.left, b.left), std::min(a.top, b.top), std::max(a.right, b.right), std::max(a.bottom, b.bottom)};
}

// ---- copying a page's content onto a page of another document ----
// Re-writes a content stream: resource names get a prefix; with a colour, every colour setting becomes that colour
// (and with noFill, path filling is dropped).
struct Restyle : QPDFObjectHandle::ParserCallbacks {
    std::set<std::string> names;
    std::string prefix;
    const int* color = nullptr;
    bool noFill = false;
    std::vector<QPDFObjectHandle> operands;
    std::ostringstream out;

    void handleObject(QPDFObjectHandle o) override {
        if (o.isInlineImage()) { out << o.unparse() << "\n"; return; }
        if (!o.isOperator()) { operands.push_back(o); return; }
        std::string op = o.getOperatorValue();
        static const std::set<std::string> fills = {"rg", "g", "k", "sc", "scn", "cs"}, strokes = {"RG", "G", "K", "SC", "SCN", "CS"};
        if (color && (fills.count(op) || strokes.count(op))) {
            out << color[0] / 255.0 << " " << color[1] / 255.0 << " " << color[2] / 255.0 << (fills.count(op) ? " rg\n" : " RG\n");
        } else {
            if (color && noFill) {
                if (op == "f" || op == "F" || op == "f*") op = "n";
                else if (op == "B" || op == "B*") op = "S";
                else if (op == "b" || op == "b*") op = "s";
            }
            for (auto& v : operands) {
                if (op != "ID" && v.isName() && names.count(v.getName())) out << "/" << prefix << v.getName().substr(1) << " ";
                else out << v.unparse() << " ";
            }
            out << op << "\n";
        }
        operands.clear();
    }
    void handleEOF() override {}
};

// Draws `src` (a page of another document) on `dest`, its top-left corner at (x, top) of dest's PDF space; returns the
// content to append. The source page's resources go into dest's under prefixed names.
static std::string place_page(QPDFObjectHandle dest, QPDFObjectHandle src, const std::string& prefix, double x, double top,
                              const int* color = nullptr, bool noFill = false) {
    QPDF& q = *dest.getOwningQPDF();
    QPDFObjectHandle copy = q.copyForeignObject(src), res = copy.getKey("/Resources");
    if (!res.isDictionary()) {
        QPDFObjectHandle inherited = QPDFPageObjectHelper(src).getAttribute("/Resources", false);
        res = inherited.isIndirect() ? q.copyForeignObject(inherited) : QPDFObjectHandle::newDictionary();
    }
    QPDFObjectHandle destRes = dest.getKey("/Resources");
    Restyle r;
    r.prefix = prefix;
    r.color = color;
    r.noFill = noFill;
    for (auto& kind : res.getKeys()) {
        QPDFObjectHandle from = res.getKey(kind);
        if (!from.isDictionary()) continue;
        if (!destRes.getKey(kind).isDictionary()) destRes.replaceKey(kind, QPDFObjectHandle::newDictionary());
        for (auto& name : from.getKeys()) {
            destRes.getKey(kind).replaceKey("/" + prefix + name.substr(1), from.getKey(name));
            r.names.insert(name);
        }
    }
    QPDFPageObjectHelper(copy).parseContents(&r);
    Box b = page_box(src, "/MediaBox");
    std::ostringstream s;
    s << "q 1 0 0 1 " << x - b.llx << " " << top - b.ury << " cm\n";
    if (color) s << color[0] / 255.0 << " " << color[1] / 255.0 << " " << color[2] / 255.0 << " rg " << color[0] / 255.0
                 << " " << color[1] / 255.0 << " " << color[2] / 255.0 << " RG\n";
    s << r.out.str() << "Q\n";
    return s.str();
}

static QPDFObjectHandle add_blank_page(QPDF& q, double width, double height) {
    QPDFObjectHandle page = q.makeIndirectObject(QPDFObjectHandle::parse(
        "<< /Type /Page /Resources << /ExtGState << >> >> /MediaBox [0 0 " + QUtil::double_to_string(width, 2) + " " +
        QUtil::double_to_string(height, 2) + "] >>"));
    page.replaceKey("/Contents", QPDFObjectHandle::newStream(&q, ""));
    q.addPage(page, false);
    return q.getAllPages().back();
}

static void add_gstate(QPDFObjectHandle page, const std::string& name, const std::string& dict) {
    page.getKey("/Resources").getKey("/ExtGState").replaceKey(name, QPDFObjectHandle::parse(dict));
}

// ---- compare (text and images of two pages) ----
EXPORT Compare* InitCompare(Doc* base, Doc* comp) { return new Compare{base, comp}; }
EXPORT void ReleaseCompare(Compare* c) { delete c; }

struct Word {
    std::u32string text;
    CRect box;
};

static std::vector<Word> page_words(QPDFObjectHandle page) {
    std::vector<Word> words(1);
    for (auto& c : page_chars(page)) {
        if (c.ch == U' ' || c.ch == U'\n' || c.ch == U'\t') {
            if (!words.back().text.empty()) words.emplace_back();
            continue;
        }
        words.back().text += c.ch;
        words.back().box = unite(words.back().box, c.box);
    }
    if (words.back().text.empty()) words.pop_back();
    return words;
}

// The words of the two pages in a longest common subsequence; each run of differences between two kept words is one
// result: deleted, inserted, or replaced when both sides have words.
static void compare_text(QPDFObjectHandle a, QPDFObjectHandle b, int ia, int ib, std::vector<C_CompareResult>& out) {
    auto wa = page_words(a), wb = page_words(b);
    size_t n = wa.size(), m = wb.size();
    std::vector<std::vector<int>> lcs(n + 1, std::vector<int>(m + 1, 0));
    for (size_t i = n; i-- > 0;)
        for (size_t j = m; j-- > 0;)
            lcs[i][j] = wa[i].text == wb[j].text ? lcs[i + 1][j + 1] + 1 : std::max(lcs[i + 1][j], lcs[i][j + 1]);
    size_t i = 0, j = 0;
    while (i < n || j < m) {
        C_CompareResult r{ResultNone, ia, ib, {}, {}};
        bool del = false, ins = false;
        while ((i < n || j < m) && !(i < n && j < m && wa[i].text == wb[j].text)) {
            if (j >= m || (i < n && lcs[i + 1][j] >= lcs[i][j + 1])) { r.oldRect = unite(r.oldRect, wa[i++].box); del = true; }
            else { r.newRect = unite(r.newRect, wb[j++].box); ins = true; }
        }
        if (del || ins) {
            r.type = del && ins ? ResultReplace : del ? ResultDelete : ResultInsert;
            out.push_back(r);
        }
        if (i < n && j < m) ++i, ++j;
    }
}

// Image XObjects a page draws, with the page-space rectangle the current matrix puts them in.
struct ImagePlacement {
    std::string data;
    CRect box;
};

struct ImageFinder : QPDFObjectHandle::ParserCallbacks {
    QPDFObjectHandle page, xobjects;
    std::vector<std::vector<double>> stack{{1, 0, 0, 1, 0, 0}};
    std::vector<QPDFObjectHandle> operands;
    std::vector<ImagePlacement> found;

    void handleObject(QPDFObjectHandle o) override {
        if (!o.isOperator()) { operands.push_back(o); return; }
        std::string op = o.getOperatorValue();
        auto& m = stack.back();
        if (op == "q") stack.push_back(m);
        else if (op == "Q" && stack.size() > 1) stack.pop_back();
        else if (op == "cm" && operands.size() == 6) {
            double a[6];
            for (int k = 0; k < 6; ++k) a[k] = operands[k].getNumericValue();
            m = {a[0] * m[0] + a[1] * m[2], a[0] * m[1] + a[1] * m[3], a[2] * m[0] + a[3] * m[2], a[2] * m[1] + a[3] * m[3],
                 a[4] * m[0] + a[5] * m[2] + m[4], a[4] * m[1] + a[5] * m[3] + m[5]};
        } else if (op == "Do" && operands.size() == 1 && operands[0].isName()) {
            QPDFObjectHandle x = xobjects.isDictionary() ? xobjects.getKey(operands[0].getName()) : QPDFObjectHandle();
            if (x.isStream() && x.getDict().getKey("/Subtype").isName() && x.getDict().getKey("/Subtype").getName() == "/Image") {
                auto raw = x.getRawStreamData();
                double xs[4] = {m[4], m[4] + m[0], m[4] + m[2], m[4] + m[0] + m[2]};
                double ys[4] = {m[5], m[5] + m[1], m[5] + m[3], m[5] + m[1] + m[3]};
                Box b{*std::min_element(xs, xs + 4), *std::min_element(ys, ys + 4), *std::max_element(xs, xs + 4),
                      *std::max_element(ys, ys + 4)};
                found.push_back({std::string((const char*)raw->getBuffer(), raw->getSize()), to_page_space(page, b)});
            }
        }
        operands.clear();
    }
    void handleEOF() override {}
};

static std::vector<ImagePlacement> page_images(QPDFObjectHandle page) {
    ImageFinder f;
    f.page = page;
    QPDFObjectHandle res = QPDFPageObjectHelper(page).getAttribute("/Resources", false);
    f.xobjects = res.isDictionary() ? res.getKey("/XObject") : QPDFObjectHandle();
    QPDFPageObjectHelper(page).parseContents(&f);
    return f.found;
}

static bool same_box(const CRect& a, const CRect& b) {
    return std::fabs(a.left - b.left) < 0.5 && std::fabs(a.top - b.top) < 0.5 && std::fabs(a.right - b.right) < 0.5 &&
           std::fabs(a.bottom - b.bottom) < 0.5;
}

// The same image at another place is a change; another image at the same place a replacement.
static void compare_images(QPDFObjectHandle a, QPDFObjectHandle b, int ia, int ib, std::vector<C_CompareResult>& out) {
    auto old = page_images(a), now = page_images(b);
    std::vector<bool> usedOld(old.size()), usedNew(now.size());
    for (int pass = 0; pass < 3; ++pass)
        for (size_t i = 0; i < old.size(); ++i)
            for (size_t j = 0; j < now.size() && !usedOld[i]; ++j) {
                bool sameData = old[i].data == now[j].data, sameBox = same_box(old[i].box, now[j].box);
                if (usedNew[j] || !(pass == 0 ? sameData && sameBox : pass == 1 ? sameData : sameBox)) continue;
                usedOld[i] = usedNew[j] = true;
                if (pass) out.push_back({pass == 1 ? ResultChange : ResultReplace, ia, ib, old[i].box, now[j].box});
            }
    for (size_t i = 0; i < old.size(); ++i)
        if (!usedOld[i]) out.push_back({ResultDelete, ia, ib, old[i].box, {}});
    for (size_t j = 0; j < now.size(); ++j)
        if (!usedNew[j]) out.push_back({ResultInsert, ia, ib, {}, now[j].box});
}

// compareType: 0 text, 1 images, 2 both. A page that does not exist gives no results.
EXPORT CompareResults* DoCompare(Compare* c, int basePage, int compPage, int compareType, BOOL32 drawHighlight) {
    CompareResults* r = new CompareResults();
    QPDFObjectHandle a = doc_page(c->base, basePage), b = doc_page(c->comp, compPage);
    if (a.isNull() || b.isNull()) return r;
    if (compareType != 1) compare_text(a, b, basePage, compPage, r->text);
    if (compareType != 0) compare_images(a, b, basePage, compPage, r->image);
    ComparedPair pair{basePage, compPage, drawHighlight != 0, r->text};
    pair.results.insert(pair.results.end(), r->image.begin(), r->image.end());
    c->done.push_back(pair);
    return r;
}

EXPORT void ReleaseCompareResults(CompareResults* r) { delete r; }
EXPORT int GetCompareResultsCount(CompareResults* r, BOOL32 isText) { return (int)(isText ? r->text : r->image).size(); }

EXPORT void GetCompareResults(Doc*, Doc*, CompareResults* r, BOOL32 isText, C_CompareResult* array) {
    auto& list = isText ? r->text : r->image;
    std::copy(list.begin(), list.end(), array);
}

EXPORT void GetResultsCountParams(CompareResults* r, int* deleteCount, int* insertCount, int* replaceCount) {
    *deleteCount = *insertCount = *replaceCount = 0;
    for (auto* list : {&r->text, &r->image})
        for (auto& x : *list) {
            if (x.type == ResultDelete) ++*deleteCount;
            if (x.type == ResultInsert) ++*insertCount;
            if (x.type == ResultReplace) ++*replaceCount;
        }
}

static void set_color(Compare* c, int type, const int* color) { std::copy(color, color + 3, c->color[type]); }
EXPORT void SetReplaceResColor(Compare* c, const int* color) { set_color(c, ResultReplace, color); }
EXPORT void SetInsertResColor(Compare* c, const int* color) { set_color(c, ResultInsert, color); }
EXPORT void SetDeleteResColor(Compare* c, const int* color) { set_color(c, ResultDelete, color); }
EXPORT void SetReplaceResTransparency(Compare* c, int t) { c->alpha[ResultReplace] = t; }
EXPORT void SetInsertResTransparency(Compare* c, int t) { c->alpha[ResultInsert] = t; }
EXPORT void SetDeleteResTransparency(Compare* c, int t) { c->alpha[ResultDelete] = t; }

// One page per compared pair: the old page on the left, the new one on the right, the results marked in their colours.
EXPORT bool GenerateNewDoc(Compare* c, const char16_t* path) {
    try {
        QPDF q;
        q.emptyPDF();
        for (auto& pair : c->done) {
            QPDFObjectHandle a = doc_page(c->base, pair.oldPage), b = doc_page(c->comp, pair.newPage);
            Box ba = page_box(a, "/MediaBox"), bb = page_box(b, "/MediaBox");
            double wa = ba.urx - ba.llx, h = std::max(ba.ury - ba.lly, bb.ury - bb.lly);
            QPDFObjectHandle page = add_blank_page(q, wa + bb.urx - bb.llx, h);
            std::ostringstream s;
            s << place_page(page, a, "Old", 0, h) << place_page(page, b, "New", wa, h);
            for (int type = ResultDelete; pair.highlight && type <= ResultChange; ++type) {
                int t = type == ResultChange ? ResultReplace : type;
                add_gstate(page, "/GFMark" + std::to_string(t), "<< /Type /ExtGState /ca " + std::to_string(c->alpha[t] / 255.0) + " >>");
                for (auto& r : pair.results) {
                    if (r.type != type) continue;
                    s << "q /GFMark" << t << " gs " << c->color[t][0] / 255.0 << " " << c->color[t][1] / 255.0 << " "
                      << c->color[t][2] / 255.0 << " rg\n";
                    if (type != ResultInsert)
                        s << r.oldRect.left << " " << h - r.oldRect.bottom << " " << r.oldRect.right - r.oldRect.left << " "
                          << r.oldRect.bottom - r.oldRect.top << " re f\n";
                    if (type != ResultDelete)
                        s << wa + r.newRect.left << " " << h - r.newRect.bottom << " " << r.newRect.right - r.newRect.left << " "
                          << r.newRect.bottom - r.newRect.top << " re f\n";
                    s << "Q\n";
                }
            }
            page.getKey("/Contents").replaceStreamData(s.str(), QPDFObjectHandle::newNull(), QPDFObjectHandle::newNull());
        }
        QPDFWriter w(q, utf8(path).c_str());
        w.write();
        return true;
    } catch (std::exception&) {
        return false;
    }
}

// ---- overlay compare ----
struct CompareDrawing {
    Doc *a, *b;
    std::vector<int> pagesA, pagesB;
    int color[2][3] = {{255, 0, 0}, {0, 0, 255}};
    float stroke[2] = {1, 1}, fill[2] = {1, 1};
    bool noFill = false;
    int blend = 0;
    Doc* result = nullptr;
    bool handedOut = false;
};

static std::vector<int> all_pages(Doc* d) {
    std::vector<int> v(doc_pages(d).size());
    for (size_t i = 0; i < v.size(); ++i) v[i] = (int)i;
    return v;
}

EXPORT CompareDrawing* InitCompareDrawing(Doc* a, Doc* b) { return new CompareDrawing{a, b, all_pages(a), all_pages(b)}; }
EXPORT CompareDrawing* InitCompareDrawing2(Doc* a, Doc* b, const char* rangeA, const char* rangeB) {
    return new CompareDrawing{a, b, parse_page_range(str8(rangeA), (int)doc_pages(a).size()),
                              parse_page_range(str8(rangeB), (int)doc_pages(b).size())};
}
EXPORT void ReleaseCompareDrawing(CompareDrawing* c) {
    if (!c->handedOut) delete c->result;
    delete c;
}

EXPORT bool SetColorCompare(CompareDrawing* c, const int* color) { std::copy(color, color + 3, c->color[0]); return true; }
EXPORT bool SetColorCompared(CompareDrawing* c, const int* color) { std::copy(color, color + 3, c->color[1]); return true; }
EXPORT bool SetStrokeAlphaCompare(CompareDrawing* c, float a) { c->stroke[0] = a; return true; }
EXPORT bool SetStrokeAlphaCompared(CompareDrawing* c, float a) { c->stroke[1] = a; return true; }
EXPORT bool SetFillAlphaCompare(CompareDrawing* c, float a) { c->fill[0] = a; return true; }
EXPORT bool SetFillAlphaCompared(CompareDrawing* c, float a) { c->fill[1] = a; return true; }
EXPORT bool SetNoFill(CompareDrawing* c, BOOL32 noFill) { c->noFill = noFill; return true; }
EXPORT bool SetBlendMode(CompareDrawing* c, int bm) { c->blend = bm; return true; }

// Page i of the result holds page i of each range: the old one in its colour, the new one over it in its own, with
// the new one's alpha and blend mode.
EXPORT void CompareContent(CompareDrawing* c) {
    static const char* blends[] = {"Normal", "Multiply", "Screen", "Overlay", "Darken", "Lighten", "ColorDodge",
                                   "ColorBurn", "HardLight", "SoftLight", "Difference", "Exclusion", "Hue",
                                   "Saturation", "Color", "Luminosity"};
    if (!c->handedOut) delete c->result;
    c->result = new Doc();
    c->handedOut = false;
    c->result->pdf = std::make_shared<QPDF>();
    QPDF& q = *c->result->pdf;
    q.emptyPDF();
    size_t count = std::max(c->pagesA.size(), c->pagesB.size());
    for (size_t i = 0; i < count; ++i) {
        QPDFObjectHandle src[2] = {i < c->pagesA.size() ? doc_page(c->a, c->pagesA[i]) : QPDFObjectHandle::newNull(),
                                   i < c->pagesB.size() ? doc_page(c->b, c->pagesB[i]) : QPDFObjectHandle::newNull()};
        double w = 0, h = 0;
        for (auto& p : src)
            if (!p.isNull()) {
                Box b = page_box(p, "/MediaBox");
                w = std::max(w, b.urx - b.llx);
                h = std::max(h, b.ury - b.lly);
            }
        QPDFObjectHandle page = add_blank_page(q, std::max(w, 1.0), std::max(h, 1.0));
        std::string content;
        for (int k = 0; k < 2; ++k) {
            if (src[k].isNull()) continue;
            std::string gs = k ? "/GFNew" : "/GFOld";
            add_gstate(page, gs, "<< /Type /ExtGState /CA " + std::to_string(c->stroke[k]) + " /ca " + std::to_string(c->fill[k]) +
                                     " /BM /" + blends[k && c->blend >= 0 && c->blend < 16 ? c->blend : 0] + " >>");
            content += "q " + gs + " gs\n" + place_page(page, src[k], k ? "New" : "Old", 0, h, c->color[k], c->noFill) + "Q\n";
        }
        page.getKey("/Contents").replaceStreamData(content, QPDFObjectHandle::newNull(), QPDFObjectHandle::newNull());
    }
}

// The result document; from here on the caller releases it (ClearDocument).
EXPORT Doc* GetDocGenerate(CompareDrawing* c) {
    c->handedOut = c->result != nullptr;
    return c->result;
}
