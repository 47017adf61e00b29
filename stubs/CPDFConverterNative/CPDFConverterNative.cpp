// Stand-in for CPDFConverterNative.dll, the conversion engine that the conversion library (004,
// RenvoNor.Interop.Native) calls. It exports the entry points 004 calls, with the ABI its DllImports
// declare (CharSet.Unicode strings arrive as UTF-16, the others as UTF-8; NativeConvertOptions by value).
// It reads the input PDF with qpdf (page count with password, page sizes, page text from the content
// streams) and writes each output in the plainest valid form of its format carrying that text: text
// formats as text, docx/xlsx/pptx as minimal OOXML packages (stored zip), images as the pages rendered
// by poppler (PNG/JPEG), the searchable PDF as the chosen pages. With OCR, the OCR callback gets the
// rendered page, and the lines it recognizes are the page's text (the searchable PDF carries them as
// invisible text at their boxes). Progress is reported per page; a job can be cancelled.
// The licence check (C_LicenseVerify) and the OCR key calls always refuse; until a licence was verified,
// every conversion job is refused with e_ErrLicenseUninitialized (only the tests' own call opens that gate).
#include <qpdf/QPDF.hh>
#include <qpdf/QPDFExc.hh>
#include <qpdf/QPDFObjectHandle.hh>
#include <qpdf/QPDFPageDocumentHelper.hh>
#include <qpdf/QPDFPageObjectHelper.hh>
#include <qpdf/QPDFWriter.hh>
#include <poppler/cpp/poppler-document.h>
#include <poppler/cpp/poppler-page.h>
#include <poppler/cpp/poppler-page-renderer.h>
#include <zlib.h>

#include <atomic>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <filesystem>
#include <fstream>
#include <map>
#include <memory>
#include <mutex>
#include <regex>
#include <sstream>
#include <string>
#include <vector>

namespace fs = std::filesystem;

enum ConvertError { e_ErrSuccess = 0, e_ErrCancel, e_ErrFile, e_ErrPDFPassword, e_ErrPDFPage, e_ErrPDFFormat,
                    e_ErrLicenseInvalid = 20, e_ErrLicenseUninitialized = 26, e_ErrUnknown = 100 };

// NativeConvertOptions (sequential, bools as one byte, enums and uint as 32-bit).
struct NativeConvertOptions {
    bool isOnlyAiTable, isContainImg, isImgsMerge;
    uint32_t imgDpi;
    int32_t imgType;  // ImgType: JPEG = 0, PNG = 1
    bool isContainAnnot, isAnnotToImg, isPathToImg, isContainEmptyChar;
    int32_t wordLayoutMode, excelMode;
    bool isSingleSheetOfExcel, isAllowOcr, isContainOcrBg;
    int32_t ocrLanguage;
    int32_t htmlOptions;  // PageAndNavigationPaneOptions: SinglePage, SinglePageNavigationByBookmarks, MultiplePages, MultiplePagesSplitByBookmarks
    bool isCsvMerge;
};

typedef void (*ProgressFunc)(int pageIndex);
typedef bool (*OcrCallbackFunc)(const char* imagePath);

namespace {  // the engine's own types, apart from poppler's (which has a Page too)
enum Format { Word, PPT, Excel, CSV, RTF, HTML, Txt, Img, TableJson, JsonText, JsonAll, Searchable };

struct OcrLine {
    double x, y, width, height;  // page points
    std::string text;
};

struct Page {
    int index;
    double left, bottom, width, height;
    std::vector<std::string> lines;
    std::vector<OcrLine> ocr;  // where OCR ran: the recognized lines, whose text is the page's lines
};

struct Job {
    Format format;
    std::shared_ptr<QPDF> pdf;
    std::unique_ptr<poppler::document> rendered;  // the same document opened by poppler, to render its pages
    std::string outputFolder, outputName;
    NativeConvertOptions options;
    std::atomic<bool> cancelled{false};
};
}

static std::mutex jobsLock;
static std::map<intptr_t, std::shared_ptr<Job>> jobs;
static intptr_t nextJob = 1;
static std::string resourcePath;
static OcrCallbackFunc ocrCallback = nullptr;
static std::vector<std::string> ocrResults;
static bool licensed = false;  // set only by a verified licence, which the stand-in never grants

// ---- strings ----
static std::string utf8(const char16_t* s)
{
    std::string out;
    for (; s && *s; ++s) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) out += char(c);
        else if (c < 0x800) { out += char(0xC0 | c >> 6); out += char(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out += char(0xE0 | c >> 12); out += char(0x80 | (c >> 6 & 0x3F)); out += char(0x80 | (c & 0x3F)); }
        else { out += char(0xF0 | c >> 18); out += char(0x80 | (c >> 12 & 0x3F)); out += char(0x80 | (c >> 6 & 0x3F)); out += char(0x80 | (c & 0x3F)); }
    }
    return out;
}

static char16_t* utf16(const std::string& s)  // malloc'd: the caller's marshaller frees it
{
    std::vector<char16_t> out;
    for (size_t i = 0; i < s.size();) {
        unsigned char b = s[i];
        uint32_t c = b; int n = 0;
        if (b >= 0xF0) { c = b & 7; n = 3; } else if (b >= 0xE0) { c = b & 15; n = 2; } else if (b >= 0xC0) { c = b & 31; n = 1; }
        for (++i; n > 0 && i < s.size(); --n, ++i) c = c << 6 | (s[i] & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; out.push_back(char16_t(0xD800 + (c >> 10))); out.push_back(char16_t(0xDC00 + (c & 0x3FF))); }
        else out.push_back(char16_t(c));
    }
    out.push_back(0);
    char16_t* p = static_cast<char16_t*>(malloc(out.size() * sizeof(char16_t)));
    memcpy(p, out.data(), out.size() * sizeof(char16_t));
    return p;
}

static std::string latin1(const std::string& s)
{
    std::string out;
    for (unsigned char c : s) {
        if (c < 0x80) out += char(c);
        else { out += char(0xC0 | c >> 6); out += char(0x80 | (c & 0x3F)); }
    }
    return out;
}

static std::string xml(const std::string& s)
{
    std::string out;
    for (char c : s) {
        if (c == '&') out += "&amp;"; else if (c == '<') out += "&lt;"; else if (c == '>') out += "&gt;";
        else if (c == '"') out += "&quot;"; else if ((unsigned char)c >= 0x20 || c == '\t') out += c;
    }
    return out;
}

static std::string json(const std::string& s)
{
    std::string out = "\"";
    for (char c : s) {
        if (c == '"' || c == '\\') { out += '\\'; out += c; }
        else if ((unsigned char)c < 0x20) { char b[8]; snprintf(b, sizeof b, "\\u%04x", c); out += b; }
        else out += c;
    }
    return out + "\"";
}

static std::string csv(const std::string& s)
{
    std::string out = "\"";
    for (char c : s) { if (c == '"') out += '"'; out += c; }
    return out + "\"";
}

// ---- reading the PDF ----
static ConvertError openPdf(const std::string& path, const std::string& password, std::shared_ptr<QPDF>& pdf)
{
    try {
        pdf = std::make_shared<QPDF>();
        pdf->setSuppressWarnings(true);
        pdf->processFile(path.c_str(), password.c_str());
        return e_ErrSuccess;
    } catch (QPDFExc& e) {
        return e.getErrorCode() == qpdf_e_password ? e_ErrPDFPassword : e.getErrorCode() == qpdf_e_system ? e_ErrFile : e_ErrPDFFormat;
    } catch (std::exception&) {
        return fs::exists(path) ? e_ErrPDFFormat : e_ErrFile;
    }
}

// Text of a page: the strings shown by Tj, TJ, ' and ", one line per text position change.
struct TextReader : QPDFObjectHandle::ParserCallbacks {
    std::vector<QPDFObjectHandle> operands;
    std::vector<std::string> lines;
    std::string line;
    void newLine() { if (!line.empty()) lines.push_back(line); line.clear(); }
    void handleObject(QPDFObjectHandle o) override
    {
        if (!o.isOperator()) { operands.push_back(o); return; }
        std::string op = o.getOperatorValue();
        if (op == "Tj" || op == "'" || op == "\"") {
            if (op != "Tj") newLine();
            if (!operands.empty() && operands.back().isString()) line += latin1(operands.back().getStringValue());
        } else if (op == "TJ" && !operands.empty() && operands.back().isArray()) {
            for (auto& item : operands.back().getArrayAsVector()) {
                if (item.isString()) line += latin1(item.getStringValue());
                else if (item.isNumber() && item.getNumericValue() < -200) line += ' ';
            }
        } else if ((op == "Td" || op == "TD") && operands.size() == 2 && operands[1].isNumber() && operands[1].getNumericValue() == 0) {
            if (!line.empty()) line += ' ';
        } else if (op == "Td" || op == "TD" || op == "T*" || op == "Tm" || op == "ET") {
            newLine();
        }
        operands.clear();
    }
    void handleEOF() override { newLine(); }
};

static Page readPage(QPDFPageObjectHelper page, int index)
{
    Page p{index, 0, 0, 612, 792, {}, {}};
    auto box = page.getMediaBox();
    if (box.isRectangle()) {
        auto r = box.getArrayAsRectangle();
        p.left = r.llx;
        p.bottom = r.lly;
        p.width = r.urx - r.llx;
        p.height = r.ury - r.lly;
    }
    TextReader reader;
    try { page.parseContents(&reader); } catch (std::exception&) { reader.handleEOF(); }
    p.lines = reader.lines;
    return p;
}

// ---- writing files ----
static void writeFile(const std::string& path, const std::string& data)
{
    std::ofstream f(path, std::ios::binary);
    f.write(data.data(), data.size());
    if (!f) throw std::runtime_error("cannot write " + path);
}

static std::string zip(const std::vector<std::pair<std::string, std::string>>& entries)  // stored (uncompressed)
{
    std::string out, dir;
    auto u16 = [](std::string& s, uint16_t v) { s += char(v & 0xFF); s += char(v >> 8); };
    auto u32 = [&](std::string& s, uint32_t v) { u16(s, v & 0xFFFF); u16(s, v >> 16); };
    for (auto& [name, data] : entries) {
        uint32_t crc = crc32(0, reinterpret_cast<const Bytef*>(data.data()), data.size());
        uint32_t offset = out.size();
        u32(out, 0x04034b50); u16(out, 20); u16(out, 0x0800); u16(out, 0); u16(out, 0); u16(out, 0x21);
        u32(out, crc); u32(out, data.size()); u32(out, data.size()); u16(out, name.size()); u16(out, 0);
        out += name; out += data;
        u32(dir, 0x02014b50); u16(dir, 20); u16(dir, 20); u16(dir, 0x0800); u16(dir, 0); u16(dir, 0); u16(dir, 0x21);
        u32(dir, crc); u32(dir, data.size()); u32(dir, data.size()); u16(dir, name.size());
        u16(dir, 0); u16(dir, 0); u16(dir, 0); u16(dir, 0); u32(dir, 0); u32(dir, offset);
        dir += name;
    }
    uint32_t dirOffset = out.size();
    out += dir;
    u32(out, 0x06054b50); u16(out, 0); u16(out, 0); u16(out, entries.size()); u16(out, entries.size());
    u32(out, dir.size()); u32(out, dirOffset); u16(out, 0);
    return out;
}

// The page as it looks, rendered by poppler at dpi and saved in format ("png" or "jpeg").
static void renderPage(Job& job, int index, double dpi, const std::string& path, const char* format)
{
    std::unique_ptr<poppler::page> page(job.rendered ? job.rendered->create_page(index - 1) : nullptr);
    poppler::page_renderer renderer;
    renderer.set_render_hints(poppler::page_renderer::antialiasing | poppler::page_renderer::text_antialiasing);
    if (!page || !renderer.render_page(page.get(), dpi, dpi).save(path, format, int(dpi)))
        throw std::runtime_error("cannot render page " + std::to_string(index));
}

static const char* XML_HEAD = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n";
static const char* REL_NS = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

static std::string rels(const std::vector<std::pair<std::string, std::string>>& targets)  // (type, target), ids rId1..
{
    std::string s = std::string(XML_HEAD) + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">";
    for (size_t i = 0; i < targets.size(); ++i)
        s += "<Relationship Id=\"rId" + std::to_string(i + 1) + "\" Type=\"" + REL_NS + "/" + targets[i].first + "\" Target=\"" + targets[i].second + "\"/>";
    return s + "</Relationships>";
}

static std::string contentTypes(const std::vector<std::pair<std::string, std::string>>& overrides)
{
    std::string s = std::string(XML_HEAD) + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
        "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
        "<Default Extension=\"xml\" ContentType=\"application/xml\"/>";
    for (auto& [part, type] : overrides) s += "<Override PartName=\"" + part + "\" ContentType=\"application/vnd.openxmlformats-" + type + "\"/>";
    return s + "</Types>";
}

static std::string docx(const std::vector<Page>& pages)
{
    const char* W = "officedocument.wordprocessingml";
    std::string body;
    for (size_t i = 0; i < pages.size(); ++i) {
        if (i) body += "<w:p><w:r><w:br w:type=\"page\"/></w:r></w:p>";
        for (auto& l : pages[i].lines) body += "<w:p><w:r><w:t xml:space=\"preserve\">" + xml(l) + "</w:t></w:r></w:p>";
    }
    body += "<w:sectPr><w:pgSz w:w=\"" + std::to_string(int(pages[0].width * 20)) + "\" w:h=\"" + std::to_string(int(pages[0].height * 20)) + "\"/></w:sectPr>";
    return zip({{"[Content_Types].xml", contentTypes({{"/word/document.xml", std::string(W) + ".document.main+xml"}})},
                {"_rels/.rels", rels({{"officeDocument", "word/document.xml"}})},
                {"word/document.xml", std::string(XML_HEAD) + "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + body + "</w:body></w:document>"}});
}

static std::string sheetXml(const std::vector<std::string>& rows)
{
    std::string s = std::string(XML_HEAD) + "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>";
    for (size_t r = 0; r < rows.size(); ++r)
        s += "<row r=\"" + std::to_string(r + 1) + "\"><c r=\"A" + std::to_string(r + 1) + "\" t=\"inlineStr\"><is><t xml:space=\"preserve\">" + xml(rows[r]) + "</t></is></c></row>";
    return s + "</sheetData></worksheet>";
}

static std::string xlsx(const std::vector<Page>& pages, bool singleSheet)
{
    std::vector<std::pair<std::string, std::vector<std::string>>> sheets;
    for (auto& p : pages) {
        if (!singleSheet || sheets.empty()) sheets.push_back({singleSheet ? "Sheet1" : "Page " + std::to_string(p.index), {}});
        sheets.back().second.insert(sheets.back().second.end(), p.lines.begin(), p.lines.end());
    }
    std::vector<std::pair<std::string, std::string>> types{{"/xl/workbook.xml", "officedocument.spreadsheetml.sheet.main+xml"}}, wbRels, parts;
    std::string list;
    for (size_t i = 0; i < sheets.size(); ++i) {
        std::string n = std::to_string(i + 1);
        types.push_back({"/xl/worksheets/sheet" + n + ".xml", "officedocument.spreadsheetml.worksheet+xml"});
        wbRels.push_back({"worksheet", "worksheets/sheet" + n + ".xml"});
        list += "<sheet name=\"" + xml(sheets[i].first) + "\" sheetId=\"" + n + "\" r:id=\"rId" + n + "\"/>";
        parts.push_back({"xl/worksheets/sheet" + n + ".xml", sheetXml(sheets[i].second)});
    }
    parts.insert(parts.begin(), {{"[Content_Types].xml", contentTypes(types)}, {"_rels/.rels", rels({{"officeDocument", "xl/workbook.xml"}})},
        {"xl/workbook.xml", std::string(XML_HEAD) + "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"" + REL_NS + "\"><sheets>" + list + "</sheets></workbook>"},
        {"xl/_rels/workbook.xml.rels", rels(wbRels)}});
    return zip(parts);
}

static std::string pptx(const std::vector<Page>& pages)
{
    const std::string P = "officedocument.presentationml", NS = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"" + std::string(REL_NS) +
        "\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
    const std::string tree = "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";
    auto emu = [](double pt) { return std::to_string(long(pt * 12700)); };
    std::string color = "<a:srgbClr val=\"000000\"/>", fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
    std::string clr;
    for (const char* c : {"dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink"})
        clr += std::string("<a:") + c + ">" + color + "</a:" + c + ">";
    std::string theme = std::string(XML_HEAD) + "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Theme\"><a:themeElements>"
        "<a:clrScheme name=\"Theme\">" + clr + "</a:clrScheme><a:fontScheme name=\"Theme\"><a:majorFont><a:latin typeface=\"Arial\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont>"
        "<a:minorFont><a:latin typeface=\"Arial\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme><a:fmtScheme name=\"Theme\"><a:fillStyleLst>" + fill + fill + fill +
        "</a:fillStyleLst><a:lnStyleLst><a:ln/><a:ln/><a:ln/></a:lnStyleLst><a:effectStyleLst><a:effectStyle><a:effectLst/></a:effectStyle><a:effectStyle><a:effectLst/></a:effectStyle>"
        "<a:effectStyle><a:effectLst/></a:effectStyle></a:effectStyleLst><a:bgFillStyleLst>" + fill + fill + fill + "</a:bgFillStyleLst></a:fmtScheme></a:themeElements></a:theme>";
    std::string clrMap = "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" "
        "accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>";
    std::vector<std::pair<std::string, std::string>> types{{"/ppt/presentation.xml", P + ".presentation.main+xml"},
        {"/ppt/slideMasters/slideMaster1.xml", P + ".slideMaster+xml"}, {"/ppt/slideLayouts/slideLayout1.xml", P + ".slideLayout+xml"},
        {"/ppt/theme/theme1.xml", "officedocument.theme+xml"}}, presRels{{"slideMaster", "slideMasters/slideMaster1.xml"}};
    std::vector<std::pair<std::string, std::string>> parts{
        {"_rels/.rels", rels({{"officeDocument", "ppt/presentation.xml"}})},
        {"ppt/slideMasters/slideMaster1.xml", std::string(XML_HEAD) + "<p:sldMaster " + NS + "><p:cSld><p:spTree>" + tree + "</p:spTree></p:cSld>" + clrMap +
            "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>"},
        {"ppt/slideMasters/_rels/slideMaster1.xml.rels", rels({{"slideLayout", "../slideLayouts/slideLayout1.xml"}, {"theme", "../theme/theme1.xml"}})},
        {"ppt/slideLayouts/slideLayout1.xml", std::string(XML_HEAD) + "<p:sldLayout " + NS + "><p:cSld><p:spTree>" + tree + "</p:spTree></p:cSld></p:sldLayout>"},
        {"ppt/slideLayouts/_rels/slideLayout1.xml.rels", rels({{"slideMaster", "../slideMasters/slideMaster1.xml"}})},
        {"ppt/theme/theme1.xml", theme}};
    std::string ids;
    for (size_t i = 0; i < pages.size(); ++i) {
        std::string n = std::to_string(i + 1), paras;
        for (auto& l : pages[i].lines) paras += "<a:p><a:r><a:t>" + xml(l) + "</a:t></a:r></a:p>";
        if (paras.empty()) paras = "<a:p/>";
        types.push_back({"/ppt/slides/slide" + n + ".xml", P + ".slide+xml"});
        presRels.push_back({"slide", "slides/slide" + n + ".xml"});
        ids += "<p:sldId id=\"" + std::to_string(256 + i) + "\" r:id=\"rId" + std::to_string(i + 2) + "\"/>";
        parts.push_back({"ppt/slides/slide" + n + ".xml", std::string(XML_HEAD) + "<p:sld " + NS + "><p:cSld><p:spTree>" + tree +
            "<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"Text\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr><p:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" +
            emu(pages[i].width) + "\" cy=\"" + emu(pages[i].height) + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr><p:txBody><a:bodyPr/><a:lstStyle/>" +
            paras + "</p:txBody></p:sp></p:spTree></p:cSld></p:sld>"});
        parts.push_back({"ppt/slides/_rels/slide" + n + ".xml.rels", rels({{"slideLayout", "../slideLayouts/slideLayout1.xml"}})});
    }
    parts.push_back({"ppt/presentation.xml", std::string(XML_HEAD) + "<p:presentation " + NS + "><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst>"
        "<p:sldIdLst>" + ids + "</p:sldIdLst><p:sldSz cx=\"" + emu(pages[0].width) + "\" cy=\"" + emu(pages[0].height) + "\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>"});
    parts.push_back({"ppt/_rels/presentation.xml.rels", rels(presRels)});
    parts.insert(parts.begin(), {"[Content_Types].xml", contentTypes(types)});
    return zip(parts);
}

static std::string rtf(const std::vector<Page>& pages)
{
    std::string s = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Helvetica;}}\\f0\\fs24\n";
    for (size_t i = 0; i < pages.size(); ++i) {
        if (i) s += "\\page\n";
        for (auto& l : pages[i].lines) {
            std::unique_ptr<char16_t, decltype(&free)> u(utf16(l), free);
            for (const char16_t* c = u.get(); *c; ++c) {
                if (*c == '\\' || *c == '{' || *c == '}') { s += '\\'; s += char(*c); }
                else if (*c < 0x80) s += char(*c);
                else s += "\\u" + std::to_string(int16_t(*c)) + "?";
            }
            s += "\\par\n";
        }
    }
    return s + "}\n";
}

static std::string html(const std::string& title, const std::string& body)
{
    return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + xml(title) + "</title></head><body>\n" + body + "</body></html>\n";
}

static std::string htmlPage(const Page& p)
{
    std::string s = "<div class=\"page\" id=\"page" + std::to_string(p.index) + "\">\n";
    for (auto& l : p.lines) s += "<p>" + xml(l) + "</p>\n";
    return s + "</div>\n";
}

static std::string jsonLines(const Page& p)
{
    std::string s = "[";
    for (size_t i = 0; i < p.lines.size(); ++i) s += (i ? "," : "") + json(p.lines[i]);
    return s + "]";
}

// The stand-in recognises no table structure: a page's text lines are its one table, one cell per row.
static std::string jsonTable(const Page& p)
{
    std::string s = "[{\"rows\":[";
    for (size_t i = 0; i < p.lines.size(); ++i) s += (i ? ",[" : "[") + json(p.lines[i]) + "]";
    return s + "]}]";
}

static std::string jsonPages(const std::vector<Page>& pages, bool text, bool tables)
{
    std::string s = "{\"pages\":[";
    for (size_t i = 0; i < pages.size(); ++i) {
        auto& p = pages[i];
        char size[80];
        snprintf(size, sizeof size, "\"width\":%g,\"height\":%g", p.width, p.height);
        s += std::string(i ? "," : "") + "{\"page\":" + std::to_string(p.index) + "," + size;
        if (text) s += ",\"lines\":" + jsonLines(p);
        if (tables) s += ",\"tables\":" + jsonTable(p);
        s += "}";
    }
    return s + "]}\n";
}

static std::string csvPage(const Page& p)
{
    std::string s;
    for (auto& l : p.lines) s += csv(l) + "\r\n";
    return s;
}

// The recognized lines over the page as invisible text (render mode 3), in Courier (every glyph 0.6 em wide)
// stretched to each line's box, so that a reader finds and selects the words where they are seen.
static void addInvisibleText(QPDF& pdf, QPDFPageObjectHelper page, const std::vector<OcrLine>& lines)
{
    std::ostringstream s;
    s << "Q q BT 3 Tr\n";
    for (auto& l : lines) {
        std::string text;
        size_t count = 0;
        std::unique_ptr<char16_t, decltype(&free)> u(utf16(l.text), free);
        for (const char16_t* c = u.get(); *c; ++c, ++count) {
            if (*c == '(' || *c == ')' || *c == '\\') text += '\\';
            text += *c < 0x100 ? char(*c) : '?';  // the font is single-byte: other characters can't be shown
        }
        if (count == 0 || l.height <= 0) continue;
        s << "/OCRText " << l.height << " Tf " << 100 * l.width / (0.6 * l.height * count) << " Tz 1 0 0 1 " << l.x << " " << l.y << " Tm (" << text << ") Tj\n";
    }
    s << "ET Q\n";
    auto resources = page.getAttribute("/Resources", true);
    if (!resources.isDictionary()) page.getObjectHandle().replaceKey("/Resources", resources = QPDFObjectHandle::newDictionary());
    auto fonts = resources.getKey("/Font");
    resources.replaceKey("/Font", fonts = fonts.isDictionary() ? fonts.shallowCopy() : QPDFObjectHandle::newDictionary());
    fonts.replaceKey("/OCRText", QPDFObjectHandle::parse("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>"));
    page.addPageContents(QPDFObjectHandle::newStream(&pdf, "q\n"), true);  // the page's own graphics state stays its own
    page.addPageContents(QPDFObjectHandle::newStream(&pdf, s.str()), false);
}

static void write(Job& job, const std::string& output, const std::vector<Page>& pages, const std::vector<int>& indexes)
{
    const auto& o = job.options;
    std::string stem = fs::path(output).stem().string();
    std::string text;
    switch (job.format) {
    case Word: writeFile(output, docx(pages)); break;
    case PPT: writeFile(output, pptx(pages)); break;
    case Excel: writeFile(output, xlsx(pages, o.isSingleSheetOfExcel)); break;
    case RTF: writeFile(output, rtf(pages)); break;
    case Txt:
        for (size_t i = 0; i < pages.size(); ++i) { if (i) text += "\n"; for (auto& l : pages[i].lines) text += l + "\n"; }
        writeFile(output, text);
        break;
    case CSV:
        if (o.isCsvMerge) { for (auto& p : pages) text += csvPage(p); writeFile(output, text); }
        else {
            std::vector<std::pair<std::string, std::string>> files;
            for (auto& p : pages) files.push_back({stem + "_" + std::to_string(p.index) + ".csv", csvPage(p)});
            writeFile(output, zip(files));
        }
        break;
    case HTML:
        if (o.htmlOptions >= 2) {  // multiple pages: one file per page, the named file links them
            std::string nav = "<ul>\n";
            for (auto& p : pages) {
                std::string name = stem + "_" + std::to_string(p.index) + ".html";
                writeFile((fs::path(output).parent_path() / name).string(), html(stem, htmlPage(p)));
                nav += "<li><a href=\"" + xml(name) + "\">Page " + std::to_string(p.index) + "</a></li>\n";
            }
            writeFile(output, html(stem, nav + "</ul>\n"));
        } else {
            for (auto& p : pages) text += htmlPage(p);
            writeFile(output, html(stem, text));
        }
        break;
    case Img:  // the output is a folder of the rendered pages
        fs::create_directories(output);
        for (auto& p : pages) {
            std::string name = fs::path(output).filename().string() + "_" + std::to_string(p.index) + (o.imgType == 0 ? ".jpg" : ".png");
            renderPage(job, p.index, o.imgDpi ? o.imgDpi : 72, (fs::path(output) / name).string(), o.imgType == 0 ? "jpeg" : "png");
        }
        break;
    case TableJson: writeFile(output, jsonPages(pages, false, true)); break;
    case JsonText: writeFile(output, jsonPages(pages, true, false)); break;
    case JsonAll: writeFile(output, jsonPages(pages, true, true)); break;
    case Searchable: {
        QPDF out;
        out.emptyPDF();
        QPDFPageDocumentHelper src(*job.pdf), dst(out);
        auto all = src.getAllPages();
        for (size_t i = 0; i < indexes.size(); ++i) {
            dst.addPage(all[indexes[i] - 1], false);
            if (!pages[i].ocr.empty()) addInvisibleText(out, dst.getAllPages().back(), pages[i].ocr);
        }
        QPDFWriter w(out, output.c_str());
        w.write();
        break;
    }
    }
}

// A JSON string's content without its escapes.
static std::string unescapeJson(const std::string& s)
{
    std::string out;
    for (size_t i = 0; i < s.size(); ++i) {
        char c = s[i] == '\\' && i + 1 < s.size() ? s[++i] : 0;
        if (!c) out += s[i];
        else if (c == 'u' && i + 4 < s.size()) { char16_t u[2] = {char16_t(std::stoi(s.substr(i + 1, 4), nullptr, 16)), 0}; out += utf8(u); i += 4; }
        else out += c == 'n' ? '\n' : c == 'r' ? '\r' : c == 't' ? '\t' : c == 'b' ? '\b' : c == 'f' ? '\f' : c;
    }
    return out;
}

// OCR of one page through the callback the managed side registered: the engine hands it the page rendered at
// OCR_DPI and collects the "lines" results it sends back through C_SetOcrResult (boxes in image pixels,
// clockwise from the top-left corner). Where they came, they are the page's text, in place of its own.
static const double OCR_DPI = 300;

static void ocrPage(Job& job, Page& page)
{
    fs::path image = fs::temp_directory_path() / ("cpdfconverter_ocr_" + std::to_string(page.index) + ".png");
    renderPage(job, page.index, OCR_DPI, image.string(), "png");
    ocrResults.clear();
    bool ok = ocrCallback(image.string().c_str());
    fs::remove(image);
    if (!ok) return;
    std::regex line("\"position\":\\[([-0-9,]*)\\],\"text\":\"((?:[^\"\\\\]|\\\\.)*)\"");
    for (auto& result : ocrResults) {
        if (result.rfind("{\"lines\":", 0) != 0) continue;
        page.lines.clear();
        for (std::sregex_iterator m(result.begin(), result.end(), line), end; m != end; ++m) {
            std::vector<double> xy;
            std::stringstream numbers((*m)[1]);
            for (std::string n; std::getline(numbers, n, ',');) xy.push_back(std::stod(n) * 72 / OCR_DPI);
            if (xy.size() != 8) continue;
            OcrLine l{page.left + xy[0], page.bottom + page.height - xy[5], xy[2] - xy[0], xy[5] - xy[1], unescapeJson((*m)[2])};
            page.lines.push_back(l.text);
            page.ocr.push_back(l);
        }
    }
}

static void* initWork(Format format, const char16_t* input, const char16_t* password, const char16_t* folder, const char16_t* name,
                      NativeConvertOptions options, int* error)
{
    if (!licensed) { *error = e_ErrLicenseUninitialized; return nullptr; }
    auto job = std::make_shared<Job>();
    job->format = format;
    job->outputFolder = utf8(folder);
    job->outputName = utf8(name);
    job->options = options;
    *error = openPdf(utf8(input), utf8(password), job->pdf);
    if (*error != e_ErrSuccess) return nullptr;
    if (format == Img || options.isAllowOcr)  // only these jobs render pages
        job->rendered.reset(poppler::document::load_from_file(utf8(input), utf8(password), utf8(password)));
    std::lock_guard<std::mutex> lock(jobsLock);
    intptr_t id = nextJob++;
    jobs[id] = job;
    return reinterpret_cast<void*>(id);
}

static bool startWork(void* handle, const int* pageArray, int count, ProgressFunc progress, char16_t** output)
{
    std::shared_ptr<Job> job;
    {
        std::lock_guard<std::mutex> lock(jobsLock);
        auto it = jobs.find(reinterpret_cast<intptr_t>(handle));
        if (it != jobs.end()) job = it->second;
    }
    std::string path = output && *output ? utf8(*output) : "";
    bool done = false;
    if (job) {
        try {
            auto all = QPDFPageDocumentHelper(*job->pdf).getAllPages();
            std::vector<Page> pages;
            std::vector<int> indexes;
            for (int i = 0; i < count && !job->cancelled; ++i) {
                int index = pageArray[i];
                if (index < 1 || index > int(all.size())) continue;
                pages.push_back(readPage(all[index - 1], index));
                if (job->options.isAllowOcr && ocrCallback) ocrPage(*job, pages.back());
                indexes.push_back(index);
                if (progress) progress(index);
            }
            if (!job->cancelled && !pages.empty()) {
                write(*job, path, pages, indexes);
                done = true;
            }
        } catch (std::exception&) {
            done = false;
        }
        std::lock_guard<std::mutex> lock(jobsLock);
        jobs.erase(reinterpret_cast<intptr_t>(handle));
    }
    if (output) *output = utf16(done ? path : "");
    return done;
}

static void cancelWork(void* handle)
{
    std::lock_guard<std::mutex> lock(jobsLock);
    auto it = jobs.find(reinterpret_cast<intptr_t>(handle));
    if (it != jobs.end()) it->second->cancelled = true;
}

extern "C" {

void C_InitConverter(const char16_t* resPath) { resourcePath = utf8(resPath); }

int C_GetPagesCount(const char16_t* path, const char16_t* password)
{
    std::shared_ptr<QPDF> pdf;
    if (openPdf(utf8(path), utf8(password), pdf) != e_ErrSuccess) return -1;
    try { return int(QPDFPageDocumentHelper(*pdf).getAllPages().size()); } catch (std::exception&) { return -1; }
}

void C_SetOcrCallback(void* callback) { ocrCallback = reinterpret_cast<OcrCallbackFunc>(callback); }

void C_SetOcrResult(const char16_t* json) { ocrResults.push_back(utf8(json)); }

// The stand-in holds no OCR secret and derives no OCR key: the OCR library's licence is refused.
char16_t* C_GetOcrSecret() { return utf16(""); }

void* C_GetOcrKey(const char*) { static char16_t none[1] = {0}; return none; }

// The licence server's stand-in: every licence is refused.
int C_LicenseVerify(const char*, int, const char*, const char*) { return e_ErrLicenseInvalid; }

bool C_IsSDKDeveloper() { return false; }

// Not an entry point of the engine: tests/RenvoNor.Tests calls it to start behind the licence check.
void StandIn_SetLicensedForTests(int granted) { licensed = granted != 0; }

#define CONVERTER_EXPORTS(NAME, FORMAT, RESULT)                                                                          \
    void* C_PdfTo##NAME##_InitWork(const char16_t* p0, const char16_t* p1, const char16_t* p2, const char16_t* p3,     \
                                   NativeConvertOptions p4, int* p5)                                                    \
    { return initWork(FORMAT, p0, p1, p2, p3, p4, p5); }                                                                \
    RESULT C_PdfTo##NAME##_StartWork(void* p0, const int* p1, int p2, ProgressFunc p3, char16_t** p4)                  \
    { return (RESULT)startWork(p0, p1, p2, p3, p4); }                                                                   \
    void C_PdfTo##NAME##_Cancel(void* p0) { cancelWork(p0); }

CONVERTER_EXPORTS(Word, Word, void)
CONVERTER_EXPORTS(PPT, PPT, void)
CONVERTER_EXPORTS(Excel, Excel, void)
CONVERTER_EXPORTS(CSV, CSV, void)
CONVERTER_EXPORTS(RTF, RTF, void)
CONVERTER_EXPORTS(HTML, HTML, void)
CONVERTER_EXPORTS(Txt, Txt, void)
CONVERTER_EXPORTS(Img, Img, void)
CONVERTER_EXPORTS(TableJson, TableJson, void)
CONVERTER_EXPORTS(JsonText, JsonText, int)
CONVERTER_EXPORTS(JsonAll, JsonAll, int)
CONVERTER_EXPORTS(Searchable, Searchable, int)
}
