// Stand-in for the native PDF engine GalleFen.dll: page organising (insert with image, remove, move, rotate, import).
#include "common.h"
#include <algorithm>
#include <fstream>
#include <iterator>

// ---- images placed on inserted pages ----
static int be16(const std::string& s, size_t i) { return (unsigned char)s[i] << 8 | (unsigned char)s[i + 1]; }
static uint32_t be32(const std::string& s, size_t i) { return uint32_t(be16(s, i)) << 16 | be16(s, i + 2); }

static const char* gray_or_rgb(int colors) { return colors == 1 ? "/DeviceGray" : colors == 4 ? "/DeviceCMYK" : "/DeviceRGB"; }

static QPDFObjectHandle image_stream(QPDF& q, const std::string& data, int w, int h, int colors) {
    QPDFObjectHandle img = QPDFObjectHandle::newStream(&q, data);
    img.replaceDict(QPDFObjectHandle::parse("<< /Type /XObject /Subtype /Image /BitsPerComponent 8 /Width " + std::to_string(w) +
                                            " /Height " + std::to_string(h) + " /ColorSpace " + gray_or_rgb(colors) + " >>"));
    return img;
}

// JPEG: embedded as it is (DCTDecode); size and components from the SOF marker.
static QPDFObjectHandle jpeg_image(QPDF& q, const std::string& data) {
    for (size_t i = 2; i + 9 < data.size() && (unsigned char)data[i] == 0xFF;) {
        int m = (unsigned char)data[i + 1];
        if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
            QPDFObjectHandle img = image_stream(q, data, be16(data, i + 7), be16(data, i + 5), data[i + 9]);
            img.getDict().replaceKey("/Filter", QPDFObjectHandle::newName("/DCTDecode"));
            return img;
        }
        i += 2 + be16(data, i + 2);
    }
    return QPDFObjectHandle();
}

// Raw samples as an image: colour channels, and alpha as a soft mask when there is one.
static QPDFObjectHandle raw_image(QPDF& q, int w, int h, int colors, const std::string& color, const std::string& alpha) {
    QPDFObjectHandle img = image_stream(q, color, w, h, colors);
    if (!alpha.empty()) img.getDict().replaceKey("/SMask", raw_image(q, w, h, 1, alpha, ""));
    return img;
}

// PNG (8 bits, not interlaced): the IDAT data is inflated and unfiltered by qpdf's Flate/PNG predictor decoding.
static QPDFObjectHandle png_image(QPDF& q, const std::string& data) {
    if (data.size() < 33 || data.compare(1, 3, "PNG") != 0) return QPDFObjectHandle();
    int w = (int)be32(data, 16), h = (int)be32(data, 20), depth = (unsigned char)data[24], type = (unsigned char)data[25];
    int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
    if (depth != 8 || data[28] != 0 || !channels) return QPDFObjectHandle();
    std::string idat;
    for (size_t i = 8; i + 8 <= data.size();) {
        uint32_t len = be32(data, i);
        if (data.compare(i + 4, 4, "IDAT") == 0) idat += data.substr(i + 8, len);
        i += 12 + len;
    }
    QPDFObjectHandle png = QPDFObjectHandle::newStream(&q, idat);
    png.getDict().replaceKey("/Filter", QPDFObjectHandle::newName("/FlateDecode"));
    png.getDict().replaceKey("/DecodeParms", QPDFObjectHandle::parse(
        "<< /Predictor 15 /Colors " + std::to_string(channels) + " /BitsPerComponent 8 /Columns " + std::to_string(w) + " >>"));
    auto buf = png.getStreamData(qpdf_dl_generalized);
    std::string pixels((const char*)buf->getBuffer(), buf->getSize());
    int colors = channels == 2 || channels == 4 ? channels - 1 : channels;
    std::string color, alpha;
    for (size_t p = 0; p + channels <= pixels.size(); p += channels) {
        color.append(pixels, p, colors);
        if (colors != channels) alpha += pixels[p + colors];
    }
    return raw_image(q, w, h, colors, color, alpha);
}

// Places the image over the whole page (CPDFDocumentImageModeScaleToFill, what the SDK's public InsertPage asks for).
// A page whose image can't be read is taken out again.
bool insert_page_image(Doc* d, QPDFObjectHandle page, const std::string& imagePath, const unsigned char* data, int mode) {
    QPDF& q = *d->pdf;
    Box m = page_box(page, "/MediaBox");
    QPDFObjectHandle img;
    if (data) {
        // raw 32-bit BGRA pixels, one per point of the page
        int w = int(m.urx - m.llx), h = int(m.ury - m.lly);
        std::string color, alpha;
        for (long i = 0; i < long(w) * h; ++i) {
            const unsigned char* px = data + 4 * i;
            color += char(px[2]); color += char(px[1]); color += char(px[0]);
            alpha += char(px[3]);
        }
        img = raw_image(q, w, h, 3, color, alpha);
    } else {
        std::ifstream f(imagePath, std::ios::binary);
        std::string bytes((std::istreambuf_iterator<char>(f)), std::istreambuf_iterator<char>());
        try {
            img = bytes.compare(0, 2, "\xFF\xD8") == 0 ? jpeg_image(q, bytes) : png_image(q, bytes);
        } catch (std::exception&) {
        }
    }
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
