// Stand-in for the native PDF engine GalleFen.dll that the core SDK (001_GalleFen) calls through CPDFImport.
// Not the product's engine: a small replacement over qpdf that keeps a real PDF document model.
// This header holds what every part of the stand-in shares: the ABI types, strings, handles and page space.
#pragma once
#define POINTERHOLDER_TRANSITION 4
#include <qpdf/QPDF.hh>
#include <qpdf/QPDFObjectHandle.hh>
#include <qpdf/QPDFPageDocumentHelper.hh>
#include <qpdf/QPDFPageObjectHelper.hh>
#include <qpdf/QPDFWriter.hh>
#include <qpdf/QUtil.hh>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <memory>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

// ---- ABI types (layouts follow the C# declarations) ----
struct CRect { float left, top, right, bottom; };
struct CPoint { float x, y; };
struct CSize { float width, height; };
struct CRange { int location, length; };
typedef int32_t BOOL32;  // by-value bool parameters and bool struct fields marshal as 4-byte ints

// ---- strings ----
// CharSet.Unicode strings arrive as UTF-16 (char16_t*); default-CharSet strings as UTF-8 char*.
std::string utf8(const char16_t* s);
std::u16string utf16(const std::string& s);
std::u32string decode8(const std::string& s);
std::string encode8(const std::u32string& s);
// Returned strings are freed by the marshaller: always malloc'd.
char16_t* ret_u16(const std::string& utf8text);
char* ret_u8(const std::string& utf8text);
inline std::string str8(const char* s) { return s ? std::string(s) : std::string(); }
// A PDF text string (PDFDocEncoding or UTF-16BE) as UTF-8, and back.
std::string pdf_text(QPDFObjectHandle h);
QPDFObjectHandle pdf_string(const std::string& utf8text);

// ---- document and page handles ----
struct Doc {
    std::shared_ptr<QPDF> pdf;     // null until loaded or created
    std::string path;              // file it was loaded from
    bool locked = false;           // opened without the right password
    bool encrypted = false;
    bool repaired = false;
    // encryption asked for by SetPassword / SetEncryptAlgorithm, applied on save
    bool setPassword = false;
    std::string userPw, ownerPw, openPw;
    int permissions[7] = {1, 1, 1, 1, 1, 1, 1};  // Permission_Cpp order
    int encryptLevel = 0;
};

struct Page {
    Doc* doc;
    QPDFObjectHandle obj;
};

// Annotations and form widgets: the annotation dictionary and the page it stands on.
struct Annot {
    Doc* doc;
    QPDFObjectHandle page;
    QPDFObjectHandle obj;
};

std::vector<QPDFObjectHandle> doc_pages(Doc* d);
QPDFObjectHandle doc_page(Doc* d, int index);    // null handle when out of range
int page_index(Doc* d, QPDFObjectHandle page);   // -1 when not in the document

// ---- page space ----
// Rects and points cross the ABI in page space: points, origin at the top-left of the media box, y downward.
// Setters accept either vertical order of top/bottom.
struct Box { double llx, lly, urx, ury; };
Box page_box(QPDFObjectHandle page, const char* key);  // /MediaBox, /CropBox... (absent: crop box, media box)
void page_set_box(QPDFObjectHandle page, const char* key, const Box& b);
int page_rotation(QPDFObjectHandle page);             // 0..3 quarter turns
CRect to_page_space(QPDFObjectHandle page, const Box& pdfRect);
Box from_page_space(QPDFObjectHandle page, const CRect& r);
CPoint point_to_page_space(QPDFObjectHandle page, double x, double y);
void point_from_page_space(QPDFObjectHandle page, const CPoint& p, double& x, double& y);

// ---- page text (content stream text runs) ----
struct TextChar {
    char32_t ch;
    CRect box;  // page space
};
struct TextRun {
    std::vector<TextChar> chars;
    float fontSize;
};
// The characters a page shows, in content order; runs on different lines are separated by '\n' chars.
std::vector<TextChar> page_chars(QPDFObjectHandle page);
std::string page_string(QPDFObjectHandle page);
// Appends a line of text (Helvetica) at a page-space baseline position.
void page_add_text(QPDFObjectHandle page, double x, double y, double size, const std::string& utf8text,
                   float r, float g, float b);
// Appends raw content operators to a page, in their own q/Q.
void page_append_content(QPDFObjectHandle page, const std::string& content, bool front = true);
// A font resource name on the page for Helvetica (added when missing).
std::string page_font(QPDFObjectHandle page);
// PDF string literal with escapes for text written by the stand-in.
std::string pdf_literal(const std::string& latin1);
std::string to_latin1(const std::string& utf8text);

// ---- misc ----
std::vector<int> parse_page_range(const std::string& range, int pageCount);  // "1-3,5", "2R", "-37-" (1-based) -> 0-based

// Incremental save (signature.cpp): the loaded file with the changed objects appended; false when it can't be done.
bool save_incremental(Doc* d, const std::string& path);
