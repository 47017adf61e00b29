// Stand-in for the native PDF engine GalleFen.dll: pages to image and text files, images out of pages.
#include "image.h"
#include <fstream>
#include <set>

// ---- quick extension ----
// Page ranges here are 1-based ("2,3,5-7"). Pages become white page images (a renderer is not rebuilt) of the fixed
// size the SDK documents, page_<n>.png in the folder; text goes to one file; images become page_<n>_<k>.png.
EXPORT bool PdfToImage(Doc* d, const char16_t* range, const char16_t* dir) {
    auto pages = parse_page_range(utf8(range), (int)doc_pages(d).size());
    std::string white(size_t(794) * 1123 * 4, '\xff');
    for (int i : pages)
        if (!write_png(utf8(dir) + "/page_" + std::to_string(i + 1) + ".png", 794, 1123, white)) return false;
    return !pages.empty();
}

EXPORT bool PdfToText(Doc* d, const char16_t* range, const char16_t* path) {
    auto all = doc_pages(d);
    auto pages = parse_page_range(utf8(range), (int)all.size());
    std::string text;
    for (int i : pages) text += page_string(all[i]) + "\n";
    if (pages.empty()) return false;
    std::ofstream f(utf8(path), std::ios::binary);
    return bool(f << text);
}

EXPORT bool ExtractImage(Doc* d, const char16_t* range, const char16_t* dir) {
    auto all = doc_pages(d);
    std::string r = utf8(range);
    auto pages = parse_page_range(r.empty() ? "1-" + std::to_string(all.size()) : r, (int)all.size());
    bool ok = !pages.empty();
    for (int i : pages) {
        std::set<QPDFObjGen> seen;
        int written = 0;
        QPDFPageObjectHelper(all[i]).forEachImage(true, [&](QPDFObjectHandle& image, QPDFObjectHandle&, std::string const&) {
            int w, h;
            std::string bgra;
            if (seen.insert(image.getObjGen()).second)
                ok = image_pixels(image, w, h, bgra) &&
                     write_png(utf8(dir) + "/page_" + std::to_string(i + 1) + "_" + std::to_string(++written) + ".png", w, h, bgra) && ok;
        });
    }
    return ok;
}
