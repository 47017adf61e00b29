// Stand-in for the native PDF engine GalleFen.dll: page organising (insert with image, remove, move, rotate, import).
#include "image.h"
#include <algorithm>

// Places the image over the whole page (CPDFDocumentImageModeScaleToFill, what the SDK's public InsertPage asks for).
// A page whose image can't be read is taken out again.
bool insert_page_image(Doc* d, QPDFObjectHandle page, const std::string& imagePath, const unsigned char* data, int mode) {
    QPDF& q = *d->pdf;
    Box m = page_box(page, "/MediaBox");
    // data: raw 32-bit BGRA pixels, one per point of the page
    QPDFObjectHandle img = data ? image_from_bgra(q, data, int(m.urx - m.llx), int(m.ury - m.lly)) : image_from_file(q, imagePath);
    if (!img.isStream()) {
        q.removePage(page);
        return false;
    }
    QPDFObjectHandle xobjects = QPDFObjectHandle::newDictionary();
    xobjects.replaceKey("/GFImg0", img);
    page.getKey("/Resources").replaceKey("/XObject", xobjects);
    page_append_content(page, QUtil::double_to_string(m.urx - m.llx) + " 0 0 " + QUtil::double_to_string(m.ury - m.lly) + " " +
                                  QUtil::double_to_string(m.llx) + " " + QUtil::double_to_string(m.lly) + " cm /GFImg0 Do");
    return true;
}

// ---- remove, move, exchange ----
EXPORT bool RemovePage(Doc* d, int index) {
    QPDFObjectHandle page = doc_page(d, index);
    if (page.isNull()) return false;
    d->pdf->removePage(page);
    return true;
}

EXPORT bool MovePage(Doc* d, int from, int to) {
    QPDFObjectHandle page = doc_page(d, from);
    if (page.isNull() || to < 0 || to >= (int)doc_pages(d).size()) return false;
    d->pdf->removePage(page);
    auto pages = d->pdf->getAllPages();
    if (to == (int)pages.size()) d->pdf->addPage(page, false);
    else d->pdf->addPageAt(page, true, pages[to]);
    return true;
}

EXPORT bool ExchangePage(Doc* d, int first, int second) {
    int a = std::min(first, second), b = std::max(first, second);
    if (a < 0 || b >= (int)doc_pages(d).size()) return false;
    return MovePage(d, b, a) && MovePage(d, a + 1, b);
}

// rotation: quarter turns added to the page's rotation (negative turns anticlockwise)
EXPORT void RotatePage(Page* p, int rotation) {
    p->obj.replaceKey("/Rotate", QPDFObjectHandle::newInteger(((page_rotation(p->obj) + rotation) % 4 + 4) % 4 * 90));
}

// ---- import: pages of `from` (range "1-3,5", 1-based) into d, at the end or before index ----
EXPORT bool ImportPagesAtIndex(Doc* d, Doc* from, const char* range, int index) {
    if (!d->pdf || !from->pdf) return false;
    std::vector<int> picked = parse_page_range(str8(range), (int)doc_pages(from).size());
    if (picked.empty()) return false;
    auto source = from->pdf->getAllPages();
    auto pages = d->pdf->getAllPages();
    for (int i : picked) {
        if (index < 0 || index >= (int)pages.size()) d->pdf->addPage(source[i], false);
        else d->pdf->addPageAt(source[i], true, pages[index]);
    }
    return true;
}

EXPORT bool ImportPages(Doc* d, Doc* from, const char* range) { return ImportPagesAtIndex(d, from, range, -1); }
