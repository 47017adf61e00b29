// Stand-in for the native PDF engine GalleFen.dll: PDF/A: the part and conformance a document declares in its XMP
// metadata; conversion declares them and adds the output intent with the ICC profile given.
#include "common.h"
#include <cctype>
#include <fstream>

// CPDFType: 0 plain PDF, then PDF/A-1a 1b 2a 2u 2b 3a 3u 3b
static const char* TYPES[] = {"", "1A", "1B", "2A", "2U", "2B", "3A", "3U", "3B"};

// pdfaid:part / pdfaid:conformance, as an element or an attribute
static std::string xmp_value(const std::string& xmp, const std::string& name) {
    size_t at = xmp.find("pdfaid:" + name);
    at = at == std::string::npos ? at : xmp.find_first_not_of("=\"'> \t\r\n", at + 7 + name.size());
    return at == std::string::npos ? "" : std::string(1, (char)toupper(xmp[at]));
}

EXPORT int GetType(Doc* d) {
    QPDFObjectHandle meta = d && d->pdf ? d->pdf->getRoot().getKey("/Metadata") : QPDFObjectHandle();
    if (!meta.isStream()) return 0;
    std::string xmp;
    try {
        auto b = meta.getStreamData();
        xmp.assign((const char*)b->getBuffer(), b->getSize());
    } catch (std::exception&) {
        return 0;
    }
    std::string id = xmp_value(xmp, "part") + xmp_value(xmp, "conformance");
    for (int i = 1; i < 9; ++i)
        if (id == TYPES[i]) return i;
    return 0;
}

EXPORT bool ConvertType(Doc* d, int type, const char16_t* iccPath) {
    if (!d || !d->pdf || type < 1 || type > 8) return false;
    std::ifstream f(utf8(iccPath), std::ios::binary);
    std::string icc((std::istreambuf_iterator<char>(f)), std::istreambuf_iterator<char>());
    if (icc.empty()) return false;
    QPDF& q = *d->pdf;
    QPDFObjectHandle profile = QPDFObjectHandle::newStream(&q, icc);
    profile.getDict().replaceKey("/N", QPDFObjectHandle::newInteger(3));
    QPDFObjectHandle intent = QPDFObjectHandle::parse(
        "<< /Type /OutputIntent /S /GTS_PDFA1 /OutputConditionIdentifier (sRGB IEC61966-2.1) /Info (sRGB IEC61966-2.1) >>");
    intent.replaceKey("/DestOutputProfile", profile);
    q.getRoot().replaceKey("/OutputIntents", QPDFObjectHandle::newArray({intent}));
    std::string xmp =
        "<?xpacket begin=\"\xEF\xBB\xBF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\n"
        "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
        "<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\"><pdfaid:part>" +
        std::string(1, TYPES[type][0]) + "</pdfaid:part><pdfaid:conformance>" + TYPES[type][1] +
        "</pdfaid:conformance></rdf:Description></rdf:RDF></x:xmpmeta>\n<?xpacket end=\"w\"?>";
    QPDFObjectHandle meta = QPDFObjectHandle::newStream(&q, xmp);
    meta.getDict().replaceKey("/Type", QPDFObjectHandle::newName("/Metadata"));
    meta.getDict().replaceKey("/Subtype", QPDFObjectHandle::newName("/XML"));
    q.getRoot().replaceKey("/Metadata", meta);
    return true;
}
