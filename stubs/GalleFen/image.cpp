// Stand-in for the native PDF engine GalleFen.dll: image XObjects from pixels or JPEG/PNG files, their pixels, PNG files.
#include "image.h"
#include "pagemark.h"
#include <qpdf/Pl_Buffer.hh>
#include <qpdf/Pl_Flate.hh>
#include <algorithm>
#include <cmath>
#include <fstream>
#include <iterator>

std::string read_file(const std::string& path) {
    std::ifstream f(path, std::ios::binary);
    return std::string((std::istreambuf_iterator<char>(f)), std::istreambuf_iterator<char>());
}

// Data that doesn't inflate gives "".
static std::string flate(const std::string& data, bool inflate) {
    Pl_Buffer out("flate out");
    Pl_Flate f("flate", &out, inflate ? Pl_Flate::a_inflate : Pl_Flate::a_deflate);
    try {
        f.write((unsigned char*)data.data(), data.size());
        f.finish();
    } catch (std::exception&) {
        return "";
    }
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

bool write_png(const std::string& path, int w, int h, const std::string& bgra) {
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

QPDFObjectHandle image_stream(QPDF& q, const std::string& data, int w, int h, const char* colorSpace) {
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

QPDFObjectHandle image_from_bgra(QPDF& q, const unsigned char* px, int w, int h) {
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

bool png_pixels(const std::string& data, int& w, int& h, std::string& px) {
    if (data.compare(0, 8, "\x89PNG\r\n\x1a\n") != 0) return false;
    int depth = 0, type = 0, interlace = 0;
    w = h = 0;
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
    if (raw.size() < (stride + 1) * h) return false;
    std::string prev(stride, 0), line(stride, 0);
    px.assign(size_t(w) * h * 4, '\xff');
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
    return true;
}

QPDFObjectHandle image_from_file(QPDF& q, const std::string& path) {
    std::string data = read_file(path), px;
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
    int w, h;
    return png_pixels(data, w, h, px) ? image_from_bgra(q, (const unsigned char*)px.data(), w, h) : QPDFObjectHandle();
}

QPDFObjectHandle image_from_files(QPDF& q, const std::string& path, const std::string& smaskPath) {
    QPDFObjectHandle img = image_from_file(q, path);
    int w, h;
    std::string bgra, alpha;
    if (img.isStream() && !smaskPath.empty() && png_pixels(read_file(smaskPath), w, h, bgra)) {
        for (size_t i = 2; i < bgra.size(); i += 4) alpha += bgra[i];
        img.getDict().replaceKey("/SMask", image_stream(q, alpha, w, h, "/DeviceGray"));
    }
    return img;
}

// Samples per pixel of a gray, RGB or CMYK colour space (1, 3, 4; ICCBased by its /N); 0 for any other.
static int space_components(QPDFObjectHandle cs) {
    if (cs.isArray() && cs.getArrayItem(0).isNameAndEquals("/ICCBased") && cs.getArrayItem(1).isStream())
        return (int)mark_num(cs.getArrayItem(1).getDict(), "/N", 0);
    if (!cs.isName()) return 0;
    return cs.getName() == "/DeviceGray" ? 1 : cs.getName() == "/DeviceRGB" ? 3 : cs.getName() == "/DeviceCMYK" ? 4 : 0;
}

int image_components(QPDFObjectHandle image) {
    QPDFObjectHandle d = image.getDict();
    return mark_num(d, "/BitsPerComponent", 8) == 8 && !d.getKey("/Decode").isArray() ? space_components(d.getKey("/ColorSpace")) : 0;
}

// Samples of 1, 2, 4, 8 or 16 bits, scaled by the /Decode array; an /Indexed image's through its lookup table; an
// /ImageMask as grey (painted black).
bool image_pixels(QPDFObjectHandle image, int& w, int& h, std::string& bgra) {
    if (!image.isStream()) return false;
    QPDFObjectHandle d = image.getDict(), cs = d.getKey("/ColorSpace"), decode = d.getKey("/Decode");
    w = (int)mark_num(d, "/Width", 0), h = (int)mark_num(d, "/Height", 0);
    bool mask = mark_num(d, "/ImageMask", 0), indexed = cs.isArray() && cs.getArrayItem(0).isNameAndEquals("/Indexed");
    int bits = (int)mark_num(d, "/BitsPerComponent", mask ? 1 : 8), max = (1 << bits) - 1;
    int n = mask ? 1 : space_components(indexed ? cs.getArrayItem(1) : cs), spp = indexed ? 1 : n;
    if (!n || w <= 0 || h <= 0 || (bits != 1 && bits != 2 && bits != 4 && bits != 8 && bits != 16)) return false;
    std::string data, alpha, table;
    try {
        auto b = image.getStreamData(qpdf_dl_all);
        data.assign((const char*)b->getBuffer(), b->getSize());
        QPDFObjectHandle lookup = indexed ? cs.getArrayItem(3) : QPDFObjectHandle::newString("");
        auto t = lookup.isStream() ? lookup.getStreamData(qpdf_dl_all) : nullptr;
        table = t ? std::string((const char*)t->getBuffer(), t->getSize()) : lookup.getStringValue();
    } catch (std::exception&) {
        return false;
    }
    size_t stride = (size_t(w) * spp * bits + 7) / 8;
    if (data.size() < stride * h) return false;
    auto dec = [&](int i, double def) {
        QPDFObjectHandle v = decode.isArray() && i < decode.getArrayNItems() ? decode.getArrayItem(i) : QPDFObjectHandle::newNull();
        return v.isNumber() ? v.getNumericValue() : def;
    };
    int aw = 0, ah = 0;
    bool hasAlpha = image_pixels(d.getKey("/SMask"), aw, ah, alpha) && aw == w && ah == h;
    bgra.assign(size_t(w) * h * 4, '\xff');
    for (size_t i = 0; i < size_t(w) * h; ++i) {
        uint8_t c[4] = {0, 0, 0, 0};
        for (int k = 0; k < spp; ++k) {
            size_t bit = (i % w * spp + k) * bits;
            const uint8_t* s = (const uint8_t*)&data[i / w * stride + bit / 8];
            int v = bits == 16 ? s[0] << 8 | s[1] : s[0] >> (8 - bits - bit % 8) & max;
            double f = dec(2 * k, 0) + v * (dec(2 * k + 1, indexed ? max : 1) - dec(2 * k, 0)) / max;
            if (!indexed) c[k] = uint8_t(std::lround(std::min(1.0, std::max(0.0, f)) * 255));
            else for (size_t j = 0, at = std::lround(f) * n; j < size_t(n); ++j) c[j] = at + j < table.size() ? table[at + j] : 0;
        }
        uint8_t* o = (uint8_t*)&bgra[i * 4];
        if (n == 1) o[0] = o[1] = o[2] = c[0];
        else if (n == 3) o[0] = c[2], o[1] = c[1], o[2] = c[0];
        else for (int k = 0; k < 3; ++k) o[2 - k] = uint8_t(255 - std::min(255, c[k] + c[3]));
        if (hasAlpha) o[3] = alpha[i * 4];
    }
    return true;
}
