// Stand-in for the native PDF engine GalleFen.dll: PDF/A: the part and conformance a document declares in its XMP
// metadata; conversion declares them, adds the output intent with the ICC profile given and embeds the standard fonts.
#include "common.h"
#include "image.h"
#include <cctype>
#include <map>
#include <sstream>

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

// ---- fonts ----
// PDF/A wants every font embedded. The 14 standard fonts, used without a font program, get the metric-compatible URW
// base-35 fonts of Debian's fonts-urw-base35: the whole Type 1 program (.pfb) as /FontFile, metrics from the .afm.
// Fonts of other names without a program have nothing to embed and stay as they are; embedded fonts are kept.
static const std::map<std::string, std::string> URW = {
    {"/Helvetica", "NimbusSans-Regular"}, {"/Helvetica-Bold", "NimbusSans-Bold"},
    {"/Helvetica-Oblique", "NimbusSans-Italic"}, {"/Helvetica-BoldOblique", "NimbusSans-BoldItalic"},
    {"/Times-Roman", "NimbusRoman-Regular"}, {"/Times-Bold", "NimbusRoman-Bold"},
    {"/Times-Italic", "NimbusRoman-Italic"}, {"/Times-BoldItalic", "NimbusRoman-BoldItalic"},
    {"/Courier", "NimbusMonoPS-Regular"}, {"/Courier-Bold", "NimbusMonoPS-Bold"},
    {"/Courier-Oblique", "NimbusMonoPS-Italic"}, {"/Courier-BoldOblique", "NimbusMonoPS-BoldItalic"},
    {"/Symbol", "StandardSymbolsPS"}, {"/ZapfDingbats", "D050000L"}};

// WinAnsiEncoding glyph names of codes 32..255 ("-": no glyph)
static const char* WIN_ANSI =
    "space exclam quotedbl numbersign dollar percent ampersand quotesingle parenleft parenright asterisk plus comma "
    "hyphen period slash zero one two three four five six seven eight nine colon semicolon less equal greater question "
    "at A B C D E F G H I J K L M N O P Q R S T U V W X Y Z bracketleft backslash bracketright asciicircum underscore "
    "grave a b c d e f g h i j k l m n o p q r s t u v w x y z braceleft bar braceright asciitilde - "
    "Euro - quotesinglbase florin quotedblbase ellipsis dagger daggerdbl circumflex perthousand Scaron guilsinglleft OE "
    "- Zcaron - - quoteleft quoteright quotedblleft quotedblright bullet endash emdash tilde trademark scaron "
    "guilsinglright oe - zcaron Ydieresis space exclamdown cent sterling currency yen brokenbar section dieresis "
    "copyright ordfeminine guillemotleft logicalnot hyphen registered macron degree plusminus twosuperior threesuperior "
    "acute mu paragraph periodcentered cedilla onesuperior ordmasculine guillemotright onequarter onehalf threequarters "
    "questiondown Agrave Aacute Acircumflex Atilde Adieresis Aring AE Ccedilla Egrave Eacute Ecircumflex Edieresis "
    "Igrave Iacute Icircumflex Idieresis Eth Ntilde Ograve Oacute Ocircumflex Otilde Odieresis multiply Oslash Ugrave "
    "Uacute Ucircumflex Udieresis Yacute Thorn germandbls agrave aacute acircumflex atilde adieresis aring ae ccedilla "
    "egrave eacute ecircumflex edieresis igrave iacute icircumflex idieresis eth ntilde ograve oacute ocircumflex "
    "otilde odieresis divide oslash ugrave uacute ucircumflex udieresis yacute thorn ydieresis";

struct Afm {
    std::map<std::string, int> width;  // by glyph name
    std::string builtin[256];          // the font's own encoding
    std::string bbox, italic = "0", capHeight = "0";
    bool fixed = false, symbolic = false;
};

static bool read_afm(const std::string& name, Afm& afm) {
    std::istringstream in(read_file("/usr/share/fonts/type1/urw-base35/" + name + ".afm"));
    std::string line, key;
    while (std::getline(in, line)) {
        std::istringstream l(line);
        l >> key;
        int code, wx;
        char glyph[64];
        if (key == "C" && sscanf(line.c_str(), "C %d ; WX %d ; N %63s", &code, &wx, glyph) == 3) {
            afm.width[glyph] = wx;
            if (code >= 0 && code < 256) afm.builtin[code] = glyph;
        } else if (key == "FontBBox") std::getline(l, afm.bbox);
        else if (key == "ItalicAngle") l >> afm.italic;
        else if (key == "CapHeight") l >> afm.capHeight;
        else if (key == "IsFixedPitch") afm.fixed = line.find("true") != std::string::npos;
        else if (key == "EncodingScheme") afm.symbolic = line.find("FontSpecific") != std::string::npos;
    }
    return !afm.width.empty();
}

// The font program: PFB segments (ASCII, binary, ASCII) without their headers, with their lengths.
static QPDFObjectHandle font_file(QPDF& q, const std::string& name) {
    std::string pfb = read_file("/usr/share/fonts/X11/Type1/" + name + ".pfb"), program;
    long len[3] = {0, 0, 0};
    for (size_t i = 0; i + 6 <= pfb.size() && pfb[i] == '\x80' && (pfb[i + 1] == 1 || pfb[i + 1] == 2);) {
        size_t n = (unsigned char)pfb[i + 2] | (unsigned char)pfb[i + 3] << 8 | (unsigned char)pfb[i + 4] << 16 |
                   (size_t)(unsigned char)pfb[i + 5] << 24;
        len[pfb[i + 1] == 2 ? 1 : len[1] ? 2 : 0] += n;
        program += pfb.substr(i + 6, n);
        i += 6 + n;
    }
    if (!len[1]) return QPDFObjectHandle::newNull();
    QPDFObjectHandle file = QPDFObjectHandle::newStream(&q, program);
    for (int k = 0; k < 3; ++k)
        file.getDict().replaceKey("/Length" + std::to_string(k + 1), QPDFObjectHandle::newInteger(len[k]));
    return file;
}

// Glyph names of codes 0..255 under the font dictionary's /Encoding (the font's own when absent).
static std::vector<std::string> code_names(QPDFObjectHandle enc, const Afm& afm) {
    std::vector<std::string> names(afm.builtin, afm.builtin + 256), win(256);
    std::istringstream w(WIN_ANSI);
    for (int c = 32; c < 256; ++c) w >> win[c];
    QPDFObjectHandle base = enc.isDictionary() ? enc.getKey("/BaseEncoding") : enc;
    if (base.isNameAndEquals("/WinAnsiEncoding")) names = win;
    if (base.isNameAndEquals("/MacRomanEncoding"))  // through Unicode to the same glyph in WinAnsiEncoding
        for (int c = 0; c < 256; ++c)
            names[c] = win[(unsigned char)QUtil::utf8_to_win_ansi(QUtil::mac_roman_to_utf8(std::string(1, char(c))), 0)[0]];
    int code = 0;
    if (enc.isDictionary() && enc.getKey("/Differences").isArray())
        for (auto& item : enc.getKey("/Differences").getArrayAsVector()) {
            if (item.isInteger()) code = item.getIntValueAsInt();
            else if (item.isName() && code >= 0 && code < 256) names[code++] = item.getName().substr(1);
        }
    return names;
}

// Embeds the standard Type 1 fonts without a font program, wherever the document uses them (pages, form XObjects,
// appearance streams); false when a URW font can't be read.
static bool embed_standard_fonts(QPDF& q) {
    std::map<std::string, std::pair<Afm, QPDFObjectHandle>> done;  // base font -> metrics and descriptor
    for (auto& font : q.getAllObjects()) {
        if (!font.isDictionary() || !font.getKey("/Subtype").isNameAndEquals("/Type1")) continue;
        QPDFObjectHandle base = font.getKey("/BaseFont"), desc = font.getKey("/FontDescriptor");
        if (!base.isName() || !URW.count(base.getName()) ||
            (desc.isDictionary() && (desc.hasKey("/FontFile") || desc.hasKey("/FontFile2") || desc.hasKey("/FontFile3"))))
            continue;
        std::string name = URW.at(base.getName());
        if (!done.count(base.getName())) {
            Afm afm;
            QPDFObjectHandle file = font_file(q, name);
            if (!read_afm(name, afm) || !file.isStream()) return false;
            bool italic = atof(afm.italic.c_str()) != 0;
            int flags = (afm.fixed ? 1 : 0) | (name.find("Roman") != std::string::npos ? 2 : 0) | (afm.symbolic ? 4 : 32) |
                        (italic ? 64 : 0);
            std::istringstream b(afm.bbox);
            std::string llx, lly, urx, ury;
            b >> llx >> lly >> urx >> ury;
            // Ascent and Descent from the bounding box (the AFM's are 0); StemV is not in the AFM: a nominal value
            QPDFObjectHandle d = q.makeIndirectObject(QPDFObjectHandle::parse(
                "<< /Type /FontDescriptor /FontName " + base.getName() + " /Flags " + std::to_string(flags) + " /FontBBox [" +
                afm.bbox + "] /ItalicAngle " + afm.italic + " /Ascent " + ury + " /Descent " + lly + " /CapHeight " +
                afm.capHeight + " /StemV 80 >>"));
            d.replaceKey("/FontFile", file);
            done[base.getName()] = {afm, d};
        }
        auto& entry = done[base.getName()];
        font.replaceKey("/FontDescriptor", entry.second);
        if (font.hasKey("/Widths")) continue;
        std::vector<std::string> names = code_names(font.getKey("/Encoding"), entry.first);
        std::vector<QPDFObjectHandle> widths;
        for (auto& n : names)
            widths.push_back(QPDFObjectHandle::newInteger(n.empty() || n == "-" ? 0 : entry.first.width[n]));
        font.replaceKey("/FirstChar", QPDFObjectHandle::newInteger(0));
        font.replaceKey("/LastChar", QPDFObjectHandle::newInteger(255));
        font.replaceKey("/Widths", QPDFObjectHandle::newArray(widths));
    }
    return true;
}

EXPORT bool ConvertType(Doc* d, int type, const char16_t* iccPath) {
    if (!d || !d->pdf || type < 1 || type > 8) return false;
    std::string icc = read_file(utf8(iccPath));
    if (icc.empty()) return false;
    QPDF& q = *d->pdf;
    if (!embed_standard_fonts(q)) return false;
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
