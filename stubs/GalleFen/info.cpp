// Stand-in for the native PDF engine GalleFen.dll: document info (the trailer's /Info dictionary) and PDF version.
#include "common.h"

// key: UTF-8; the value goes out as UTF-16LE with its NUL. Returns the byte length the value needs.
EXPORT int GetMetaText(Doc* d, const char* key, unsigned char* buffer, int buflen) {
    if (!d->pdf) return 0;
    QPDFObjectHandle info = d->pdf->getTrailer().getKey("/Info");
    std::u16string value = utf16(info.isDictionary() ? pdf_text(info.getKey("/" + str8(key))) : "");
    int len = int((value.size() + 1) * sizeof(char16_t));
    if (!buffer || buflen < len) return len;
    for (size_t i = 0; i <= value.size(); ++i) {
        char16_t c = i < value.size() ? value[i] : 0;
        buffer[2 * i] = c & 0xFF;
        buffer[2 * i + 1] = c >> 8;
    }
    return len;
}

EXPORT int32_t SetMetaText(Doc* d, const char16_t* key, const char16_t* value) {
    if (!d->pdf) return 0;
    QPDFObjectHandle trailer = d->pdf->getTrailer();
    QPDFObjectHandle info = trailer.getKey("/Info");
    if (!info.isDictionary()) {
        info = d->pdf->makeIndirectObject(QPDFObjectHandle::newDictionary());
        trailer.replaceKey("/Info", info);
    }
    info.replaceKey("/" + utf8(key), pdf_string(utf8(value)));
    return 1;
}

EXPORT char16_t* GetPDFVersion(Doc* d) { return ret_u16(d->pdf ? d->pdf->getPDFVersion() : ""); }
