// Stand-in for the native PDF engine GalleFen.dll: redaction (text and image samples under the marked areas taken out of
// the page content and the form XObjects it draws). Glyph positions are those page_chars gives, here placed by the current
// transformation matrix too; the areas get the fill colour and the overlay text.
#include "annot.h"
#include "edit.h"
#include "image.h"
#include <qpdf/Pl_Buffer.hh>
#include <qpdf/QPDFTokenizer.hh>
#include <cmath>
#include <set>

namespace {
// A copy of a resource dictionary (and of its XObjects) that can change without touching the content sharing them.
QPDFObjectHandle own_resources(QPDFObjectHandle res) {
    res = res.isDictionary() ? res.shallowCopy() : QPDFObjectHandle::newDictionary();
    if (res.getKey("/XObject").isDictionary()) res.replaceKey("/XObject", res.getKey("/XObject").shallowCopy());
    return res;
}

// Rewrites the text showing operators of a content stream without the glyphs whose centre lies in one of the areas, and
// its XObjects drawn under the areas: a form is drawn as a filtered copy, an image as a copy with black samples under the
// areas (or not at all when wholly under them). The copies get new names in `resources`; names no longer drawn leave it.
struct Redactor : QPDFObjectHandle::TokenFilter {
    QPDFObjectHandle page, resources;  // resources: own_resources of the content
    std::vector<CRect> areas;          // page space
    std::string pending;               // operand tokens since the last operator
    double tm[6] = {1, 0, 0, 1, 0, 0}, lm[6] = {1, 0, 0, 1, 0, 0}, size = 12, leading = 0;
    double ctm[6] = {1, 0, 0, 1, 0, 0};
    std::vector<std::vector<double>> saved;  // q
    std::set<std::string> kept, replaced;    // XObject names drawn as they are / replaced by copies
    bool edited = false;

    std::vector<QPDFObjectHandle> operands() {
        try {
            return QPDFObjectHandle::parse("[" + pending + "]").getArrayAsVector();
        } catch (std::exception&) {
            return {};
        }
    }
    static double num(std::vector<QPDFObjectHandle>& v, size_t i) { return i < v.size() && v[i].isNumber() ? v[i].getNumericValue() : 0; }
    void move_line(double tx, double ty) {
        lm[4] += tx * lm[0] + ty * lm[2];
        lm[5] += tx * lm[1] + ty * lm[3];
        std::copy(lm, lm + 6, tm);
    }
    bool hidden(double x, double y, double w, double h) {
        double ux = x + w / 2, uy = y + h * 0.3;
        CPoint p = point_to_page_space(page, ctm[0] * ux + ctm[2] * uy + ctm[4], ctm[1] * ux + ctm[3] * uy + ctm[5]);
        for (const CRect& r : areas)
            if (p.x >= std::min(r.left, r.right) && p.x <= std::max(r.left, r.right) && p.y >= std::min(r.top, r.bottom) && p.y <= std::max(r.top, r.bottom))
                return true;
        return false;
    }
    // Draws `copy` (nothing when it is null) instead of the XObject `name`, under a new name.
    std::string draw_copy(const std::string& name, QPDFObjectHandle copy, bool& changed) {
        changed = true;
        replaced.insert(name);
        if (!copy.isStream()) return "";
        QPDFObjectHandle xs = resources.getKey("/XObject");
        std::string fresh;
        for (int i = 0; xs.hasKey(fresh = "/GFRedact" + std::to_string(i)); ++i) {}
        xs.replaceKey(fresh, copy);
        return fresh + " Do";
    }
    // The form filtered with the current matrix (and its own), as a copy; "" when nothing of it is under the areas.
    std::string form(const std::string& name, QPDFObjectHandle x, bool& changed) {
        Redactor r;
        r.page = page;
        r.areas = areas;
        r.size = size, r.leading = leading;
        QPDFObjectHandle copy = x.copyStream(), res = copy.getDict().getKey("/Resources");
        r.resources = own_resources(res.isDictionary() ? res : resources);
        std::copy(ctm, ctm + 6, r.ctm);
        std::vector<double> fm = numbers(copy.getDict().getKey("/Matrix"));
        if (fm.size() == 6) edit_mat_mul(fm.data(), r.ctm, r.ctm);
        Pl_Buffer out("form");
        x.filterAsContents(&r, &out);
        out.finish();
        if (!r.edited) return "";
        auto buf = out.getBufferSharedPointer();
        copy.replaceStreamData(std::string((const char*)buf->getBuffer(), buf->getSize()), QPDFObjectHandle::newNull(), QPDFObjectHandle::newNull());
        copy.getDict().replaceKey("/Resources", r.resources);
        return draw_copy(name, copy, changed);
    }
    // The image (the unit square under the current matrix) with its samples under the areas black, as a plain copy; nothing
    // when it is wholly under them or its samples can't be read; "" when no area meets it.
    std::string image(const std::string& name, QPDFObjectHandle x, bool& changed) {
        QPDFObjectHandle d = x.getDict();
        int w = d.getKey("/Width").isInteger() ? d.getKey("/Width").getIntValueAsInt() : 0, h = d.getKey("/Height").isInteger() ? d.getKey("/Height").getIntValueAsInt() : 0;
        int n = image_components(x);
        double det = ctm[0] * ctm[3] - ctm[1] * ctm[2];
        std::string data;
        bool hit = false, whole = false;
        for (const CRect& r : areas) {
            Box b = from_page_space(page, r);
            double u0 = 1, u1 = 0, v0 = 1, v1 = 0, xs[2] = {b.llx, b.urx}, ys[2] = {b.lly, b.ury};
            for (int k = 0; k < 4 && det != 0; ++k) {
                double dx = xs[k & 1] - ctm[4], dy = ys[k >> 1] - ctm[5], u = (ctm[3] * dx - ctm[2] * dy) / det, v = (ctm[0] * dy - ctm[1] * dx) / det;
                if (k == 0) u0 = u1 = u, v0 = v1 = v;
                u0 = std::max(0.0, std::min(u0, u)), u1 = std::min(1.0, std::max(u1, u)), v0 = std::max(0.0, std::min(v0, v)), v1 = std::min(1.0, std::max(v1, v));
            }
            if (u0 >= u1 || v0 >= v1) continue;
            whole = whole || (u0 <= 0 && u1 >= 1 && v0 <= 0 && v1 >= 1);
            if (!hit && n && !whole) {
                try {
                    auto buf = x.getStreamData(qpdf_dl_all);
                    data.assign((const char*)buf->getBuffer(), buf->getSize());
                } catch (std::exception&) {
                }
            }
            hit = true;
            if (data.size() < size_t(w) * h * n) continue;
            for (int row = int(std::floor((1 - v1) * h)); row < std::ceil((1 - v0) * h); ++row)
                for (int col = int(std::floor(u0 * w)); col < std::ceil(u1 * w); ++col)
                    for (int k = 0; k < n; ++k) data[(size_t(row) * w + col) * n + k] = n == 4 && k == 3 ? '\xff' : 0;
        }
        if (!hit) return "";
        QPDFObjectHandle copy;
        if (!whole && n && w > 0 && h > 0 && data.size() >= size_t(w) * h * n) {
            copy = x.copyStream();
            copy.replaceStreamData(data, QPDFObjectHandle::newNull(), QPDFObjectHandle::newNull());
        }
        return draw_copy(name, copy, changed);
    }
    // Do: the XObject drawn as it is (""), or what draws its copy.
    std::string xobject(std::vector<QPDFObjectHandle>& v, bool& changed) {
        std::string name = v.size() && v[0].isName() ? v[0].getName() : "", type;
        QPDFObjectHandle x = sub(resources.getKey("/XObject"), name);
        if (x.isStream()) type = pdf_text(x.getDict().getKey("/Subtype"));
        std::string out = type == "Form" ? form(name, x, changed) : type == "Image" ? image(name, x, changed) : "";
        if (!changed) kept.insert(name);
        return out;
    }
    // The TJ array elements showing `bytes` (moved by `shift` first) with the hidden glyphs replaced by spacing.
    std::string show(const std::string& bytes, bool& changed) {
        double scale = std::sqrt(tm[2] * tm[2] + tm[3] * tm[3]), h = size * (scale > 0 ? scale : 1), w = h * 0.5;
        std::string out, kept;
        for (char c : bytes) {
            if (hidden(tm[4], tm[5], w, h)) {
                if (!kept.empty()) out += QPDFObjectHandle::newString(kept).unparse() + " ";
                kept.clear();
                out += QUtil::double_to_string(-w / (size ? size : 1) * 1000, 2) + " ";
                changed = true;
            } else kept += c;
            tm[4] += w;
        }
        if (!kept.empty()) out += QPDFObjectHandle::newString(kept).unparse() + " ";
        return out;
    }
    void handleToken(QPDFTokenizer::Token const& token) override {
        if (token.getType() != QPDFTokenizer::tt_word) { pending += token.getRawValue(); return; }
        std::string op = token.getValue(), replacement;
        bool changed = false;
        if (op == "BT") { double id[6] = {1, 0, 0, 1, 0, 0}; std::copy(id, id + 6, tm); std::copy(id, id + 6, lm); }
        else if (op == "q") saved.push_back(std::vector<double>(ctm, ctm + 6));
        else if (op == "Q" && saved.size()) { std::copy(saved.back().begin(), saved.back().end(), ctm); saved.pop_back(); }
        else if (op == "cm" || op == "Do") {
            auto v = operands();
            if (op == "cm" && v.size() == 6) { double m[6]; for (int i = 0; i < 6; ++i) m[i] = num(v, i); edit_mat_mul(m, ctm, ctm); }
            else if (op == "Do") replacement = xobject(v, changed);
        } else if (op == "Tf" || op == "TL" || op == "Td" || op == "TD" || op == "Tm" || op == "T*" || op == "Tj" || op == "'" || op == "\"" || op == "TJ") {
            auto v = operands();
            if (op == "Tf") size = num(v, 1);
            else if (op == "TL") leading = num(v, 0);
            else if (op == "Td") move_line(num(v, 0), num(v, 1));
            else if (op == "TD") { leading = -num(v, 1); move_line(num(v, 0), num(v, 1)); }
            else if (op == "Tm") { for (int i = 0; i < 6; ++i) lm[i] = tm[i] = num(v, i); }
            else if (op == "T*") move_line(0, -leading);
            else if (op == "Tj" && v.size() && v[0].isString()) replacement = "[" + show(v[0].getStringValue(), changed) + "] TJ";
            else if (op == "'" && v.size() && v[0].isString()) { move_line(0, -leading); replacement = "T* [" + show(v[0].getStringValue(), changed) + "] TJ"; }
            else if (op == "\"" && v.size() > 2 && v[2].isString()) {
                move_line(0, -leading);
                replacement = v[0].unparse() + " Tw " + v[1].unparse() + " Tc T* [" + show(v[2].getStringValue(), changed) + "] TJ";
            } else if (op == "TJ" && v.size() && v[0].isArray()) {
                replacement = "[";
                for (auto& item : v[0].getArrayAsVector()) {
                    if (item.isString()) replacement += show(item.getStringValue(), changed);
                    else if (item.isNumber()) { tm[4] -= item.getNumericValue() / 1000.0 * size; replacement += item.unparse() + " "; }
                }
                replacement += "] TJ";
            }
        }
        edited = edited || changed;
        if (changed) write(" " + replacement + "\n");
        else { write(pending); writeToken(token); }
        pending.clear();
    }
    void handleEOF() override {
        write(pending);
        for (auto& name : replaced)
            if (!kept.count(name)) resources.getKey("/XObject").removeKey(name);
    }
};
}  // namespace

// Takes the text and images under the areas out of the page's content; the page gets one new content stream and its
// own resources.
static void erase_text(QPDFObjectHandle page, const std::vector<CRect>& areas) {
    Redactor r;
    r.page = page;
    r.areas = areas;
    r.resources = own_resources(QPDFPageObjectHelper(page).getAttribute("/Resources", false));
    page.replaceKey("/Resources", r.resources);
    Pl_Buffer out("redacted");
    QPDFPageObjectHelper(page).filterContents(&r, &out);
    out.finish();
    auto buf = out.getBufferSharedPointer();
    page.replaceKey("/Contents", QPDFObjectHandle::newStream(page.getOwningQPDF(), std::string((const char*)buf->getBuffer(), buf->getSize())));
}

static std::vector<CRect> redact_areas(QPDFObjectHandle page, QPDFObjectHandle a) {
    std::vector<double> q = numbers(a.getKey("/QuadPoints")), r = numbers(a.getKey("/Rect"));
    std::vector<CRect> out;
    for (size_t i = 0; i + 8 <= q.size(); i += 8) {
        Box b = {std::min(q[i], q[i + 6]), std::min(q[i + 1], q[i + 7]), std::max(q[i], q[i + 6]), std::max(q[i + 1], q[i + 7])};
        for (int k = 2; k < 6; k += 2) {
            b.llx = std::min(b.llx, q[i + k]); b.urx = std::max(b.urx, q[i + k]);
            b.lly = std::min(b.lly, q[i + k + 1]); b.ury = std::max(b.ury, q[i + k + 1]);
        }
        out.push_back(to_page_space(page, b));
    }
    if (out.empty() && r.size() == 4) out.push_back(to_page_space(page, {std::min(r[0], r[2]), std::min(r[1], r[3]), std::max(r[0], r[2]), std::max(r[1], r[3])}));
    return out;
}

// Applies redaction annotations: text removed, areas filled (/IC), overlay text (/OverlayText in the DA font colour),
// the annotations taken off the page.
static bool apply(QPDFObjectHandle page, std::vector<QPDFObjectHandle> redacts) {
    std::vector<CRect> all;
    for (auto& a : redacts) {
        auto areas = redact_areas(page, a);
        all.insert(all.end(), areas.begin(), areas.end());
    }
    if (all.empty()) return false;
    erase_text(page, all);
    for (auto& a : redacts) {
        float fill[3];
        DA da = da_read(a);
        std::string overlay = pdf_text(a.getKey("/OverlayText"));
        for (const CRect& r : redact_areas(page, a)) {
            if (color_get(a, "/IC", fill)) {
                Box b = from_page_space(page, r);
                page_append_content(page, QUtil::double_to_string(fill[0], 3) + " " + QUtil::double_to_string(fill[1], 3) + " " +
                                              QUtil::double_to_string(fill[2], 3) + " rg " + QUtil::double_to_string(b.llx, 2) + " " +
                                              QUtil::double_to_string(b.lly, 2) + " " + QUtil::double_to_string(b.urx - b.llx, 2) + " " +
                                              QUtil::double_to_string(b.ury - b.lly, 2) + " re f");
            }
            if (!overlay.empty())
                page_add_text(page, std::min(r.left, r.right) + 1, std::min(r.top, r.bottom) + da.size, da.size, overlay, da.rgb[0], da.rgb[1], da.rgb[2]);
        }
        annot_remove(page, a);
    }
    return true;
}

EXPORT bool ApplyRedaction(Annot* a) { return annot_type(a->obj) == 27 && apply(a->page, std::vector<QPDFObjectHandle>{a->obj}); }

EXPORT bool ApplyRedactionPage(Page* p) {
    std::vector<QPDFObjectHandle> redacts;
    for (auto& a : page_annots(p->obj))
        if (annot_type(a) == 27) redacts.push_back(a);
    return redacts.empty() || apply(p->obj, redacts);
}

EXPORT bool ErasureRedactionFromRect(Page* p, CRect rect) {
    erase_text(p->obj, std::vector<CRect>{rect});
    return true;
}

// The colour of the overlay text is the DA colour.
EXPORT bool GetROTextColor(Annot* a, float* rgb) {
    DA da = da_read(a->obj);
    std::copy(da.rgb, da.rgb + 3, rgb);
    return true;
}
EXPORT char16_t* GetOverLayText(Annot* a) { return ret_u16(pdf_text(a->obj.getKey("/OverlayText"))); }
EXPORT bool SetOverLayText(Annot* a, const char16_t* text) {
    a->obj.replaceKey("/OverlayText", pdf_string(utf8(text)));
    return true;
}
EXPORT bool GetOCColor(Annot* a, float* rgb) { return color_get(a->obj, "/OC", rgb); }
EXPORT bool SetOCColor(Annot* a, float r, float g, float b) { color_set(a->obj, "/OC", r, g, b); return true; }
EXPORT bool ClearOCColor(Annot* a) { a->obj.removeKey("/OC"); return true; }
