// Stand-in for the native PDF engine GalleFen.dll: pages to image and text files, images out of pages; image XObjects
// made from pixels or JPEG/PNG files, and read back as pixels.
#include "pagemark.h"
#include <qpdf/Pl_Buffer.hh>
#include <qpdf/Pl_Flate.hh>
#include <algorithm>
#include <fstream>
#include <set>

static std::string flate(const std::string& data, bool inflate) {
    Pl_Buffer out("flate out");
    Pl_Flate f("flate", &out, inflate ? Pl_Flate::a_inflate : Pl_Flate::a_deflate);
    f.write((unsigned char*)data.data(), data.size());
    f.finish();
    auto b = out.getBufferSharedPointer();
    return std::string((const char*)b->getBuffer(), b->getSize());
}

static uint32_t get32(const std::string& s, size_t at) {
    return uint32_t(uint8_t(s[at])) << 24 | uint8_t(s[at + 1]) << 16 | uint8_t(s[at + 2]) << 8 | uint8_t(s[at + 3]);
}
static void put32(std::string& s, uint32_t v) {
    for (int i = 3; i >= 0; --i) s += char((v >> (8 * i)) & 0xFF);
}
static uint32_t crc32(const std::string& s) {
    uint32_t c = 0xFFFFFFFF;
    for (unsigned char b : s) {
        c ^= b;
        for (int k = 0; k < 8; ++k) c = (c >> 1) ^ (0xEDB88320 & (0 - (c & 1)));
    }
    return ~c;
}

// A PNG file (RGBA, 8 bits per sample) of BGRA pixels.
static bool write_png(const std::string& path, int w, int h, const std::string& bgra) {
    std::string raw, png = "\x89PNG\r\n\x1a\n", ihdr;
    raw.reserve(size_t(h) * (size_t(w) * 4 + 1));
    for (int y = 0; y < h; ++y) {
        raw += '\0';
        for (int x = 0; x < w; ++x) {
            const char* p = &bgra[(size_t(y) * w + x) * 4];
            raw += p[2], raw += p[1], raw += p[0], raw += p[3];
        }
    }
    put32(ihdr, w), put32(ihdr, h), ihdr += std::string("\x08\x06\x00\x00\x00", 5);
    auto chunk = [&](const std::string& type, const std::string& data) {
        put32(png, (uint32_t)data.size());
        png += type + data;
        put32(png, crc32(type + data));
    };
    chunk("IHDR", ihdr), chunk("IDAT", flate(raw, false)), chunk("IEND", "");
    std::ofstream f(path, std::ios::binary);
    f.write(png.data(), png.size());
    return bool(f);
}

static QPDFObjectHandle image_stream(QPDF& q, const std::string& data, int w, int h, const char* colorSpace) {
    QPDFObjectHandle s = QPDFObjectHandle::newStream(&q, data);
    QPDFObjectHandle d = s.getDict();
    d.replaceKey("/Type", QPDFObjectHandle::newName("/XObject"));
    d.replaceKey("/Subtype", QPDFObjectHandle::newName("/Image"));
    d.replaceKey("/Width", QPDFObjectHandle::newInteger(w));
    d.replaceKey("/Height", QPDFObjectHandle::newInteger(h));
    d.replaceKey("/ColorSpace", QPDFObjectHandle::newName(colorSpace));
    d.replaceKey("/BitsPerComponent", QPDFObjectHandle::newInteger(8));
    return s;
}

QPDFObjectHandle mark_image_bgra(QPDF& q, const unsigned char* px, int w, int h) {
    std::string rgb, alpha;
    bool opaque = true;
    for (size_t i = 0; i < size_t(w) * h; ++i, px += 4) {
        rgb += char(px[2]), rgb += char(px[1]), rgb += char(px[0]), alpha += char(px[3]);
        opaque = opaque && px[3] == 255;
    }
    QPDFObjectHandle image = image_stream(q, rgb, w, h, "/DeviceRGB");
    if (!opaque) image.getDict().replaceKey("/SMask", image_stream(q, alpha, w, h, "/DeviceGray"));
    return image;
}

// JPEG files are kept as they are (DCTDecode); PNG files (8 bits, not interlaced) are decoded.
QPDFObjectHandle mark_image_file(QPDF& q, const std::string& path) {
    std::ifstream f(path, std::ios::binary);
    std::string data((std::istreambuf_iterator<char>(f)), std::istreambuf_iterator<char>());
    auto u8 = [&](size_t at) { return at < data.size() ? uint8_t(data[at]) : 0; };
    if (u8(0) == 0xFF && u8(1) == 0xD8) {
        for (size_t at = 2; at + 9 < data.size() && u8(at) == 0xFF; at += 2 + (u8(at + 2) << 8 | u8(at + 3))) {
            uint8_t m = u8(at + 1);
            if (m < 0xC0 || m > 0xCF || m == 0xC4 || m == 0xC8 || m == 0xCC) continue;
            int n = u8(at + 9);
            QPDFObjectHandle image = image_stream(q, "", u8(at + 7) << 8 | u8(at + 8), u8(at + 5) << 8 | u8(at + 6),
                                                  n == 1 ? "/DeviceGray" : n == 4 ? "/DeviceCMYK" : "/DeviceRGB");
            image.replaceStreamData(data, QPDFObjectHandle::newName("/DCTDecode"), QPDFObjectHandle::newNull());
            return image;
        }
        return QPDFObjectHandle();
    }
    if (data.compare(0, 8, "\x89PNG\r\n\x1a\n") != 0) return QPDFObjectHandle();
    int w = 0, h = 0, depth = 0, type = 0, interlace = 0;
    std::string idat, plte, trns;
    for (size_t at = 8; at + 12 <= data.size(); at += 12 + get32(data, at)) {
        std::string t = data.substr(at + 4, 4), body = data.substr(at + 8, get32(data, at));
        if (t == "IHDR" && body.size() >= 13) w = get32(body, 0), h = get32(body, 4), depth = body[8], type = body[9], interlace = body[12];
        else if (t == "PLTE") plte = body;
        else if (t == "tRNS") trns = body;
        else if (t == "IDAT") idat += body;
    }
    int ch = type == 0 || type == 3 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
    size_t stride = size_t(w) * ch;
    std::string raw = depth == 8 && ch && !interlace && w > 0 && h > 0 ? flate(idat, true) : "";
    if (raw.size() < (stride + 1) * h) return QPDFObjectHandle();
    std::string px(size_t(w) * h * 4, '\xff'), prev(stride, 0), line(stride, 0);
    for (int y = 0; y < h; ++y) {
        const uint8_t* in = (const uint8_t*)&raw[y * (stride + 1)];
        for (size_t i = 0; i < stride; ++i) {
            int a = i >= size_t(ch) ? uint8_t(line[i - ch]) : 0, b = uint8_t(prev[i]), c = i >= size_t(ch) ? uint8_t(prev[i - ch]) : 0;
            int p = a + b - c, pa = abs(p - a), pb = abs(p - b), pc = abs(p - c);
            int pred = in[0] == 1 ? a : in[0] == 2 ? b : in[0] == 3 ? (a + b) / 2 : in[0] == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
            line[i] = char(in[1 + i] + pred);
        }
        for (int x = 0; x < w; ++x) {
            const uint8_t* s = (const uint8_t*)&line[size_t(x) * ch];
            uint8_t* o = (uint8_t*)&px[(size_t(y) * w + x) * 4];
            size_t k = size_t(s[0]) * 3;
            if (type == 3 && k + 2 < plte.size()) o[2] = plte[k], o[1] = plte[k + 1], o[0] = plte[k + 2], o[3] = s[0] < trns.size() ? trns[s[0]] : 255;
            else if (ch <= 2) o[0] = o[1] = o[2] = s[0], o[3] = ch == 2 ? s[1] : 255;
            else o[2] = s[0], o[1] = s[1], o[0] = s[2], o[3] = ch == 4 ? s[3] : 255;
        }
        prev = line;
    }
    return mark_image_bgra(q, (const unsigned char*)px.data(), w, h);
}

int mark_image_components(QPDFObjectHandle image) {
    QPDFObjectHandle d = image.getDict(), cs = d.getKey("/ColorSpace");
    int n = 0;
    if (cs.isArray() && cs.getArrayItem(0).isNameAndEquals("/ICCBased") && cs.getArrayItem(1).isStream())
        n = (int)mark_num(cs.getArrayItem(1).getDict(), "/N", 0);
    else if (cs.isName())
        n = cs.getName() == "/DeviceGray" ? 1 : cs.getName() == "/DeviceRGB" ? 3 : cs.getName() == "/DeviceCMYK" ? 4 : 0;
    return mark_num(d, "/BitsPerComponent", 8) == 8 && !d.getKey("/Decode").isArray() ? n : 0;
}

bool mark_image_pixels(QPDFObjectHandle image, int& w, int& h, std::string& bgra) {
    if (!image.isStream()) return false;
    QPDFObjectHandle d = image.getDict();
    w = (int)mark_num(d, "/Width", 0), h = (int)mark_num(d, "/Height", 0);
    int n = mark_image_components(image);
    if (!n || w <= 0 || h <= 0) return false;
    std::string data, alpha;
    try {
        auto b = image.getStreamData(qpdf_dl_all);
        data.assign((const char*)b->getBuffer(), b->getSize());
    } catch (std::exception&) {
        return false;
    }
    if (data.size() < size_t(w) * h * n) return false;
    int aw = 0, ah = 0;
    bool hasAlpha = mark_image_pixels(d.getKey("/SMask"), aw, ah, alpha) && aw == w && ah == h;
    bgra.assign(size_t(w) * h * 4, '\xff');
    for (size_t i = 0; i < size_t(w) * h; ++i) {
        const uint8_t* s = (const uint8_t*)&data[i * n];
        uint8_t* o = (uint8_t*)&bgra[i * 4];
        if (n == 1) o[0] = o[1] = o[2] = s[0];
        else if (n == 3) o[0] = s[2], o[1] = s[1], o[2] = s[0];
        else for (int k = 0; k < 3; ++k) o[2 - k] = uint8_t(255 - std::min(255, s[k] + s[3]));
        if (hasAlpha) o[3] = alpha[i * 4];
    }
    return true;
}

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
        QPDFPageObjectHelper(all[i]).forEachImage(true, [&](QPDFObjectHandle& image, QPDFObjectHandle&, std::string const&) {
            int w, h;
            std::string bgra;
            if (seen.insert(image.getObjGen()).second && mark_image_pixels(image, w, h, bgra))
                ok = write_png(utf8(dir) + "/page_" + std::to_string(i + 1) + "_" + std::to_string(seen.size()) + ".png", w, h, bgra) && ok;
        });
    }
    return ok;
}
